/*
 * Identifies an edition by month, year and value, and treats two editions as equal when their
 * month and year match.
 */
namespace BolsaSanidadCValenciana.Entity
{
    public class CodEdicion
    {
        public string Mes { get; set; }

        public string Anyo { get; set; }

        public string Valor { get; set; }

        public override bool Equals(object obj)
        {
            CodEdicion codEdicion = obj as CodEdicion;
            if (codEdicion == null)
            {
                return false;
            }

            // Valor is left out of the comparison, so two editions with the same Mes and Anyo are
            // equal whatever their Valor.
            return this.Mes.Equals(codEdicion.Mes) && this.Anyo.Equals(codEdicion.Anyo);
        }
    }
}
