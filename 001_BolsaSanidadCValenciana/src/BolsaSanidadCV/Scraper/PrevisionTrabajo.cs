/*
 * Holds two forecast results for a category and department, each building a readable Spanish
 * message from its value: one turns a month count into a range, the other states a minimum points
 * figure.
 */
namespace BolsaSanidadCV.Scraper
{
    public class PrevisionTrabajo
    {
        public string Categoria { get; set; }
        public string Departamento { get; set; }
        public int Meses { get; set; }

        public string Mensaje
        {
            get
            {
                // A value of -1 marks no matching contract within a six-month horizon.
                if (Meses == -1)
                {
                    return "La previsión es que no haya ningún contrato acorde con tu puntuación en una previsión de más de 6 meses. Puedes consultar el apartado 'Previsión de puntos' para saber cuántos puntos deberías tener para acceder a un contrato en los próximos 6 meses.";
                }
                else
                {
                    // Any other value is the upper month of the range, e.g. Meses = 3 gives "de 2
                    // a 3 mes/es".
                    return "La previsión es de " + (Meses - 1).ToString() + " a " + Meses.ToString() + " mes/es";
                }
            }
        }
    }

    public class PrevisionTrabajoPuntos
    {
        public string Categoria { get; set; }
        public string Departamento { get; set; }
        public string Puntos { get; set; }

        public string Mensaje
        {
            get
            {
                // Puntos is a string and is inserted as is.
                return "Al menos " + Puntos + " puntos";
            }
        }
    }
}
