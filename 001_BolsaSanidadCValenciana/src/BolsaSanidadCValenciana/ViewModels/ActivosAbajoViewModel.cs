using BolsaSanidadCV;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;
using BolsaSanidadCVXamarin.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using Constantes = BolsaSanidadCValenciana.Constantes;
using DependencyService = Xamarin.Forms.DependencyService;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class ActivosAbajoViewModel : ViewModelBase
    {
        #region Properties
        private ObservableCollection<SituacionLaboral> _activos;
        private ObservableCollection<Grouping<string, SituacionLaboral>> _activosGrouped { get; set; }

        private ObservableCollection<string> _categorias { get; set; }
        private ObservableCollection<string> _departamentos { get; set; }

        /// <summary>
        /// Plain auto-properties that raise no change notification. Departamentos is rebuilt from
        /// CategoriaSelected only when CargarDepartamentos runs.
        /// </summary>
        public string CategoriaSelected { get; set; }
        public string DepartamentoSelected { get; set; }

        public ObservableCollection<Grouping<string, SituacionLaboral>> ActivosGrouped
        {
            get
            {
                return _activosGrouped;
            }
            set
            {
                if (_activosGrouped != value)
                {
                    _activosGrouped = value;
                    OnPropertyChanged("ActivosGrouped");
                }
            }
        }

        public ObservableCollection<SituacionLaboral> Activos
        {
            get
            {
                return _activos;
            }
            set
            {
                if (_activos != value)
                {
                    _activos = value;
                    OnPropertyChanged("Activos");
                }
            }
        }

        public ObservableCollection<string> Categorias
        {
            get
            {
                return _categorias;
            }
            set
            {
                if (_categorias != value)
                {
                    _categorias = value;
                    OnPropertyChanged("Categorias");
                }
            }
        }

        public ObservableCollection<string> Departamentos
        {
            get
            {
                return _departamentos;
            }
            set
            {
                if (_departamentos != value)
                {
                    _departamentos = value;
                    OnPropertyChanged("Departamentos");
                }
            }
        }
        #endregion

        public ActivosAbajoViewModel()
        {
            CargarCategorias();
            CargarDepartamentos();
        }

        #region Metodos
        public void CargarCategorias()
        {
            FichaPersonal fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonal"].ToString());
            // Categories keep the order of Puestos, so a position in Categorias matches the same
            // position in Puestos, which CargarDatos relies on. Repeated categories are kept.
            Categorias = new ObservableCollection<string>(fichaPersonal.Puestos.Select(x => x.Categoria));
            CategoriaSelected = Categorias.FirstOrDefault();
        }

        public void CargarDepartamentos()
        {
            // Takes the department list of the first Puesto whose category matches. With no match,
            // FirstOrDefault yields null and building the collection throws ArgumentNullException.
            IEnumerable<string> departamentos = (JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonal"].ToString()).Puestos.Where(x => x.Categoria.Equals(CategoriaSelected))
                .Select(x => x.Departamentos.Select(y => y.PuestoCompleto))).FirstOrDefault();
            Departamentos = new ObservableCollection<string>(departamentos);
            Departamentos.Add("TODOS");
        }

        public async Task CargarDatos()
        {
            // Cargar datos
            FichaPersonal fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonal"].ToString());
            Activos = new ObservableCollection<SituacionLaboral>();
            List<SituacionLaboral> activosAux = new List<SituacionLaboral>();

            // Coger la posición en la lista de la categoria seleccionada
            int posicionLista = Categorias.IndexOf(Categorias.FirstOrDefault(x => x == CategoriaSelected));
            var puestosByCategoria = fichaPersonal.Puestos[posicionLista];
            foreach (var departamento in puestosByCategoria.Departamentos)
            {
                // DepartamentoSelected must be set before this runs, or calling Equals on null
                // throws.
                if (DepartamentoSelected.Equals(departamento.PuestoCompleto) || DepartamentoSelected.Equals("TODOS"))
                {
                    string msgCarga = "Cargando datos: \n" + puestosByCategoria.Categoria + "\n" + departamento.PuestoCompleto;
                    DependencyService.Get<Modals.IModalPopup>().Show(msgCarga);
                    // The lookup tables map codes to display names, so each code is found by
                    // matching the value. With no match, the default pair gives a null code.
                    string codTurno = Constantes.TurnosConstantes.Get().FirstOrDefault(x => x.Value.Equals(puestosByCategoria.Turno)).Key;
                    string codCategoria = Constantes.CategoriasConstantes.Get().FirstOrDefault(x => x.Value.Equals(puestosByCategoria.Categoria)).Key;
                    // Departments are fetched one after another, each call awaited, so results
                    // accumulate in department order and the modal text names the department
                    // currently loading.
                    activosAux.AddRange(await NumActivos(departamento, codTurno, puestosByCategoria.Turno, codCategoria, puestosByCategoria.Categoria));
                }
            }

            Activos = new ObservableCollection<SituacionLaboral>(activosAux);

            // Every result passed the category filter in NumActivos with the same category, so
            // this yields one group, or none when nothing was found.
            var grouped = from activo in Activos
                          group activo by activo.Categoria into grupo
                          select new Grouping<string, SituacionLaboral>(grupo.Key, grupo);

            ActivosGrouped = new ObservableCollection<Grouping<string, SituacionLaboral>>(grouped);
        }

        public async Task<IList<SituacionLaboral>> NumActivos(Departamento departamento, string codTurno, string turno, string codCategoria, string categoria)
        {
            FichaPersonal fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonal"].ToString());
            // Maps the department code to the name used to filter rows. If the code is unknown the
            // name is null, and no row passes the department check.
            string nombreDepartamento = Constantes.DepartamentosConstantes.Get().FirstOrDefault(x => x.Key.Equals(departamento.Puesto)).Value;

            // The part of Total before the slash is read as the position: for "120/3500" it is
            // 120. A value without a leading integer makes int.Parse throw.
            int posicion = int.Parse(departamento.Total.Split('/')[0]);
            string codEdicion = await HttpClientHelper.GetCodEdicion();
            var resultadosAux = await SituacionLaboralScraper.GetSituacionLaboral(codTurno, codCategoria, departamento.Puesto, turno, categoria, nombreDepartamento, posicion.ToString(), "10000", codEdicion);
            // A null result shows the outage message and waits five seconds before returning an
            // empty list, so CargarDatos moves on to the next department.
            if (resultadosAux == null)
            {
                DependencyService.Get<Modals.IModalPopup>().Show("No se puede acceder porque la web de la GVA está caída, intente más tarde");
                await Task.Delay(5000);
                return new List<SituacionLaboral>();
            }

            var resultados = new List<SituacionLaboral>();
            int numResultados = 0;
            for (int j = 0; j <= resultadosAux.Count() - 1; j++)
            {
                var resultado = resultadosAux[j];
                // Keeps only rows that are not the user, whose situation starts with "ACTIVO", and
                // that match both the category and the department name.
                if (resultado.Nombre != fichaPersonal.NombreCompleto && resultado.Situacion.StartsWith("ACTIVO") && resultado.Categoria.Equals(categoria) && resultado.Departamento.Equals(nombreDepartamento))
                {
                    resultados.Add(resultado);
                    numResultados++;
                    // Stops after five matches, so each department adds at most five people, in
                    // the order the scraper returned them.
                    if (numResultados >= 5) break;
                }
            }

            return resultados;
        }
        #endregion
    }
}
