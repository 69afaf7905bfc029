/*
 * Maps one-letter shift codes to names and converts in either direction through case-insensitive
 * linear scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BolsaSanidadCValenciana.Constantes
{
    public static class TurnosConstantes
    {
        public static IDictionary<string, string> Get()
        {
            return new Dictionary<string, string>() {
                { "O" , "Ordinario"},
                { "P" , "Promoción interna temporal"}
            };
        }

        public static string GetCodByDesc(string desc)
        {
            return Get().FirstOrDefault(x => x.Value.ToUpper() == desc.ToUpper()).Key;
        }
        /// <summary>
        /// Example: "p" returns "Promoción interna temporal". An unknown code gives null, and a
        /// null code throws NullReferenceException.
        /// </summary>
        public static string GetDescByCod(string cod)
        {
            return Get().FirstOrDefault(x => x.Key.ToUpper() == cod.ToUpper()).Value;
        }
    }
}
