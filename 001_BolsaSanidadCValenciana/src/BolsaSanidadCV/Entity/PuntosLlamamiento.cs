/*
 * Table storage row recording a user's points for a category, a department and an appointment
 * type, with the codes and the display names.
 */
using BolsaSanidadCValenciana.Entity;
using Microsoft.WindowsAzure.Storage.Table;
using System;

namespace BolsaSanidadCV.Entity
{
    public class PuntosLlamamiento : TableEntity
    {
        /// <summary>
        /// The parameterless constructor lets the storage client build instances when it reads
        /// rows.
        /// </summary>
        public PuntosLlamamiento()
        {
        }

        public PuntosLlamamiento(string codCategoria)
        {
            this.CodCategoria = codCategoria;
            this.PartitionKey = CodCategoria;
            // Each instance gets a fresh GUID, so every save adds a new row to the category's
            // partition instead of replacing an earlier one.
            this.RowKey = Guid.NewGuid().ToString();
        }

        public string CodCategoria { get; set; }
		public string CodDepartamento { get; set; }
		public string CodTipoNombramiento { get; set; }
        public string Puntos { get; set; }
        public DateTime Fecha { get; set; }
        public string Username { get; set; }
        public string Categoria { get; set; }
        public string Departamento { get; set; }

        public string TipoNombramiento { get; set; }
        public string Posicion { get; set; }
    }
}
