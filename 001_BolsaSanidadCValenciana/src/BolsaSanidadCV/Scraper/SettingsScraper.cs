/*
 * Downloads two small JSON documents from remote storage: the forum settings, read into Settings,
 * and a single instance string. Each call makes its own HttpClient and strips "\n" characters
 * before deserializing. On any exception it returns null instead of throwing.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BolsaSanidadCV.Entity.Foro;
using Newtonsoft.Json;

namespace BolsaSanidadCV.Scraper {
    public static class SettingsScraper {
        public static async Task<Settings> GetSettingsForo() {
            try {
                var httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());

                var json = await httpClient.GetStringAsync(
                    "https://storage.example/data/SettingsForo.txt");
                // A failed download or parse ends in the catch below, so callers such as User must
                // expect null here.
                return JsonConvert.DeserializeObject<Settings>(json.Replace("\n", ""));
            }
            catch (Exception) {
                return null;
            }
        }

        public static async Task<string> GetInstance() {
            try {
                var httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());

                var json = await httpClient.GetStringAsync(
                    "https://storage.example/data/instance.txt");


                // The body must be a JSON string literal, quotes included, because it is
                // deserialized as string.
                var instance = JsonConvert.DeserializeObject<string>(json.Replace("\n", ""));

                return instance;
            }
            catch (Exception) {
                return null;
            }
        }

    }
}
