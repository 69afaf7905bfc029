/*
 * Maps one-letter working-day type codes to display names, building a new dictionary each time Get
 * is called.
 */
using System.Collections.Generic;

namespace BolsaSanidadCValenciana.Constantes
{
    public static class JornadasConstantes
    {
        public static IDictionary<string, string> Get()
        {
            return new Dictionary<string, string>() {
                { "A" , "ATC"},
                { "N" , "Jornada ordinaria"},
                { "P" , "Tiempo parcial"}
            };
        }
    }
}
