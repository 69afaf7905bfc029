/*
 * Client for the user functions: two login checks whose plain-text reply is parsed as a boolean,
 * and a search that reads a list of users with category, department and points.
 */
using BolsaSanidadCV.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCV.Services
{
    public class UsuarioService
    {
        private HttpClient _httpClient;

        public UsuarioService()
        {
            _httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());
        }

        /// <summary>
        /// Both values are escaped; bool.Parse accepts "true" or "false" in any case, and any other
        /// body throws FormatException instead of returning false.
        /// </summary>
        public async Task<bool> Login(string username, string key)
        {
            return bool.Parse(await _httpClient.GetStringAsync($"https://functions.example/api/Login?code=YOUR_FUNCTION_KEY&username={Uri.EscapeDataString(username)}&key={Uri.EscapeDataString(key)}"));
        }

        /// <summary>
        /// Sends only the username, then parses the body with bool.Parse as Login does.
        /// </summary>
        public async Task<bool> LoginFake(string username)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/LoginFake?code=YOUR_FUNCTION_KEY&username={Uri.EscapeDataString(username)}");

            return bool.Parse(response);
        }

        /// <summary>
        /// The three name parts go into the query unescaped; SeleccionarUsuarioViewModel passes
        /// them upper-cased and trimmed, with empty strings in place of null.
        /// </summary>
        public async Task<List<UsuarioCategoriaDepartamentoPuntos>> BuscarUsuarioListadoEd16(string apellido1, string apellido2, string nombre)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/BuscarUsuarioListadoEd16?code=YOUR_FUNCTION_KEY&apellido1={apellido1}&apellido2={apellido2}&nombre={nombre}");

            return JsonConvert.DeserializeObject<List<UsuarioCategoriaDepartamentoPuntos>>(response);
        }
    }
}
