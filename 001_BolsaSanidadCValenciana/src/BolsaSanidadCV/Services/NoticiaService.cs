/*
 * Client for the news functions, built like ForoService: one HttpClient per instance on the
 * ServerSettings handler, GETs read into Noticia or NoticiaReply, and POSTs of JSON bodies checked
 * with EnsureSuccessStatusCode. News items and their reply lists are looked up by title. No errors
 * are caught here.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCValenciana.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BolsaSanidadCV.Services
{
    public class NoticiaService
    {
        private HttpClient _httpClient;

        public NoticiaService()
        {
            _httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());
        }

        /// <summary>
        /// Reads the whole list in one request; GetStringAsync throws on a non-success status.
        /// </summary>
        public async Task<List<Noticia>> GetNoticias()
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetNoticiasTable?code=YOUR_FUNCTION_KEY");

            return JsonConvert.DeserializeObject<List<Noticia>>(response);
        }

        /// <summary>
        /// The noticia argument is escaped, so titles with spaces or '&amp;' stay one query value.
        /// </summary>
        public async Task<List<NoticiaReply>> GetRepliesByNoticia(string noticia)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetRepliesByNoticia?code=YOUR_FUNCTION_KEY&noticia={Uri.EscapeDataString(noticia)}");

            return JsonConvert.DeserializeObject<List<NoticiaReply>>(response);
        }

        /// <summary>
        /// The JSON body has the keys noticia, username, message and enlace, taken from the
        /// parameter names.
        /// </summary>
        public async Task CreateReplyNoticia(string noticia, string message, string username, string enlace)
        {
            var reply = new
            {
                noticia,
                username,
                message,
                enlace
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(reply), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/CreateReplyNoticia?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }


        /// <summary>
        /// Likes the news reply with this id on behalf of username.
        /// </summary>
        public async Task MeGustaReplyNoticia(string replyNoticiaId, string username)
        {
            var reply = new
            {
                replyNoticiaId,
                username
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(reply), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/MeGustaReplyNoticia?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Returns a single Noticia; a JSON body of null gives null.
        /// </summary>
        public async Task<Noticia> GetNoticiaByTitle(string title)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetNoticiaByTitle?code=YOUR_FUNCTION_KEY&title={Uri.EscapeDataString(title)}");
            return JsonConvert.DeserializeObject<Noticia>(response);
        }

    }
}
