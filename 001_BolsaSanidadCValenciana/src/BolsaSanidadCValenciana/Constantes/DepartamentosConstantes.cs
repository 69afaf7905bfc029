/*
 * Maps short health department codes to upper-case department names and turns a name back into its
 * code. The table is rebuilt on each call, and the reverse lookup scans it entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BolsaSanidadCValenciana.Constantes
{
    public static class DepartamentosConstantes
    {
        public static IDictionary<string, string> Get()
        {
            return new Dictionary<string, string>() {
                { "ALI" , "ALICANTE"},
                { "ALY" , "ALCOY"},
                { "ARN" , "ARNAU"},
                { "CAS" , "CASTELLON"},
                { "CLI" , "CLINICO"},
                { "DEN" , "DENIA"},
                { "ELD" , "ELDA"},
                { "ELX" , "ELX"},
                { "GAN" , "GANDIA"},
                { "GEN" , "GENERAL"},
                { "LFE" , "LA FE"},
                { "MAN" , "MANISES"},
                { "MBA" , "MARINA"},
                { "ORI" , "ORIHUELA"},
                { "PES" , "PESET"},
                { "PLA" , "LA PLANA"},
                { "REQ" , "REQUENA"},
                { "RIB" , "RIBERA"},
                { "SA" , "SES ALICANTE"},
                { "SAG" , "SAGUNTO"},
                { "SC" , "SES CASTELLÓN"},
                { "SCC" , "SERVICIOS CENTRALES"},
                { "SJO" , "SAN JOAN"},
                { "SPA" , "S. P. ALICANTE"},
                { "SPC" , "S. P.  CASTELLÓN"},
                { "SPV" , "S. P. VALENCIA"},
                { "SPY" , "S. P. ALCOY"},
                { "SV" , "SES VALENCIA"},
                { "TRV" , "TORREVIEJA"},
                { "VIN" , "VINAROZ"},
                { "XAT" , "XATIVA" },
            };
        }

        /// <summary>
        /// Only the argument is upper-cased, so the match relies on every stored name already being
        /// upper case. Example: "la fe" becomes "LA FE" and returns "LFE". No match returns null,
        /// and a null argument throws NullReferenceException. Spacing counts too: S. P.  CASTELLÓN
        /// contains two spaces.
        /// </summary>
        public static string GetCodDepartamentoByDesc(string descripcion)
        {
            return Get().FirstOrDefault(x => x.Value == descripcion.ToUpper()).Key;
        }
    }
}
