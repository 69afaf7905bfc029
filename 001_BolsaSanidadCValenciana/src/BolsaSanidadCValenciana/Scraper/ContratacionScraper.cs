/*
 * Reads edition codes and the list of hirings for the job pool. Each of the three code fetchers
 * downloads a text file from a data host, removes newlines, and deserializes it as JSON, returning
 * null on any failure. The hirings method gets HTML through the shared HTTP helper and reads the
 * first table on the page. Each row's cells hold "label: value" text, and the rows become
 * Contratacion objects, with unreadable rows dropped one by one.
 */
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCVXamarin.Helpers;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class ContratacionScraper
    {
        public static async Task<CodEdicion[]> GetCodEdicion()
        {
            try
            {
                HttpClient httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());

                // GetStringAsync throws on a non-success status, so an HTTP error also ends in the
                // catch and a null result.
                string response = await httpClient.GetStringAsync("https://datos-app.example/ficheros/CodEdicion.txt");

                // The file is expected to hold a JSON array of CodEdicion objects; removing
                // newlines first leaves the content as a single line.
                return JsonConvert.DeserializeObject<CodEdicion[]>(response.Replace("\n", ""));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static async Task<string> GetCodEdicionBolsa()
        {
            try
            {
                HttpClient httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());

                string response = await httpClient.GetStringAsync("https://datos-app.example/ficheros/CodEdicionBolsa.txt");

                // The file content must be a quoted JSON string literal, not bare text, or
                // deserializing fails and null is returned.
                return JsonConvert.DeserializeObject<string>(response.Replace("\n", ""));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static async Task<string> GetCodEdicionBolsaProvisional()
        {
            try
            {
                HttpClient httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());

                string response = await httpClient.GetStringAsync("https://datos-app.example/ficheros/EdicionBolsaProvisional.txt");

                return JsonConvert.DeserializeObject<string>(response.Replace("\n", ""));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static async Task<IList<Contratacion>> GetContrataciones(string codCategoria, string codedicion, string mes, string anyo)
        {
            try
            {
                List<Contratacion> contrataciones = new List<Contratacion>();
                var response = await HttpClientHelper.GetContratos(codCategoria, codedicion, mes, anyo);
                HtmlDocument doc = new HtmlDocument();
                doc.Load(new StringReader(response));

                var table = doc.DocumentNode.Descendants("table").FirstOrDefault();
                // A page without any table gives an empty list, while a failure to fetch or parse
                // gives null, so callers can tell the two apart.
                if (table == null) return new List<Contratacion>();
                foreach (var row in table.Descendants("tr"))
                {
                    // A row with fewer than ten td cells, or a cell without a colon, throws an
                    // index error here. That row is skipped silently and the loop goes on.
                    try
                    {
                        Contratacion contratacion = new Contratacion();

                        string nombre = row.Descendants("td").ToList()[0].InnerText;
                        nombre = nombre.Replace("\t", "");
                        nombre = nombre.Replace("\n", "");
                        // Only the text between the first and second colon is kept. A value that
                        // itself contains a colon keeps just its first segment.
                        nombre = nombre.Split(':')[1];
                        nombre = nombre.Trim();

                        string turno = row.Descendants("td").ToList()[1].InnerText;
                        turno = turno.Replace("\t", "");
                        turno = turno.Replace("\n", "");
                        turno = turno.Split(':')[1];
                        turno = turno.Trim();

                        string categoria = row.Descendants("td").ToList()[2].InnerText;
                        categoria = categoria.Replace("\t", "");
                        categoria = categoria.Replace("\n", "");
                        categoria = categoria.Split(':')[1];
                        categoria = categoria.Trim();

                        string departamento = row.Descendants("td").ToList()[3].InnerText;
                        departamento = departamento.Replace("\t", "");
                        departamento = departamento.Replace("\n", "");
                        departamento = departamento.Split(':')[1];
                        departamento = departamento.Trim();

                        string posicion = row.Descendants("td").ToList()[4].InnerText;
                        posicion = posicion.Replace("\t", "");
                        posicion = posicion.Replace("\n", "");
                        posicion = posicion.Split(':')[1];
                        posicion = posicion.Trim();

                        // Rows whose position reads "null" or "(null)" are dropped before the
                        // remaining cells are read.
                        if (posicion == "null" || posicion == "(null)") continue;

                        string fInicio = row.Descendants("td").ToList()[5].InnerText;
                        fInicio = fInicio.Replace("\t", "");
                        fInicio = fInicio.Replace("\n", "");
                        fInicio = fInicio.Split(':')[1];
                        fInicio = fInicio.Trim();

                        // Unlike the other cells, the end-date cell is not split on a colon, so
                        // its whole trimmed text, label included, is stored.
                        string fFin = row.Descendants("td").ToList()[6].InnerText;
                        fFin = fFin.Replace("\t", "");
                        fFin = fFin.Replace("\n", "");
                        fFin = fFin.Replace("\n", "");
                        fFin = fFin.Trim();

                        string tipoNombramiento = row.Descendants("td").ToList()[7].InnerText;
                        tipoNombramiento = tipoNombramiento.Replace("\t", "");
                        tipoNombramiento = tipoNombramiento.Replace("\n", "");
                        tipoNombramiento = tipoNombramiento.Split(':')[1];
                        tipoNombramiento = tipoNombramiento.Trim();

                        string breve = row.Descendants("td").ToList()[8].InnerText;
                        breve = breve.Replace("\t", "");
                        breve = breve.Replace("\n", "");
                        breve = breve.Split(':')[1];
                        breve = breve.Trim();

                        string jornada = row.Descendants("td").ToList()[9].InnerText;
                        jornada = jornada.Replace("\t", "");
                        jornada = jornada.Replace("\n", "");
                        jornada = jornada.Split(':')[1];
                        jornada = jornada.Trim();

                        contratacion.Breve = breve;
                        contratacion.Categoria = categoria;
                        contratacion.Departamento = departamento;
                        contratacion.FFin = fFin;
                        contratacion.FInicio = fInicio;
                        contratacion.Jornada = jornada;
                        contratacion.Nombre = nombre;
                        contratacion.Posicion = posicion;
                        contratacion.TipoNombramiento = tipoNombramiento;
                        contratacion.Turno = turno;

                        contrataciones.Add(contratacion);
                    }
                    catch
                    { }
                }
                // The first collected entry is always discarded. If no row was parsed, the list
                // stays empty and is returned as it is.
                if (contrataciones.Any()) contrataciones.RemoveAt(0);
                return contrataciones;
            }
            catch
            {
                return null;
            }
        }
    }
}
