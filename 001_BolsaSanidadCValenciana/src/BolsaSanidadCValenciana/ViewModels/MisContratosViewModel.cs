/*
 * Loads the signed-in user's own contracts for one category across a range of months, and exposes
 * them both as a flat list and grouped by category for binding. Month labels come from
 * ContratacionScraper.GetCodEdicion as "Mes - Anyo" and fill both range pickers. Categories come
 * from the personal record stored as JSON under "fichaPersonal" in the application properties.
 * CargarDatos must run after CategoriaSelected, FechaDesde and FechaHasta are set; it maps the
 * chosen labels back to entries of a fresh GetCodEdicion call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Scraper;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class MisContratosViewModel : ViewModelBase
    {
        private ObservableCollection<String> _categorias { get; set; }
        private ObservableCollection<Contratacion> _contratos;

        public string CategoriaSelected { get; set; }
        public string FechaDesde { get; set; }
        public string FechaHasta { get; set; }

        public ObservableCollection<String> Categorias
        {
            get => _categorias;
            set
            {
                // ObservableCollection does not override Equals, so this check only skips
                // reassigning the same instance; any new collection raises the change.
                if (Equals(_categorias, value)) return;
                _categorias = value;
                OnPropertyChanged("Categorias");
            }
        }

        private ObservableCollection<String> _fechasIni { get; set; }

        public ObservableCollection<String> FechasIni
        {
            get => _fechasIni;
            set
            {
                if (Equals(_fechasIni, value)) return;
                _fechasIni = value;
                OnPropertyChanged("FechasIni");
            }
        }

        private ObservableCollection<String> _fechasFin { get; set; }

        public ObservableCollection<String> FechasFin
        {
            get => _fechasFin;
            set
            {
                if (Equals(_fechasFin, value)) return;
                _fechasFin = value;
                OnPropertyChanged("FechasFin");
            }
        }


        private ObservableCollection<Grouping<string, Contratacion>> _contratosGrouped { get; set; }

        public ObservableCollection<Grouping<string, Contratacion>> ContratosGrouped
        {
            get => _contratosGrouped;
            set
            {
                if (Equals(_contratosGrouped, value)) return;
                _contratosGrouped = value;
                OnPropertyChanged("ContratosGrouped");
            }
        }

        public ObservableCollection<Contratacion> Contratos
        {
            get => _contratos;
            set
            {
                if (Equals(_contratos, value)) return;
                _contratos = value;
                OnPropertyChanged("Contratos");
            }
        }

        public MisContratosViewModel()
        {
            // Blocks until the month labels are loaded, so both pickers are filled by the time the
            // constructor returns.
            AsyncHelper.RunSync(() => CargarFechas());
            CargarCategorias();
        }

        public async Task CargarFechas()
        {
            FechasIni = new ObservableCollection<string>();
            FechasFin = new ObservableCollection<string>();

            foreach (var i in await ContratacionScraper.GetCodEdicion())
            { 
                FechasIni.Add(i.Mes + " - " + i.Anyo);
                FechasFin.Add(i.Mes + " - " + i.Anyo);
            }
        }

        public void CargarCategorias()
        {
            // Throws if the "fichaPersonal" key is absent. The categories offered are only those
            // of the user's own posts, in stored order.
            var fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(
                                    Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString());
            Categorias = new ObservableCollection<string>(fichaPersonal.Puestos.Select(x => x.Categoria));
        }

        public async Task CargarDatos()
        {
            var fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(
                Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString());

            var auxContratos = new List<Contratacion>();

            var codCategoria = CategoriasConstantes
                .Get()
                .FirstOrDefault(x => x.Value.Equals(CategoriaSelected)).Key;


            // The lookups below rebuild each label exactly as CargarFechas does, so both string
            // formats must stay identical or no month will match.
            var listCodEdicion = await ContratacionScraper.GetCodEdicion();

            // IndexOf on the matched entry turns each chosen label into a position in this list.
            var desdeIndex = listCodEdicion.IndexOf(listCodEdicion
                .FirstOrDefault(x => FechaDesde.Equals(x.Mes + " - " + x.Anyo)));
            var finIndex = listCodEdicion.IndexOf(listCodEdicion
                .FirstOrDefault(x => FechaHasta.Equals(x.Mes + " - " + x.Anyo)));

            // Walks positions downward and inclusively: desdeIndex 5 and finIndex 3 load positions
            // 5, 4 and 3. If the Desde position is lower than the Hasta one, the loop does not run
            // and Contratos ends empty.
            for (var i = desdeIndex; i >= finIndex; i--)
            {
                var codEdicion = listCodEdicion[i];

                var modal = "Cargando contratos: \n" + CategoriaSelected + "\n" + codEdicion.Mes + " - " +
                            codEdicion.Anyo;
                // Each month gets its own progress popup naming the category and month.
                DependencyService.Get<IModalPopup>().Show(modal);

                var listContratos = await ContratacionScraper.GetContrataciones(codCategoria, codEdicion.Valor,
                    codEdicion.Mes, codEdicion.Anyo);

                // A null result for any month abandons the whole load after showing the error for
                // five seconds. Contracts gathered for earlier months are discarded, and Contratos
                // and ContratosGrouped keep their previous values.
                if (listContratos == null)
                {
                    DependencyService.Get<IModalPopup>()
                        .Show("No se puede acceder porque la web de la GVA está caída, intente más tarde");
                    await Task.Delay(5000);
                    return;
                }

                // Keeps only rows whose name equals the stored full name exactly, including case
                // and spacing.
                listContratos = listContratos.Where(x => x.Nombre.Equals(fichaPersonal.NombreCompleto)).ToList();
                auxContratos.AddRange(listContratos);
            }

            Contratos = new ObservableCollection<Contratacion>(auxContratos);

            // Groups by each contract's own Categoria field; groups appear in order of first
            // occurrence, which follows the month order of the loop.
            var groupedContratos = Contratos.GroupBy(x => x.Categoria).Select(x => new Grouping<string, Contratacion>(x.Key, x));
            ContratosGrouped = new ObservableCollection<Grouping<string, Contratacion>>(groupedContratos);
        }
    }
}
