/*
 * Resolves the current user's name from Application.Current.Properties. It checks the guest flag
 * first, then the stored personal record, then the provisional one.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BolsaSanidadCV.Helpers {
    public static class UsernameHelper {
        public static string GetUsername() {
            string username;

            // "invitado" must hold a bool or the cast throws, and a guest must also have
            // "invitadoName" set.
            if (Application.Current.Properties.ContainsKey("invitado") && (bool)Application.Current.Properties["invitado"]) {
                username = Application.Current.Properties["invitadoName"].ToString();
            } else {

                var fichaJson = Application.Current.Properties.ContainsKey("fichaPersonal") ? Application.Current.Properties["fichaPersonal"].ToString() : "";
                // With no "fichaPersonal" key, the empty string deserializes to null, which sends
                // control to the provisional record; that key must then exist or the indexer
                // throws.
                var fichaPersonal = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(fichaJson);

                if (fichaPersonal == null) {
                    var json = Application.Current.Properties["fichaPersonalProvisional"].ToString();
                    username = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(json).Username;
                } else {
                    username = fichaPersonal.Username;
                }
            }

            return username;
        }
    }
}
