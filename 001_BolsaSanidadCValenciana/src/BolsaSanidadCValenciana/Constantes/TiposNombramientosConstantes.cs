/*
 * Maps one-letter appointment type codes to display names; Get returns a new dictionary on every
 * call, so callers may modify it without affecting later calls.
 */
using System.Collections.Generic;

namespace BolsaSanidadCValenciana.Constantes
{
    public static class TiposNombramientosConstantes
    {
        public static IDictionary<string, string> Get()
        {
            return new Dictionary<string, string>() {
                { "A" , "Acumulación de tareas"},
                { "C" , "ATC/Guardias"},
                { "I" , "Interinidad (Vacante)"},
                { "S" , "Sustitución"}
            };
        }
    }
}
