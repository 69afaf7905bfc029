/*
 * Keeps the last read time for each forum category as a DateTime in
 * Application.Current.Properties, under "foro" plus the category name.
 */
using System;
using Xamarin.Forms;

namespace BolsaSanidadCV.Helpers
{
    public static class ForoHelper   {

        /// <summary>
        /// The first call only seeds DateTime.MinValue, meaning never read; each later call stores
        /// DateTime.Now.
        /// </summary>
        public static void AddDateTimeCategoriaForo(string name) {
            if (!Application.Current.Properties.ContainsKey("foro"+name))
                Application.Current.Properties.Add("foro" + name, DateTime.MinValue);
            else
                Application.Current.Properties["foro" + name] = DateTime.Now;
        }

        public static DateTime GetLastDateTimeReadCategory(string name) {
            // An unknown name is seeded with DateTime.MinValue and returns it, so any real date
            // compares as later.
            if (!Application.Current.Properties.ContainsKey("foro" + name)) {
                Application.Current.Properties.Add("foro" + name, DateTime.MinValue);
                return DateTime.MinValue;
            }
            else {
                return Convert.ToDateTime(Application.Current.Properties["foro" + name]);
            }
        }
    }
}
