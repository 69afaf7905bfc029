/*
 * Downloads the advert settings text over HTTP with a new HttpClient, strips line feeds, and
 * deserialises the remaining JSON into SettingsAd. Any exception, whether from the network or from
 * parsing, is swallowed and null is returned.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BolsaSanidadCVXamarin.Entity;
using Newtonsoft.Json;

namespace BolsaSanidadCVXamarin.Scraper
{
    public static class SettingsAdScrapper
    {
        public static async Task<SettingsAd> GetSettingsAd()
        {
            try
            {
                //obtengo el texto de la web
                string rawData;
                using (var client = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler()))
                    rawData = await client.GetStringAsync("https://storage.example/settings/SettingsAd.txt");

                rawData = rawData.Replace("\n", "");

                //conviero a entity el json
                var settingsAd = JsonConvert.DeserializeObject<SettingsAd>(rawData);

                return settingsAd;

            }
            catch
            {
                return null;
            }
        }
    }
}
