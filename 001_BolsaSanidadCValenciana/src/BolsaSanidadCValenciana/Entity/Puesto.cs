/*
 * Groups a category and shift with its merit lines and departments, and reads the total points
 * from those merit lines.
 */
using System.Collections.Generic;
using System.Linq;

namespace BolsaSanidadCValenciana.Entity
{
    public class Puesto
    {
        public string Categoria { get; set; }

        public string Turno { get; set; }

        public List<Baremacion> Baremaciones { get; set; }

        public List<Departamento> Departamentos { get; set; }

        public Puesto()
        {
            // Both lists start empty so callers can add to them straight away.
            this.Baremaciones = new List<Baremacion>();
            this.Departamentos = new List<Departamento>();
        }

        public string Puntos
        {
            get
            {
                // Without merit lines there is no total, so null is returned.
                if (this.Baremaciones == null || !this.Baremaciones.Any())
                {
                    return null;
                }
                // Picks the first line whose upper-cased Texto is "TOTAL", so "Total" also
                // matches, and returns its Valor; null when no line is the total.
                return this.Baremaciones.Where(x => x.Texto.ToUpper().Equals("TOTAL")).FirstOrDefault()?.Valor;
            }
        }
    }
}
