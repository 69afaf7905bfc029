/*
 * Holds the count of available entries for one category and department, with the count kept as
 * text.
 */
namespace BolsaSanidadCValenciana.Entity
{
    public class DisponibleArriba
    {
        public string NumDisponibles { get; set; }
        public string Categoria { get; set; }
        public string Departamento { get; set; }
    }
}
