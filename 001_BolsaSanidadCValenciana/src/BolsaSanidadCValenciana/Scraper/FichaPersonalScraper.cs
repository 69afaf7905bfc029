/*
 * Builds a candidate's FichaPersonal from the portal's personal-record HTML page, which is either
 * fetched by ID and surname or passed in as a string. Both overloads take the same path. They
 * return null when the page shows the not-found message, split the name line at "DNI:", then walk
 * the page's paragraphs. Each category paragraph becomes a Puesto whose score rows and department
 * rows come from a pair of tables picked by a running table index. Afterwards only positions with
 * a non-null Puntos are kept, and DNI and surname are upper-cased. Any exception returns null.
 */
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCV.Scraper;
using BolsaSanidadCVXamarin.Helpers;
using HtmlAgilityPack;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class FichaPersonalScraper
    {
        /// <summary>
        /// Fetches the record for the given ID and surname from the definitive list when definitiva
        /// is true, otherwise from the provisional one, and parses it. Returns null when the portal
        /// reports no record or when any step throws.
        /// </summary>
        public static async Task<FichaPersonal> GetFichaPersonal(string dni, string apellido, bool definitiva)
        {
            try
            {

                // Both edition codes are awaited one after the other although only one is used, so
                // a failure fetching either one makes the whole call return null.
                var codEdicionBolsa = await ContratacionScraper.GetCodEdicionBolsa();
                var codEdicionBolsaProv = await ContratacionScraper.GetCodEdicionBolsaProvisional();

                var codEdicionBolsaBueno = definitiva ? codEdicionBolsa : codEdicionBolsaProv;

                FichaPersonal fichaPersonal = new FichaPersonal();
                var html = await HttpClientHelper.GetFichaPersonal(codEdicionBolsaBueno, dni, apellido);
                var htmlDocument = new HtmlDocument();
                htmlDocument.Load(new StringReader(html));
                // Matching the prefix up to the accented letter works whether that letter arrives
                // as a character or as an HTML entity.
                if(htmlDocument.DocumentNode.InnerText.Contains("NO SE ENCUENTRA LA INFORMACI"))
                {
                    return null;
                }
                var body = htmlDocument.DocumentNode.Descendants("body").FirstOrDefault();
                // The name line is the second paragraph inside a fixed portlet element. If the
                // path matches nothing, reading InnerText throws and the method returns null. Text
                // before "DNI:" is the full name and text after it is the ID, untrimmed: "NOMBRE
                // APELLIDO DNI:123X" gives "NOMBRE APELLIDO " and "123X".
                var t = body.SelectSingleNode("//*[@id=\"portlet_es_gva_san_BolsaPortlet_INSTANCE_MOrmbf5NqRpX\"]/div/div[2]/div/p[2]").InnerText;
                fichaPersonal.NombreCompleto = t.Split(new[] { "DNI:" }, StringSplitOptions.RemoveEmptyEntries)[0];
                fichaPersonal.Dni = t.Split(new[] { "DNI:" }, StringSplitOptions.RemoveEmptyEntries)[1];
                fichaPersonal.Apellido = apellido;
                // contador indexes the current position's score table, and its department table is
                // the next one. It starts at -2 and grows by 3 per added position, so the first
                // position reads tables 1 and 2 and the second reads 4 and 5. An excluded
                // paragraph subtracts 2, so after one position and one exclusion the next position
                // reads tables 2 and 3.
                int contador = -2;
                // Paragraph j+2 is the candidate category line. The loop walks every paragraph
                // and stops once j reaches the last paragraph index, and an index past the end
                // throws and is skipped by the catch below.
                for (var j = 0; j <= body.Descendants("p").Count(); j++)
                {
                    Puesto puesto = new Puesto();
                    try
                    {
                        if (body.Descendants("p").ToList().Count - 1 <= j)
                        {
                            break;
                        }
                        var categoria = body.Descendants("p").ToList()[j + 2].InnerText;
                        if (categoria.ToLower().Contains("excluido"))
                        {
                            // A paragraph mentioning exclusion drops the position added just
                            // before it and moves contador back by 2. If no position has been
                            // added yet, RemoveAt throws and the catch skips the paragraph with
                            // contador unchanged.
                            fichaPersonal.Puestos.RemoveAt(fichaPersonal.Puestos.Count() - 1);
                            contador = contador - 2;
                            continue;
                        }
                        // The category is the text before "Turno:" with the entity-encoded word
                        // "Categoría" removed. A paragraph without "turno" is taken as an internal
                        // temporary promotion. The turno check ignores case but the split does
                        // not, so a lower-case "turno" with no "Turno:" throws before the position
                        // is added, and the paragraph is skipped.
                        puesto.Categoria = categoria.Split(new[] { "Turno:" }, StringSplitOptions.RemoveEmptyEntries)[0].Replace("Categor&iacute;a", "").Trim();
                        if (categoria.ToLower().Contains("turno"))
                        {
                            puesto.Turno = categoria.Split(new[] { "Turno:" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                        }
                        else
                        {
                            puesto.Turno = "Promoción interna temporal";
                        }
                        // The position is added and contador advanced before the tables are read.
                        // If a table index is out of range, the position stays in the list with no
                        // rows.
                        fichaPersonal.Puestos.Add(puesto);
                        contador = contador + 3;
                        var primeraTabla = body.Descendants("table").ToList()[contador];
                        var segundaTabla = body.Descendants("table").ToList()[contador + 1];
                        // Each score row is a label cell and a value cell with tabs and newlines
                        // stripped. The header row containing "Baremaci" is skipped, and the first
                        // row with fewer than two cells ends the table.
                        foreach (var tr in primeraTabla.Descendants("tr"))
                        {
                            try
                            {
                                Baremacion baremacion = new Baremacion();
                                if (tr.Descendants("td").ToList()[0].InnerText.Contains("Baremaci"))
                                {
                                    continue;
                                }
                                var texto = tr.Descendants("td").ToList()[0].InnerText;
                                texto = texto.Replace("\t", "");
                                texto = texto.Replace("\n", "");
                                texto = texto.Trim();
                                var valor = tr.Descendants("td").ToList()[1].InnerText;
                                valor = valor.Replace("\t", "");
                                valor = valor.Replace("\n", "");
                                valor = valor.Trim();
                                baremacion.Texto = texto;
                                baremacion.Valor = valor;
                                baremacion.Categoria = puesto.Categoria;
                                puesto.Baremaciones.Add(baremacion);
                            }
                            catch
                            {
                                break;
                            }
                        }

                        // Department rows are parsed the same way, but the value also loses
                        // carriage returns and every space, so "1 234" becomes "1234".
                        foreach (var tr in segundaTabla.Descendants("tr"))
                        {
                            try
                            {
                                Departamento departamento = new Departamento();
                                if (tr.Descendants("td").ToList()[0].InnerText.Contains("Departamento"))
                                {
                                    continue;
                                }
                                var texto = tr.Descendants("td").ToList()[0].InnerText;
                                texto = texto.Replace("\t", "");
                                texto = texto.Replace("\n", "");
                                texto = texto.Trim();
                                var valor = tr.Descendants("td").ToList()[1].InnerText;
                                valor = valor.Replace("\t", "");
                                valor = valor.Replace("\n", "");
                                valor = valor.Replace("\r", "");
                                valor = valor.Replace(" ", "");
                                valor = valor.Trim();
                                departamento.Total = valor;
                                departamento.Puesto = texto;
                                departamento.Categoria = puesto.Categoria;
                                puesto.Departamentos.Add(departamento);
                            }
                            catch
                            {
                                break;
                            }
                        }
                        continue;
                    }
                    catch
                    {
                        puesto = new Puesto();
                        continue;
                    }
                }
                // Only positions whose Puntos is non-null are returned. Puntos is never assigned
                // in this method, so which positions pass depends on how Puesto provides it.
                var puestosB = new System.Collections.Generic.List<Puesto>();
                for (var i = 0; i <= fichaPersonal.Puestos.Count() - 1; i++)
                {
                    var newPuesto = fichaPersonal.Puestos[i];
                    if (newPuesto.Puntos != null)
                    {
                        puestosB.Add(newPuesto);
                    }
                }
                fichaPersonal.Puestos = puestosB;
                fichaPersonal.Dni = fichaPersonal.Dni.ToUpper();
                // A null surname argument makes this throw, so the method returns null.
                fichaPersonal.Apellido = fichaPersonal.Apellido.ToUpper();
                return fichaPersonal;
            }
            catch(Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Parses an already-downloaded record page. The portlet id suffix comes from
        /// SettingsScraper.GetInstance, the surname is the first space-separated word of the name
        /// line, and category lines are read from paragraph j+6. Paragraphs containing neither
        /// "Categoría" nor "Turno" are skipped without touching contador. Otherwise it matches the
        /// other overload step for step, except that "Categoría" is removed as a literal word
        /// rather than as an HTML entity.
        /// </summary>
        public static async Task<FichaPersonal> GetFichaPersonal(string htmlContent)
        {
            try
            {
                FichaPersonal fichaPersonal = new FichaPersonal();
                var htmlDocument = new HtmlDocument();
                htmlDocument.Load(new StringReader(htmlContent));
                if (htmlDocument.DocumentNode.InnerText.Contains("NO SE ENCUENTRA LA INFORMACI"))
                {
                    return null;
                }
                var body = htmlDocument.DocumentNode.Descendants("body").FirstOrDefault();
                var postfix = await SettingsScraper.GetInstance();
                var t = body.SelectSingleNode("//*[@id=\"portlet_es_gva_san_BolsaPortlet_INSTANCE_" + postfix + "\"]/div/div[2]/div/p[2]").InnerText;
                fichaPersonal.NombreCompleto = t.Split(new[] { "DNI:" }, StringSplitOptions.RemoveEmptyEntries)[0];
                fichaPersonal.Dni = t.Split(new[] { "DNI:" }, StringSplitOptions.RemoveEmptyEntries)[1];
                fichaPersonal.Apellido = t.Split(' ')[0];
                int contador = -2;
                for (var j = 0; j <= body.Descendants("p").Count(); j++)
                {
                    Puesto puesto = new Puesto();
                    try
                    {
                        if (body.Descendants("p").ToList().Count - 1 <= j)
                        {
                            break;
                        }
                        var categoria = body.Descendants("p").ToList()[j + 6].InnerText;
                        if (categoria.ToLower().Contains("excluido"))
                        {
                            fichaPersonal.Puestos.RemoveAt(fichaPersonal.Puestos.Count() - 1);
                            contador = contador - 2;
                            continue;
                        }
                        if (!categoria.Contains("Categoría") && !categoria.Contains("Turno"))
                        {
                            continue;
                        }
                        puesto.Categoria = categoria.Split(new[] { "Turno:" }, StringSplitOptions.RemoveEmptyEntries)[0].Replace("Categoría", "").Trim();
                        if (categoria.ToLower().Contains("turno"))
                        {
                            puesto.Turno = categoria.Split(new[] { "Turno:" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                        }
                        else
                        {
                            puesto.Turno = "Promoción interna temporal";
                        }
                        fichaPersonal.Puestos.Add(puesto);
                        contador = contador + 3;
                        var primeraTabla = body.Descendants("table").ToList()[contador];
                        var segundaTabla = body.Descendants("table").ToList()[contador + 1];
                        foreach (var tr in primeraTabla.Descendants("tr"))
                        {
                            try
                            {
                                Baremacion baremacion = new Baremacion();
                                if (tr.Descendants("td").ToList()[0].InnerText.Contains("Baremaci"))
                                {
                                    continue;
                                }
                                var texto = tr.Descendants("td").ToList()[0].InnerText;
                                texto = texto.Replace("\t", "");
                                texto = texto.Replace("\n", "");
                                texto = texto.Trim();
                                var valor = tr.Descendants("td").ToList()[1].InnerText;
                                valor = valor.Replace("\t", "");
                                valor = valor.Replace("\n", "");
                                valor = valor.Trim();
                                baremacion.Texto = texto;
                                baremacion.Valor = valor;
                                baremacion.Categoria = puesto.Categoria;
                                puesto.Baremaciones.Add(baremacion);
                            }
                            catch
                            {
                                break;
                            }
                        }

                        foreach (var tr in segundaTabla.Descendants("tr"))
                        {
                            try
                            {
                                Departamento departamento = new Departamento();
                                if (tr.Descendants("td").ToList()[0].InnerText.Contains("Departamento"))
                                {
                                    continue;
                                }
                                var texto = tr.Descendants("td").ToList()[0].InnerText;
                                texto = texto.Replace("\t", "");
                                texto = texto.Replace("\n", "");
                                texto = texto.Trim();
                                var valor = tr.Descendants("td").ToList()[1].InnerText;
                                valor = valor.Replace("\t", "");
                                valor = valor.Replace("\n", "");
                                valor = valor.Replace("\r", "");
                                valor = valor.Replace(" ", "");
                                valor = valor.Trim();
                                departamento.Total = valor;
                                departamento.Puesto = texto;
                                departamento.Categoria = puesto.Categoria;
                                puesto.Departamentos.Add(departamento);
                            }
                            catch
                            {
                                break;
                            }
                        }
                        continue;
                    }
                    catch
                    {
                        puesto = new Puesto();
                        continue;
                    }
                }
                var puestosB = new System.Collections.Generic.List<Puesto>();
                for (var i = 0; i <= fichaPersonal.Puestos.Count() - 1; i++)
                {
                    var newPuesto = fichaPersonal.Puestos[i];
                    if (newPuesto.Puntos != null)
                    {
                        puestosB.Add(newPuesto);
                    }
                }
                fichaPersonal.Puestos = puestosB;
                fichaPersonal.Dni = fichaPersonal.Dni.ToUpper();
                fichaPersonal.Apellido = fichaPersonal.Apellido.ToUpper();
                return fichaPersonal;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
