/*
 * Describes one public job offer and its selection process; the number of places is its only
 * numeric field.
 */
namespace BolsaSanidadCValenciana.Entity
{
    public class EmpleoPublico
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
        public string Organismo { get; set; }
        public string ProcesoSelectivo { get; set; }
        public string TipoPrueba { get; set; }
        public int Plazas { get; set; }
        public string Estado { get; set; }
    }
}
