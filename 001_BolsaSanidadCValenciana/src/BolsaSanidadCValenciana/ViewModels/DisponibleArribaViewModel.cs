/*
 * Counts, for each of the user's departments in the chosen category, how many people above the
 * user's position in the list are in the given state ("DISPONIBLE" here; the special page asks for
 * "DISPONIBLE ESPECIAL"). Categories and departments come from the stored personal file, as in
 * ActivosAbajoViewModel, and the counts from SituacionLaboralScraper.
 */
using BolsaSanidadCV;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;
using Newtonsoft.Json;
using Constantes = BolsaSanidadCValenciana.Constantes;
using DependencyService = Xamarin.Forms.DependencyService;

namespace BolsaSanidadCValenciana.ViewModels
{
    /// <summary>
    /// Builds, for the page, per-department counts of the people ahead of the user who are in the
    /// state given to the constructor, grouped by category. The constructor fills Categorias,
    /// selects the first one and fills Departamentos for it. The page then sets
    /// DepartamentoSelected and awaits CargarDatos. CargarDatos rereads the stored personal file,
    /// makes one scraper call per matching department, and replaces DisponiblesGrouped only after
    /// every call has answered.
    /// </summary>
    public class DisponibleArribaViewModel : ViewModelBase
    {
        private readonly string _estado;
        private ObservableCollection<Grouping<string, DisponibleArriba>> _disponiblesGrouped;
        private ObservableCollection<string> _categorias;
        private ObservableCollection<string> _departamentos;

        /// <summary>
        /// Neither selection raises PropertyChanged. CargarDatos needs both to be set, because it
        /// indexes Categorias by CategoriaSelected and calls Equals on DepartamentoSelected.
        /// </summary>
        public string CategoriaSelected { get; set; }
        public string DepartamentoSelected { get; set; }

        public ObservableCollection<Grouping<string, DisponibleArriba>> DisponiblesGrouped
        {
            get { return _disponiblesGrouped; }
            set { _disponiblesGrouped = value; OnPropertyChanged(); }
        }

        public ObservableCollection<string> Categorias
        {
            get { return _categorias; }
            set { _categorias = value; OnPropertyChanged(); }
        }

        public ObservableCollection<string> Departamentos
        {
            get { return _departamentos; }
            set { _departamentos = value; OnPropertyChanged(); }
        }

        public DisponibleArribaViewModel() : this("DISPONIBLE")
        {
        }

        protected DisponibleArribaViewModel(string estado)
        {
            _estado = estado;
            CargarCategorias();
            CargarDepartamentos();
        }

        /// <summary>
        /// Parses the JSON kept under the fichaPersonal key of the app's properties on every call,
        /// so each loader sees what is stored at that moment. The key must exist.
        /// </summary>
        private static FichaPersonal Ficha()
        {
            return JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonal"].ToString());
        }

        public void CargarCategorias()
        {
            Categorias = new ObservableCollection<string>(Ficha().Puestos.Select(x => x.Categoria));
            CategoriaSelected = Categorias.FirstOrDefault();
        }

        public void CargarDepartamentos()
        {
            // Takes the first position with the selected category, as CargarDatos does through
            // IndexOf, so both use the same position when categories repeat.
            var puesto = Ficha().Puestos.FirstOrDefault(x => x.Categoria == CategoriaSelected);
            Departamentos = new ObservableCollection<string>(puesto?.Departamentos.Select(x => x.PuestoCompleto) ?? Enumerable.Empty<string>());
            // Always the last entry; choosing it makes CargarDatos count every department of the
            // category.
            Departamentos.Add("TODOS");
        }

        public async Task CargarDatos()
        {
            var puesto = Ficha().Puestos[Categorias.IndexOf(CategoriaSelected)];
            // The site's codes are the keys whose values equal the position's turno and category.
            // With no match, the default pair gives a null code.
            string codTurno = Constantes.TurnosConstantes.Get().FirstOrDefault(x => x.Value.Equals(puesto.Turno)).Key;
            string codCategoria = Constantes.CategoriasConstantes.Get().FirstOrDefault(x => x.Value.Equals(puesto.Categoria)).Key;
            var disponibles = new List<DisponibleArriba>();
            foreach (var departamento in puesto.Departamentos)
            {
                if (DepartamentoSelected.Equals(departamento.PuestoCompleto) || DepartamentoSelected.Equals("TODOS"))
                {
                    DependencyService.Get<Modals.IModalPopup>().Show("Cargando datos: \n" + puesto.Categoria + "\n" + departamento.PuestoCompleto);
                    // The user's position is the part of Total before the slash; everyone from
                    // position 1 up to it is above the user.
                    string posicion = departamento.Total.Split('/')[0].Trim();
                    // For a Total such as "12 / 340", this asks for positions "1" to "12" in the
                    // state _estado.
                    string num = await SituacionLaboralScraper.GetSituacionLaboralDisponiblesArriba(codTurno, codCategoria, departamento.Puesto, puesto.Turno, puesto.Categoria, departamento.PuestoCompleto, "1", posicion, _estado);
                    if (num == null)
                    {
                        // This is thrown before DisponiblesGrouped is assigned, so counts already
                        // fetched are dropped and the page keeps its previous groups.
                        throw new System.InvalidOperationException("No se puede acceder a la web de la GVA");
                    }
                    disponibles.Add(new DisponibleArriba { NumDisponibles = num, Categoria = puesto.Categoria, Departamento = departamento.PuestoCompleto });
                }
            }

            // Every entry carries puesto.Categoria, so this yields one group, or none when no
            // department matched.
            DisponiblesGrouped = new ObservableCollection<Grouping<string, DisponibleArriba>>(
                disponibles.GroupBy(x => x.Categoria).Select(x => new Grouping<string, DisponibleArriba>(x.Key, x)));
        }
    }
}
