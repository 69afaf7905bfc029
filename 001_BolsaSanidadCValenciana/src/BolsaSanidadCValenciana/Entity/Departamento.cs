/*
 * Pairs a department code with a total and a category, and turns the code into its full name
 * through the departments lookup table.
 */
using System;
using System.Linq;

namespace BolsaSanidadCValenciana.Entity
{
    public class Departamento
    {
        public string Puesto { get; set; }

        public string Total { get; set; }

        public string PuestoCompleto
        {
            get
            {
                return Constantes.DepartamentosConstantes.Get().Where(x => x.Key.Equals(this.Puesto)).FirstOrDefault().Value;
            }
        }

        public string Categoria { get; set; }
    }
}
