/*
 * Holds a notification's title and date, both as plain text.
 */
namespace BolsaSanidadCValenciana.Entity
{
    public class Notificacion
    {
        public string Titulo { get; set; }
        public string Fecha { get; set; }
    }
}
