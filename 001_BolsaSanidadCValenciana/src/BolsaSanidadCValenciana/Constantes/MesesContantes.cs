/*
 * Maps month numbers to upper-case Spanish month names, returning a fresh dictionary on each call.
 */
using System.Collections.Generic;

namespace BolsaSanidadCValenciana.Constantes
{
    public static class MesesContantes
    {
        /// <summary>
        /// The leading zeros in the keys are plain decimal int literals, so 01 is 1, and any number
        /// outside 1 to 12 is absent.
        /// </summary>
        public static IDictionary<int, string> Get()
        {
            return new Dictionary<int, string>() {
                { 01 , "ENERO"},
                { 02 , "FEBRERO"},
                { 03 , "MARZO"},
                { 04 , "ABRIL"},
                { 05 , "MAYO"},
                { 06 , "JUNIO"},
                { 07 , "JULIO"},
                { 08 , "AGOSTO"},
                { 09 , "SEPTIEMBRE"},
                { 10 , "OCTUBRE"},
                { 11 , "NOVIEMBRE"},
                { 12 , "DICIEMBRE"},
            };
        }
    }
}
