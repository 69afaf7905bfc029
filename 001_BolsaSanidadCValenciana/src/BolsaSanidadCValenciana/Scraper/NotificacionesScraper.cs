/*
 * Downloads the notifications feed and turns it into a Notificacion array the same way as the news
 * feed. Newlines are stripped before JSON deserialization, and download or parse exceptions
 * propagate to the caller.
 */
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCVXamarin.Helpers;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class NotificacionesScraper
    {
        public static async Task<Entity.Notificacion[]> GetNotificaciones()
        {
            HttpClient client = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());
            string str = await client.GetStringAsync("https://storage.example/feeds/notificaciones.txt");
            str = str.Replace("\n", "");
            Entity.Notificacion[] notis = JsonConvert.DeserializeObject<Entity.Notificacion[]>(str);
            return notis;
        }
    }
}
