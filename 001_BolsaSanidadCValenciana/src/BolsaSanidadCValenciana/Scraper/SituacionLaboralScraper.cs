/*
 * Scrapes the portal's job-status table for candidates of a shift, category and department between
 * two positions, and counts how many above a position have a given status. The counting methods
 * walk down from posicionFinal in windows of 1500 positions. Each window is fetched with
 * GetSituacionLaboral and every row's Situacion is compared with estado. One method caps the count
 * at 500 and returns text; the other counts everything and returns a number.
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
    public static class SituacionLaboralScraper
    {
        /// <summary>
        /// Returns one entry per table row with five "label: value" cells: position, name, status,
        /// category and department. Each keeps the text between the first and second colon. Rows
        /// that cannot be parsed are skipped, and a failed download or missing table gives null.
        /// </summary>
        public static async Task<List<SituacionLaboral>> GetSituacionLaboral(string turnoCod, string categoriaCod, string departamentoCod, string turnoDesc, string categoriaDesc, string departamentoDesc, string posicionInicial, string posicionFinal, string codEdicion)
        {
            try
            {
                List<SituacionLaboral> situacionesLaborales = new List<SituacionLaboral>();
                var html = await HttpClientHelper.GetSituacionLaboral(departamentoDesc, turnoCod, categoriaCod, departamentoCod, turnoDesc, categoriaDesc, posicionInicial, posicionFinal, codEdicion);
                var htmlDocument = new HtmlDocument();
                htmlDocument.Load(new StringReader(html));
                var table = htmlDocument.DocumentNode.Descendants("table").FirstOrDefault();
                foreach (var tr in table.Descendants("tr"))
                {
                    SituacionLaboral situacionLaboral = new SituacionLaboral();
                    // A row without any td cell, such as a row of heading cells, passes this check
                    // and is skipped by the inner try below.
                    if (tr.Descendants("td").FirstOrDefault()?.InnerText.Contains("Baremaci") == true)
                    {
                        continue;
                    }
                    try
                    {
                        var puesto = tr.Descendants("td").ToList()[0].InnerText;
                        puesto = puesto.Replace("\t", "");
                        puesto = puesto.Replace("\n", "");
                        puesto = puesto.Split(':')[1];
                        puesto = puesto.Trim();
                        var nombre = tr.Descendants("td").ToList()[1].InnerText;
                        nombre = nombre.Replace("\t", "");
                        nombre = nombre.Replace("\n", "");
                        nombre = nombre.Split(':')[1];
                        nombre = nombre.Trim();
                        var situacion = tr.Descendants("td").ToList()[2].InnerText;
                        situacion = situacion.Replace("\t", "");
                        situacion = situacion.Replace("\n", "");
                        situacion = situacion.Split(':')[1];
                        situacion = situacion.Trim();
                        var categoria = tr.Descendants("td").ToList()[3].InnerText;
                        categoria = categoria.Replace("\t", "");
                        categoria = categoria.Replace("\n", "");
                        categoria = categoria.Split(':')[1];
                        categoria = categoria.Trim();
                        var departamento = tr.Descendants("td").ToList()[4].InnerText;
                        departamento = departamento.Replace("\t", "");
                        departamento = departamento.Replace("\n", "");
                        departamento = departamento.Split(':')[1];
                        departamento = departamento.Trim();

                        situacionLaboral.Categoria = categoria;
                        situacionLaboral.Departamento = departamento;
                        situacionLaboral.Nombre = nombre;
                        situacionLaboral.Puesto = puesto;
                        situacionLaboral.Situacion = situacion;
                        situacionesLaborales.Add(situacionLaboral);
                    }
                    catch
                    {
                        continue;
                    }
                }
                return situacionesLaborales;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<string> GetSituacionLaboralDisponiblesArriba(string turnoCod, string categoriaCod, string departamentoCod, string turnoDesc, string categoriaDesc, string departamentoDesc, string posicionInicial, string posicionFinal, string estado)
        {
            try
            {
                var codEdicion = await HttpClientHelper.GetCodEdicion();
                int disponiblesArriba = 0;
                // Each window runs from i-1500 to i, but not below posicionInicial. With
                // posicionFinal 4000 and posicionInicial 1000, the requests cover 2500–4000,
                // 1000–2500 and 1000–1000, after which i is -500 and the loop ends.
                int i = int.Parse(posicionFinal);
                for (; i >= int.Parse(posicionInicial); i = i - 1500)
                {
                    // GetSituacionLaboral returns null on failure, which makes the foreach below
                    // throw, so this method returns null. A non-numeric position does the same
                    // through int.Parse.
                    var situaciones = await GetSituacionLaboral(turnoCod, categoriaCod, departamentoCod, turnoDesc, categoriaDesc, departamentoDesc, System.Math.Max(i - 1500, int.Parse(posicionInicial)).ToString(), i.ToString(), codEdicion);
                    foreach (var p in situaciones)
                    {
                        // Situacion is compared with estado exactly, including case and spacing.
                        if (p.Situacion == estado)
                        {
                            disponiblesArriba++;
                        }
                        // Counting stops at 500 matches, both within the current window and across
                        // windows.
                        if (disponiblesArriba >= 500)
                        {
                            break;
                        }
                    }
                    if (disponiblesArriba >= 500)
                    {
                        break;
                    }
                }
                // Reaching the cap stops the walk early, so the count is shown as "más de N".
                // Otherwise every window was read and the plain count is returned.
                if (disponiblesArriba >= 500)
                {
                    return "más de " + disponiblesArriba.ToString();
                }
                return disponiblesArriba.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Performs the same walk without the 500 cap and returns the full count. Returns -1 when a
        /// fetch fails or a position is not a number.
        /// </summary>
        public static async Task<int> GetSituacionLaboralDisponiblesArribaSinContador(string turnoCod, string categoriaCod, string departamentoCod, string turnoDesc, string categoriaDesc, string departamentoDesc, string posicionInicial, string posicionFinal, string estado)
        {
            try
            {
                var codEdicion = await HttpClientHelper.GetCodEdicion();
                int disponiblesArriba = 0;
                for (int i = int.Parse(posicionFinal); i >= int.Parse(posicionInicial); i = i - 1500)
                {
                    var situaciones = await GetSituacionLaboral(turnoCod, categoriaCod, departamentoCod, turnoDesc, categoriaDesc, departamentoDesc, System.Math.Max(i - 1500, int.Parse(posicionInicial)).ToString(), i.ToString(), codEdicion);
                    foreach (var p in situaciones)
                    {
                        if (p.Situacion == estado)
                        {
                            disponiblesArriba++;
                        }
                    }
                }
                return disponiblesArriba;
            }
            catch
            {
                return -1;
            }
        }
    }
}
