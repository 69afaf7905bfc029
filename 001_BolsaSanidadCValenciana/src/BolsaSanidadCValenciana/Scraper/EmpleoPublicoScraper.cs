/*
 * Lists merit-based competitions and public exams for a category by reading result pages from the
 * public employment portal. Both methods fetch HTML through the shared HTTP helper and return an
 * empty list when the page shows the "no results" message. Otherwise they select the list items of
 * the employment portlet and read each item's nested divs by position. Each readable item becomes
 * an EmpleoPublico object; items that fail to parse are skipped, and any other failure gives null.
 */
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCVXamarin.Helpers;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class EmpleoPublicoScraper
    {
        public static async Task<IList<EmpleoPublico>> GetConcursoMeritos(string categoriaDesc)
        {
            try
            {
                List<EmpleoPublico> result = new List<EmpleoPublico>();

                var response = await HttpClientHelper.GetConcursoMeritos(categoriaDesc);

                // The no-results text is checked on the raw HTML before parsing, which avoids
                // running the XPath on a page that has no result list.
                if (response.Contains("No se han encontrado resultados")) return result;

                HtmlDocument doc = new HtmlDocument();
                doc.Load(new StringReader(response));

                var table = doc.DocumentNode.Descendants("body").FirstOrDefault();
                if (table == null) return new List<EmpleoPublico>();
                // When this XPath matches nothing, HtmlAgilityPack's SelectNodes yields null and
                // ToList throws. The outer catch then returns null for the whole call.
                foreach (var row in table.SelectNodes("//*[@id=\"portlet_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet\"]/div/div/div/div[3]/ul/li").ToList())
                {
                    try
                    {
                        EmpleoPublico empleoPublico = new EmpleoPublico();

                        // Fields are found by div position within the item: div 2 gives the
                        // status, div 3 the title link, and divs 4 to 7 give the body, process,
                        // test type and seats, each from its second span.
                        string tipoPrueba = row.Descendants("div").ToList()[6].Descendants("span").ToList()[1].InnerText;
                        string procesoSelectivo = row.Descendants("div").ToList()[5].Descendants("span").ToList()[1].InnerText;
                        string organismo = row.Descendants("div").ToList()[4].Descendants("span").ToList()[1].InnerText;
                        string plazas = row.Descendants("div").ToList()[7].Descendants("span").ToList()[1].InnerText;
                        string titulo = row.Descendants("div").ToList()[3].Descendants("h3").FirstOrDefault().Descendants("a").FirstOrDefault().InnerText;
                        // An item is marked closed when its status div's class contains
                        // "no-vigente"; any other class counts as open.
                        string estado = row.Descendants("div").ToList()[2].Attributes["class"].Value.Contains("no-vigente") ? "Cerrado" : "Abierto";
                        // The link's href is stored as the identifier, exactly as written in the
                        // page.
                        string id = row.Descendants("div").ToList()[3].Descendants("h3").FirstOrDefault().Descendants("a").FirstOrDefault().Attributes["href"].Value;

                        empleoPublico.TipoPrueba = tipoPrueba;
                        empleoPublico.Organismo = organismo;
                        empleoPublico.Nombre = titulo;
                        empleoPublico.ProcesoSelectivo = procesoSelectivo;
                        empleoPublico.Id = id;
                        // A seat count that is not a plain integer throws, so that item is left
                        // out of the result.
                        empleoPublico.Plazas = int.Parse(plazas);
                        empleoPublico.Estado = estado;
                        result.Add(empleoPublico);
                    }
                    catch
                    { }
                }
                return result;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses the page exactly as the merit-competition listing does; only the helper request
        /// that fetches the HTML differs.
        /// </summary>
        public static async Task<IList<EmpleoPublico>> GetOposicion(string categoriaDesc)
        {
            try
            {
                List<EmpleoPublico> result = new List<EmpleoPublico>();

                var response = await HttpClientHelper.GetOposicion(categoriaDesc);

                // An empty list here means the portal reported no results, while null means the
                // fetch or page parsing failed.
                if (response.Contains("No se han encontrado resultados")) return result;

                HtmlDocument doc = new HtmlDocument();
                doc.Load(new StringReader(response));

                var table = doc.DocumentNode.Descendants("body").FirstOrDefault();
                if (table == null) return new List<EmpleoPublico>();
                // Same portlet path as the competition listing, so a page with no matching items
                // also ends in the outer catch and returns null.
                foreach (var row in table.SelectNodes("//*[@id=\"portlet_es_gva_es_siac_portlet_SiacEmpleoPublicoPortlet\"]/div/div/div/div[3]/ul/li").ToList())
                {
                    try
                    {
                        EmpleoPublico empleoPublico = new EmpleoPublico();

                        string tipoPrueba = row.Descendants("div").ToList()[6].Descendants("span").ToList()[1].InnerText;
                        string procesoSelectivo = row.Descendants("div").ToList()[5].Descendants("span").ToList()[1].InnerText;
                        string organismo = row.Descendants("div").ToList()[4].Descendants("span").ToList()[1].InnerText;
                        string plazas = row.Descendants("div").ToList()[7].Descendants("span").ToList()[1].InnerText;
                        string titulo = row.Descendants("div").ToList()[3].Descendants("h3").FirstOrDefault().Descendants("a").FirstOrDefault().InnerText;
                        string estado = row.Descendants("div").ToList()[2].Attributes["class"].Value.Contains("no-vigente") ? "Cerrado" : "Abierto";
                        string id = row.Descendants("div").ToList()[3].Descendants("h3").FirstOrDefault().Descendants("a").FirstOrDefault().Attributes["href"].Value;

                        empleoPublico.TipoPrueba = tipoPrueba;
                        empleoPublico.Organismo = organismo;
                        empleoPublico.Nombre = titulo;
                        empleoPublico.ProcesoSelectivo = procesoSelectivo;
                        empleoPublico.Id = id;
                        // An item whose seat count cannot be parsed is dropped by the inner catch,
                        // and the loop moves on to the next item.
                        empleoPublico.Plazas = int.Parse(plazas);
                        empleoPublico.Estado = estado;

                        result.Add(empleoPublico);
                    }
                    catch
                    { }
                }
                return result;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
