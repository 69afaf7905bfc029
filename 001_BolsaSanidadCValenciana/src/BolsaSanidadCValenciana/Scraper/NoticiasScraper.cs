/*
 * Downloads the news feed as JSON text, removes every newline and deserializes it into a Noticia
 * array. Download and parse errors are not caught and reach the caller.
 */
using BolsaSanidadCValenciana.Entity;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class NoticiasScraper
    {
        public static async Task<Noticia[]> GetNoticias()
        {
            string str;
            using (HttpClient client = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler()))
                str = await client.GetStringAsync("https://storage.example/feeds/noticias.txt");
            str = str.Replace("\n", "");
            Noticia[] notis = JsonConvert.DeserializeObject<Noticia[]>(str);
            return notis;
        }
    }
}
