/*
 * Reports whether the job-pool server answers by posting an empty form to its pool page. It
 * returns true only when the reply contains a body tag. A reply without one, or any exception
 * during the request, gives false.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class CheckGVAServer
    {
        public static async Task<bool> ServerWorks()
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                using (var httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler(handler), true))
                {
                    httpClient.BaseAddress = new System.Uri("http://www2.san.gva.es/");
                    var values = new List<KeyValuePair<string, string>>();
                    HttpResponseMessage response = await httpClient.PostAsync("bolsa/bolsadetrabajoiiss.jsp?language=es&nw=true", new FormUrlEncodedContent(values));
                    string responseString = await response.Content.ReadAsStringAsync();
                    // A reply is judged by its content rather than its status code, so an error
                    // page that still has a body tag counts as working.
                    if (!responseString.Contains("<body")) return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
