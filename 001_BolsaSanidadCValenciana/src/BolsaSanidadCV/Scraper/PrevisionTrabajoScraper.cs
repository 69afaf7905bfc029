using BolsaSanidadCV.Entity;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Scraper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BolsaSanidadCV.Scraper
{
    /// <summary>
    /// Holds no state, so every estimator reloads the editions and the hiring records on each call.
    /// </summary>
    public static class PrevisionTrabajoScraper
    {
        /// <summary>
        /// Awaits the editions one after another, so records stay in the order of the list passed
        /// in. Later GroupBy calls rely on that order to number months. An empty list returns an
        /// empty result and leaves the popup at 0%.
        /// </summary>
        public static async Task<List<ContratacionEdicion>> GetContratos(List<CodEdicion> ediciones, string codCategoria)
        {
            DependencyService.Get<IModalPopup>().Show("0% completado\nCargando los datos necesarios..");
            var contratos = new List<ContratacionEdicion>();
            var cont = 0;
            foreach (var codEdicion in ediciones)
            {
                var contrataciones = await ContratacionScraper.GetContrataciones(codCategoria, codEdicion.Valor, codEdicion.Mes, codEdicion.Anyo);
                contratos.AddRange(contrataciones.Select(x => new ContratacionEdicion() { CodEdicion = codEdicion, Contratacion = x }));
                // Integer division keeps the percentage whole. With 6 editions, the steps are 16,
                // 33, 50, 66, 83 and 100.
                DependencyService.Get<IModalPopup>().Show((++cont * 100 / ediciones.Count()) + "% completado\nCargando los datos necesarios..");
            }
            return contratos;
        }

        /// <summary>
        /// Returns `meses` editions taken from just before the current month of last year, nearest
        /// first.
        /// </summary>
        public static async Task<List<CodEdicion>> GetEdiciones(int meses)
        {
            var provider = new System.Globalization.CultureInfo("es-ES");
            var month = DateTime.Now.ToString("MMMM", provider).ToUpper();  //This provides you the Month Value i.e. "AGOSTO"
            var anyoAnterior = DateTime.Now.Year - 1;
            var ediciones = await ContratacionScraper.GetCodEdicion();
            // If no edition matches, edicion is null and IndexOf gives -1, so GetRange below
            // throws ArgumentOutOfRangeException to the caller.
            var edicion = ediciones.FirstOrDefault(x => x.Mes == month && x.Anyo == anyoAnterior.ToString());
            var indexEdicion = ediciones.ToList().IndexOf(edicion);
            // The range ends just before the match. With the match at index 20 and meses 6, this
            // takes indices 14 to 19. A start below zero throws.
            var edicionesActuales = ediciones.ToList().GetRange(indexEdicion - meses, meses);
            // After the reverse, index 19 comes first. The month counters in PrevisionTrabajo
            // methods follow this order.
            edicionesActuales.Reverse();
            return edicionesActuales;
        }

        /// <summary>
        /// For each department on the worker's post that has hires in the window, finds the cutoff
        /// score at the worst position hired there. The results are sorted by that score.
        /// </summary>
        public static async Task<List<PrevisionTrabajoPuntos>> PrevisionTrabajoPuntos(int meses, FichaPersonal fichaPersonal, string categoriaSelected, string departamentoSelected)
        {
            var result = new List<PrevisionTrabajoPuntos>();
            var edicionesActuales = await GetEdiciones(meses);
            // If no post has this category, puesto is null and the next line throws outside any
            // try, so the call fails.
            var puesto = fichaPersonal.Puestos.FirstOrDefault(x => x.Categoria == categoriaSelected);
            // Reverse lookup from display name to code. If nothing matches, the default pair gives
            // a null Key.
            var codCategoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value == puesto.Categoria).Key;
            var contratos = await GetContratos(edicionesActuales, codCategoria);
            var contratosAgrupado = contratos.GroupBy(x => x.Contratacion.Departamento);
            foreach (var departamento in puesto.Departamentos)
            {
                // Any exception here skips just this department and adds nothing to the result.
                try
                {
                    if (departamentoSelected != "TODOS" && departamento.PuestoCompleto != departamentoSelected)
                        continue;
                    foreach (var item in contratosAgrupado)
                    {
                        // Group keys are uppercased before comparing, while PuestoCompleto is
                        // compared as stored.
                        if (item.Key.ToUpper() == departamento.PuestoCompleto)
                        {
                            DependencyService.Get<IModalPopup>().Show("Cargando " + departamento.Categoria + " en " + departamento.PuestoCompleto);
                            // The highest position hired in this department across all months of
                            // the window. A position that is not an integer throws and drops the
                            // department.
                            var posicionMax = item.Max(x => int.Parse(x.Contratacion.Posicion));
                            var codDepartamento = DepartamentosConstantes.Get().FirstOrDefault(x => x.Value == item.Key).Key;
                            var categoria = departamento.Categoria;
                            var puntos = departamento.Total.Split('/')[0];
                            var turno = puesto.Turno;
                            var codTurno = TurnosConstantes.Get().FirstOrDefault(x => x.Value == puesto.Turno).Key;
                            // Asks for the cutoff rows between posicionMax and posicionMax + 1,
                            // and keeps the last row returned. RunSync blocks this thread until
                            // the query ends.
                            var puestoPuntuacion = AsyncHelper.RunSync(async () => await PuntosCorteScraper.GetPuntosCorte(codTurno, codCategoria, codDepartamento, turno, categoria, departamento.PuestoCompleto, posicionMax.ToString(), (posicionMax + 1).ToString())).LastOrDefault();
                            if (puestoPuntuacion != null)
                            {
                                var prevision = new PrevisionTrabajoPuntos()
                                {
                                    Categoria = departamento.Categoria,
                                    Departamento = departamento.PuestoCompleto,
                                    Puntos = puestoPuntuacion.Puntos
                                };
                                result.Add(prevision);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Swaps the dot for a comma before float.Parse with the Spanish culture, whose decimal
            // separator is the comma, so "45.5" is read as 45.5 on any device. A score that cannot
            // be parsed throws here, outside the try.
            result = result.OrderBy(x => float.Parse(x.Puntos.Replace('.', ','), System.Globalization.CultureInfo.GetCultureInfo("es-ES"))).ToList();
            return result;
        }

        /// <summary>
        /// Same estimate as PrevisionTrabajoPuntos, but it walks every department found in the
        /// hiring records instead of those on the worker's post. It uses the post's category for
        /// all of them.
        /// </summary>
        public static async Task<List<PrevisionTrabajoPuntos>> PrevisionTrabajoTodosDepartamentosPuntos(int meses, FichaPersonal fichaPersonal, string categoriaSelected, string departamentoSelected)
        {
            var result = new List<PrevisionTrabajoPuntos>();
            var edicionesActuales = await GetEdiciones(meses);
            var puesto = fichaPersonal.Puestos.FirstOrDefault(x => x.Categoria == categoriaSelected);
            var codCategoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value == puesto.Categoria).Key;
            var contratos = await GetContratos(edicionesActuales, codCategoria);
            var contratosAgrupado = contratos.GroupBy(x => x.Contratacion.Departamento);

            foreach (var item in contratosAgrupado)
            {
                try
                {
                    // Here the selected department is compared with the group key exactly as
                    // stored, not uppercased.
                    if (departamentoSelected != "TODOS" && item.Key != departamentoSelected)
                        continue;
                    // Keys with any lowercase letter are skipped, so only all-uppercase department
                    // names are processed.
                    if (item.Key.ToUpper() != item.Key)
                        continue;
                    DependencyService.Get<IModalPopup>().Show("Cargando " + puesto.Categoria + " en " + item.Key);

                    var posicionMax = item.Max(x => int.Parse(x.Contratacion.Posicion));
                    var codDepartamento = DepartamentosConstantes.Get().FirstOrDefault(x => x.Value == item.Key).Key;
                    var categoria = puesto.Categoria;
                    var turno = puesto.Turno;
                    var codTurno = TurnosConstantes.Get().FirstOrDefault(x => x.Value == puesto.Turno).Key;
                    var puestoPuntuacion = AsyncHelper.RunSync(async () => await PuntosCorteScraper.GetPuntosCorte(codTurno, codCategoria, codDepartamento, turno, categoria, item.Key, posicionMax.ToString(), (posicionMax + 1).ToString())).LastOrDefault();

                    if (puestoPuntuacion != null)
                    {
                        var prevision = new PrevisionTrabajoPuntos()
                        {
                            Categoria = puesto.Categoria,
                            Departamento = item.Key,
                            Puntos = puestoPuntuacion.Puntos
                        };
                        result.Add(prevision);
                    }
                }
                catch (Exception)
                {
                }
            }
            result = result.OrderBy(x => float.Parse(x.Puntos.Replace('.', ','), System.Globalization.CultureInfo.GetCultureInfo("es-ES"))).ToList();
            return result;
        }

        /// <summary>
        /// For each department on the post, counts how many monthly editions of recent hires it
        /// takes to use up the int returned for the worker's score. The result is Meses, or -1 if
        /// six editions are not enough.
        /// </summary>
        public static async Task<List<PrevisionTrabajo>> PrevisionTrabajo(FichaPersonal fichaPersonal, string categoriaSelected, string departamentoSelected)
        {
            var result = new List<PrevisionTrabajo>();
            var edicionesActuales = await GetEdiciones(6);
            var puesto = fichaPersonal.Puestos.FirstOrDefault(x => x.Categoria == categoriaSelected);
            var codCategoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value == puesto.Categoria).Key;
            var contratos = await GetContratos(edicionesActuales, codCategoria);
            foreach (var departamento in puesto.Departamentos)
            {
                try
                {
                    if (departamentoSelected != "TODOS" && departamento.PuestoCompleto != departamentoSelected)
                        continue;
                    // Rebuilt for every department. The grouping is the same each time, since
                    // contratos does not change.
                    var contratosAgrupado = contratos.GroupBy(x => x.Contratacion.Departamento);
                    foreach (var item in contratosAgrupado)
                    {
                        if (item.Key.ToUpper() == departamento.PuestoCompleto)
                        {
                            DependencyService.Get<IModalPopup>().Show("Cargando " + departamento.Categoria + " en " + departamento.PuestoCompleto);
                            var codDepartamento = DepartamentosConstantes.Get().FirstOrDefault(x => x.Value == item.Key).Key;
                            var categoria = departamento.Categoria;
                            // The text before the first '/' in Total. A Total with no '/' is
                            // passed whole.
                            var puntos = departamento.Total.Split('/')[0];
                            var turno = puesto.Turno;
                            // The int returned here is the starting count that each edition's
                            // hires are subtracted from below.
                            var puntosMios = await SituacionLaboralScraper.GetSituacionLaboralDisponiblesArribaSinContador(TurnosConstantes.Get().FirstOrDefault(x => x.Value == puesto.Turno).Key, codCategoria, codDepartamento, turno, categoria, departamento.PuestoCompleto, "1", puntos, "DISPONIBLE");
                            // One entry per edition of the window, nearest first, with its hires in
                            // this department; an edition with no hires still adds a month.
                            var edicionesGrouped = edicionesActuales.Select(edicion => item.Where(x => x.CodEdicion == edicion)).ToList();
                            int i = 1;
                            int tmpPuntos = puntosMios;
                            foreach (var edicionItem in edicionesGrouped)
                            {
                                // Example: starting at 10 with editions of 4, 3 and 5 hires gives
                                // 6, then 3, then -2, so Meses is 3. A starting value of 0 or less
                                // gives Meses 1.
                                tmpPuntos -= edicionItem.Count();
                                if (tmpPuntos <= 0)
                                {
                                    var prevision = new PrevisionTrabajo()
                                    {
                                        Categoria = departamento.Categoria,
                                        Departamento = item.Key,
                                        Meses = i
                                    };
                                    result.Add(prevision);
                                    break;
                                }
                                i++;
                            }
                            // Still above zero after every edition in the window, so -1 marks a
                            // wait longer than the data covers.
                            if (tmpPuntos > 0)
                            {
                                var prevision = new PrevisionTrabajo()
                                {
                                    Categoria = departamento.Categoria,
                                    Departamento = item.Key,
                                    Meses = -1
                                };
                                result.Add(prevision);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Ascending by months, with the -1 entries (longer than the window) last.
            result = result.OrderBy(x => x.Meses == -1).ThenBy(x => x.Meses).ToList();
            return result;
        }

        /// <summary>
        /// Month estimate for every department in the hiring records. It starts from the cutoff
        /// position that matches the post's score instead of from the score itself.
        /// </summary>
        public static async Task<List<PrevisionTrabajo>> PrevisionTrabajoTodosDepartamentos(FichaPersonal fichaPersonal, string categoriaSelected, string departamentoSelected)
        {
            var result = new List<PrevisionTrabajo>();
            var edicionesActuales = await GetEdiciones(6);
            var puesto = fichaPersonal.Puestos.FirstOrDefault(x => x.Categoria == categoriaSelected);
            var codCategoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value == puesto.Categoria).Key;
            var contratos = await GetContratos(edicionesActuales, codCategoria);
            var contratosAgrupado = contratos.GroupBy(x => x.Contratacion.Departamento);
            foreach (var item in contratosAgrupado)
            {
                try
                {
                    if (departamentoSelected != "TODOS" && item.Key != departamentoSelected)
                        continue;
                    DependencyService.Get<IModalPopup>().Show("Cargando " + puesto.Categoria + " en " + item.Key);

                    var codDepartamento = DepartamentosConstantes.Get().FirstOrDefault(x => x.Value == item.Key).Key;
                    var categoria = puesto.Categoria;
                    // Uses the post's overall score, not a per-department Total.
                    var puntos = puesto.Puntos;
                    var turno = puesto.Turno;
                    var codTurno = TurnosConstantes.Get().FirstOrDefault(x => x.Value == puesto.Turno).Key;
                    // Fetches positions 1 to 100000. The two comparisons together keep only rows
                    // whose score equals the worker's score exactly. After the descending sort,
                    // the last of those is chosen. If none match, the department is skipped.
                    var puestoPuntuacion = AsyncHelper.RunSync(async () => await PuntosCorteScraper.GetPuntosCorte(codTurno, codCategoria, codDepartamento, turno, categoria, item.Key, "1", "100000")).OrderByDescending(x => x.PuntosFormateado).ToList().Where(x => float.Parse(puntos.Replace('.', ','), System.Globalization.CultureInfo.GetCultureInfo("es-ES")) >= x.PuntosFormateado && float.Parse(puntos.Replace('.', ','), System.Globalization.CultureInfo.GetCultureInfo("es-ES")) <= x.PuntosFormateado).LastOrDefault();
                    if (puestoPuntuacion == null)
                        continue;
                    var posicion = puestoPuntuacion.Posicion;
                    // The matched position is passed where PrevisionTrabajo passes the score. The
                    // returned int is then used up edition by edition in the same way.
                    var puntosMios = await SituacionLaboralScraper.GetSituacionLaboralDisponiblesArribaSinContador(codTurno, codCategoria, codDepartamento, turno, categoria, item.Key, "1", posicion, "DISPONIBLE");
                    var edicionesGrouped = edicionesActuales.Select(edicion => item.Where(x => x.CodEdicion == edicion)).ToList();
                    int i = 1;
                    int tmpPuntos = puntosMios;
                    foreach (var edicionItem in edicionesGrouped)
                    {
                        tmpPuntos -= edicionItem.Count();
                        if (tmpPuntos <= 0)
                        {
                            var prevision = new PrevisionTrabajo()
                            {
                                Categoria = categoria,
                                Departamento = item.Key,
                                Meses = i
                            };
                            result.Add(prevision);
                            break;
                        }
                        i++;
                    }
                    if (tmpPuntos > 0)
                    {
                        var prevision = new PrevisionTrabajo()
                        {
                            Categoria = categoria,
                            Departamento = item.Key,
                            Meses = -1
                        };
                        result.Add(prevision);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Sorted by Meses, with the departments marked -1 last.
            result = result.OrderBy(x => x.Meses == -1).ThenBy(x => x.Meses).ToList();
            return result;
        }
    }
}
