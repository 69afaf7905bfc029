/*
 * Provides cut-off scores in three ways. Two methods read JSON feeds named after a category code,
 * and one scrapes the portal's cut-off table for a shift, category and department within a
 * position range. Every path prefixes a score that begins with a dot with a zero, so ".85" becomes
 * "0.85".
 */
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCVXamarin.Helpers;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class PuntosCorteScraper
    {
        /// <summary>
        /// Reads the feed named codCategoria plus ".txt". Any failure returns null instead of
        /// throwing, including a null feed or a null Puntos in one entry.
        /// </summary>
        public static async Task<PuntosCorte[]> GetPuntosCorteByCategoria(string codCategoria)
        {
            try
            {
                HttpClient client = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());
                string str = await client.GetStringAsync("https://storage.example/feeds/" + codCategoria + ".txt");
                str = str.Replace("\n", "");
                PuntosCorte[] cortes = JsonConvert.DeserializeObject<PuntosCorte[]>(str);
                foreach (var corte in cortes)
                {
                    if (corte.Puntos.StartsWith("."))
                    {
                        corte.Puntos = "0" + corte.Puntos;
                    }
                }
                return cortes;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the feed named codCategoria plus "Vacantes.txt", a JSON array of arrays, flattens
        /// it and removes duplicates using PuntosCorte's equality. There is no catch, so errors
        /// reach the caller.
        /// </summary>
        public static async Task<List<PuntosCorte>> GetPuntosCorteVacantesByCategoria(string codCategoria)
        {
            HttpClient client = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());
            string str = await client.GetStringAsync("https://storage.example/feeds/" + codCategoria + "Vacantes.txt");
            str = str.Replace("\n", "");
            var cortes = JsonConvert.DeserializeObject<List<List<PuntosCorte>>>(str).SelectMany(x => x).Distinct().ToList();
            foreach(var corte in cortes)
            {
                if (corte.Puntos.StartsWith("."))
                {
                    corte.Puntos = "0" + corte.Puntos;
                }
            }
            return cortes;
        }

        public static async Task<List<PuntosCorte>> GetPuntosCorte(string turnoCod, string categoriaCod, string departamentoCod, string turnoDesc, string categoriaDesc, string departamentoDesc, string posicionInicial, string posicionFinal)
        {
            try
            {
                List<PuntosCorte> puntosCorteList = new List<PuntosCorte>();
                // The edition code is fetched by blocking on the async call through
                // AsyncHelper.RunSync rather than awaiting it.
                string codEdicion = AsyncHelper.RunSync(async () => await ContratacionScraper.GetCodEdicionBolsa());
                var html = await HttpClientHelper.GetPuntosCorte(codEdicion, turnoCod, categoriaCod, departamentoCod, turnoDesc, categoriaDesc, departamentoDesc, posicionFinal, posicionInicial);
                var htmlDocument = new HtmlDocument();
                htmlDocument.Load(new StringReader(html));
                var table = htmlDocument.DocumentNode.Descendants("table").FirstOrDefault();
                // Each row holds three "label: value" cells for position, name and score. The text
                // between the first and second colon is kept, so "Posición: 12" yields "12". A row
                // that lacks a cell or a colon is skipped.
                foreach (var tr in table.Descendants("tr"))
                {
                    PuntosCorte puntosCorte = new PuntosCorte();
                    try
                    {
                        var posicion = tr.Descendants("td").ToList()[0].InnerText;
                        posicion = posicion.Replace("\t", "");
                        posicion = posicion.Replace("\n", "");
                        
                        posicion = posicion.Split(':')[1];
                        posicion = posicion.Trim();
                        // Non-breaking-space entities are removed only from the position value.
                        posicion = posicion.Replace("&nbsp;", "");
                        var nombre = tr.Descendants("td").ToList()[1].InnerText;
                        nombre = nombre.Replace("\t", "");
                        nombre = nombre.Replace("\n", "");
                        nombre = nombre.Split(':')[1];
                        nombre = nombre.Trim();
                        var valor = tr.Descendants("td").ToList()[2].InnerText;
                        valor = valor.Replace("\t", "");
                        valor = valor.Replace("\n", "");
                        valor = valor.Split(':')[1];
                        valor = valor.Trim();
                        if (valor.StartsWith("."))
                        {
                            valor = "0" + valor;
                        }
                        puntosCorte.Nombre = nombre;
                        puntosCorte.Puntos = valor;
                        puntosCorte.Posicion = posicion;
                        puntosCorteList.Add(puntosCorte);
                    }
                    catch
                    {
                        continue;
                    }
                }
                // The first parsed entry is dropped. On an empty list RemoveAt throws and the
                // catch returns an empty list, which is also the result when the page has no
                // table.
                puntosCorteList.RemoveAt(0);
                return puntosCorteList;
            }
            catch
            {
                return new List<PuntosCorte>();
            }
        }
    }
}
