/*
 * Records a cut-off score with its department, category and shift, and exposes the score as a
 * float.
 */
using System;

namespace BolsaSanidadCValenciana.Entity
{
    public class PuntosCorte
    {
        public string Nombre { get; set; }

        public string Puntos { get; set; }

        public string CodDepartamento { get; set; }

        public string Departamento { get; set; }

        public string CodCategoria { get; set; }

        public string Categoria { get; set; }

        public string CodTurno { get; set; }

        public string Turno { get; set; }

        public string FechaInicio { get; set; }

        public string Posicion { get; set; }

        public float PuntosFormateado
        {
            get
            {
                if(string.IsNullOrEmpty(Puntos))
                {
                    return 0.0f;
                }
                // Empty scores were handled above. Otherwise dots become commas before parsing
                // with the Spanish culture, so "12.5" becomes "12,5", which reads as 12.5 there,
                // whatever the device's culture.
                return float.Parse(Puntos.Replace('.', ','), System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
            }
        }
    }
}
