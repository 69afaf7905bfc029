using BolsaSanidadCV.Scraper;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BolsaSanidadCVXamarin.Helpers
{
    public static class HttpClientHelper
    {

        /// <summary>
        /// Created once by Init and then reused by the portlet queries. Its default
        /// HttpClientHandler keeps cookies, so any cookies set while the token page is fetched are
        /// sent again with the later posts on this client.
        /// </summary>
        private static HttpClient _httpClient;
        
        /// <summary>
        /// Token text cut out of the consultas page. It stays empty until GetPAuth or RefreshPAuth
        /// runs, and it is then reused by every query until a 403 makes RefreshPAuth overwrite it.
        /// </summary>
        private static string _pAuth;

        /// <summary>
        /// Builds the shared client only when none exists yet, so repeated calls are cheap. The
        /// portlet query methods call it first because every one of them dereferences _httpClient
        /// straight after.
        /// </summary>
        private static void Init()
        {

            if (_httpClient==null)
            {
                _httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler())
                {
                    BaseAddress = new Uri("https://www.san.gva.es/")
                };
            }
        }

        /// <summary>
        /// Always downloads the consultas page again and replaces the cached token, unlike
        /// GetPAuth, which returns a cached one. The 403 branches of the queries call this before
        /// they retry.
        /// </summary>
        public async static Task<string> RefreshPAuth()
        {
            Init();
            var response = await _httpClient.GetAsync("es/web/recursos-humans/consultas");
            string content = await response.Content.ReadAsStringAsync();

            var indexOf = content.IndexOf("Liferay.authToken = '");
            // The marker "Liferay.authToken = '" is 21 characters long, so the token starts right
            // after it and is taken as a fixed 8 characters. For example, if the marker begins at
            // index 100, the token is the characters at indexes 121 to 128.
            _pAuth = content.Substring(indexOf + 21, 8);
            return _pAuth;
        }

        public async static Task<string> GetPAuth()
        {
            // A cached token is returned without any request. Otherwise the page is fetched and
            // parsed exactly as in RefreshPAuth.
            if(!string.IsNullOrEmpty(_pAuth))
            {
                return _pAuth;
            }
            Init();
            var response = await _httpClient.GetAsync("es/web/recursos-humans/consultas");
            string content = await response.Content.ReadAsStringAsync();

            var indexOf = content.IndexOf("Liferay.authToken = '");
            _pAuth = content.Substring(indexOf + 21, 8);
            return _pAuth;
        }

        /// <summary>
        /// Reads the value attribute of the element whose id joins the portlet instance with
        /// _codSituacion on the consultas page. This call needs no token. The lookup matches only
        /// when the instance from SettingsScraper is the one the page uses in its ids.
        /// </summary>
        public async static Task<string> GetCodEdicion()
        {
            
            Init();
            var response = await _httpClient.GetAsync("es/web/recursos-humans/consultas");
            string content = await response.Content.ReadAsStringAsync();            

            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.Load(new StringReader(content));

            // The XPath below starts with //, so although it is run on the body node it searches
            // the whole document.
            var body = doc.DocumentNode.Descendants("body").FirstOrDefault();
            var instance = await SettingsScraper.GetInstance();
            string codEdicion = body.SelectSingleNode("//*[@id=\"_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_codSituacion\"]").Attributes["value"].Value;

            return codEdicion;
        }

        /// <summary>
        /// Posts a query over a position range for one department, shift and category, and returns
        /// the HTML reply. In this signature posicionInicial comes before posicionFinal, which is
        /// the reverse of GetPuntosCorte, so positional callers must keep the two apart.
        /// </summary>
        public async static Task<string> GetSituacionLaboral(string departamentoDesc,string turnoCod, string categoriaCod, string departamentoCod, string turnoDesc, string categoriaDesc, string posicionInicial, string posicionFinal,string codEdicion)
        {
            Init();
            await GetPAuth();
            var instance = await SettingsScraper.GetInstance();
            List<KeyValuePair<string, string>> formValues = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_codSituacion",  codEdicion),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_departamentoDesc", departamentoDesc),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_turnoCod", turnoCod),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_categoriaCod", categoriaCod),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_departamentoCod", departamentoCod),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_turnoDesc", turnoDesc),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_categoriaDesc", categoriaDesc),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_departamentoDesc", departamentoDesc),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_posicionInicial", posicionInicial),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_posicionFinal", posicionFinal)
                };

            // The action name in the query string selects the server handler and the token travels
            // in the URL. The form values go in the body.
            var response = await _httpClient.PostAsync("es/web/recursos-humans/consultas?p_p_id=es_gva_san_BolsaPortlet_INSTANCE_" + instance + "&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_javax.portlet.action=goListaSituacionCandidatos&p_auth=" + _pAuth, new FormUrlEncodedContent(formValues));
            string content = await response.Content.ReadAsStringAsync();
            // A 403 is treated as an expired token. The token is read again, the whole call is
            // repeated with the same arguments, and the retry's content replaces this reply's
            // content.
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                await RefreshPAuth();
                content = await GetSituacionLaboral(departamentoDesc, turnoCod, categoriaCod, departamentoCod, turnoDesc, categoriaDesc, posicionInicial, posicionFinal, codEdicion);
            }            

            return content;
        }


        /// <summary>
        /// Lists the contracts for one category and edition in a given month and year. The year
        /// argument is sent under the field name ending in _any.
        /// </summary>
        public async static Task<string> GetContratos(string codCategoria, string codedicion, string mes, string anyo)
        {
            Init();
            await GetPAuth();
            var instance = await SettingsScraper.GetInstance();
            List<KeyValuePair<string, string>> formValues = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_categoria",  codCategoria),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_codedicion", codedicion),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_mes", mes),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_any", anyo)
                    
                };

            // Same URL shape as the other portlet posts, with goListaContratados as the action and
            // the cached token appended.
            var response = await _httpClient.PostAsync("es/web/recursos-humans/consultas?p_p_id=es_gva_san_BolsaPortlet_INSTANCE_" + instance + "&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_javax.portlet.action=goListaContratados&p_auth=" + _pAuth, new FormUrlEncodedContent(formValues));
            string content = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                await RefreshPAuth();
                content = await GetContratos(codCategoria, codedicion, mes, anyo);
            }

            return content;
        }

        /// <summary>
        /// Looks up one candidate's record by edition code, DNI and name. The edition code fills
        /// both the codedicion field and the codDiligEdicion field.
        /// </summary>
        public async static Task<string> GetFichaPersonal(string codEdicion, string dni, string apellido)
        {
            Init();
            await GetPAuth();
            var instance = await SettingsScraper.GetInstance();

            var form = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_codedicion",  codEdicion),
                    new KeyValuePair<string, string>("p_auth", _pAuth),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_codDiligEdicion", codEdicion),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_dni", dni),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_apellidosNombre", apellido)
                });

            // Declares UTF-8 as the charset of the encoded form, so the server decodes non-ASCII
            // letters in names with the same encoding used to build the body.
            form.Headers.ContentType.CharSet = "UTF-8";

            // Unlike the other portlet posts, this one carries p_auth in the form body rather than
            // in the URL.
            var response = await _httpClient.PostAsync("es/web/recursos-humans/consultas?p_p_id=es_gva_san_BolsaPortlet_INSTANCE_" + instance + "&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_javax.portlet.action=goconsultaCandidatosInscritos", form);
            string content = await response.Content.ReadAsStringAsync();

            // The retry repeats the call after RefreshPAuth, so the rebuilt form picks up the new
            // token.
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                await RefreshPAuth();
                content = await GetFichaPersonal(codEdicion, dni, apellido);
            }

            return content;
        }

        /// <summary>
        /// Fetches cut-off data for the operational list and returns the HTML. Here posicionFinal
        /// comes before posicionInicial in the signature, so callers that pass arguments by
        /// position must follow that order.
        /// </summary>
        public async static Task<string> GetPuntosCorte(string codEdicionBolsa, string turnoCod, string categoriaCod, string departamentoCod, string turnoDesc, string categoriaDesc,string departamentoDesc, string posicionFinal, string posicionInicial)
        {
            Init();
            await GetPAuth();
            var instance = await SettingsScraper.GetInstance();
            List<KeyValuePair<string, string>> formValues = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_codedicion",  codEdicionBolsa),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_turnoCod", turnoCod),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_categoriaCod", categoriaCod),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_departamentoCod", departamentoCod),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_turnoDesc", turnoDesc),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_categoriaDesc", categoriaDesc),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_departamentoDesc", departamentoDesc),                    
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_posicionFinal", posicionFinal),
                    new KeyValuePair<string, string>("_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_posicionInicial", posicionInicial)
                };

            var response = await _httpClient.PostAsync("es/web/recursos-humans/consultas?p_p_id=es_gva_san_BolsaPortlet_INSTANCE_" + instance + "&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&_es_gva_san_BolsaPortlet_INSTANCE_" + instance + "_javax.portlet.action=golstCandidatosListaOperativa&p_auth=" + _pAuth, new FormUrlEncodedContent(formValues));
            string content = await response.Content.ReadAsStringAsync();
            // A 403 re-reads the token and repeats the call, with the arguments passed back in
            // this signature's own order.
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                await RefreshPAuth();
                content = await GetPuntosCorte(codEdicionBolsa,turnoCod, categoriaCod, departamentoCod, turnoDesc, categoriaDesc, departamentoDesc, posicionFinal, posicionInicial);
            }
            return content;
        }

        public async static Task<string> GetConcursoMeritos(string categoriaDesc)
        {
            HttpClient httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler())
            {
                BaseAddress = new Uri("https://www.gva.es/")
            };

            // The category is URL-encoded before it fills the descripcion parameter. Every other
            // parameter is fixed in the string.
            var url = string.Format("es/inicio/atencion_ciudadano/buscadores/busc_empleo_publico?_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_formDate=1682870939184&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_descripcion={0}&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_titulaciones=0&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_convocatorias=2139&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_tiposOrganismo=GVA%23CONS&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_organismo=SANIDAD&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_estado=0&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_pagina=0&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_tamanyoPagina=99"
                , WebUtility.UrlEncode(categoriaDesc));


            using (httpClient)
            {
                var response = await httpClient.GetAsync(Uri.EscapeUriString(url));
                string content = await response.Content.ReadAsStringAsync();
                return content;
            }
        
        }
         /// <summary>
         /// Builds the same search as GetConcursoMeritos but with different convocatorias and
         /// formDate values. Its format string is a full URL, so the request goes to that address
         /// directly.
         /// </summary>
         public async static Task<string> GetOposicion(string categoriaDesc)
        {
            HttpClient httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler())
            {
                BaseAddress = new Uri("https://www.gva.es/")
            };

            var url = string.Format("https://www.gva.es/es/inicio/atencion_ciudadano/buscadores/busc_empleo_publico?_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_formDate=1682872842781&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_descripcion={0}&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_titulaciones=0&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_convocatorias=161&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_tiposOrganismo=GVA%23CONS&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_organismo=SANIDAD&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_estado=0&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_pagina=0&_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet_tamanyoPagina=99"
                , WebUtility.UrlEncode(categoriaDesc));


            using (httpClient)
            {
                var response = await httpClient.GetAsync(Uri.EscapeUriString(url));
                string content = await response.Content.ReadAsStringAsync();
                return content;
            }
        
        }
    }
}
