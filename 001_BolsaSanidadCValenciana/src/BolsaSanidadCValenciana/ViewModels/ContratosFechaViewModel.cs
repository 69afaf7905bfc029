/*
 * Drives the monthly hiring screen: the user picks a month, a category and a department, and the
 * view model loads the matching contracts and, on request, the points of one contract. The
 * constructor fills the three pick lists, fetching the months through ContratacionScraper and
 * reading categories and departments from constant tables. CargarDatos maps the chosen labels back
 * to codes, fetches the hiring for that month and category, and keeps only the chosen department.
 * CargarPuntosContratoSelected then looks up one contract's points through PuntosCorteScraper.
 */
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Scraper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class ContratosFechaViewModel : ViewModelBase
    {

        #region Private Variables
        private ObservableCollection<string> _fechas { get; set; }
        private ObservableCollection<string> _categorias { get; set; }
        private ObservableCollection<string> _departamentos { get; set; }
        private ObservableCollection<Contratacion> _contratos;
        private Contratacion _contratoSelected;
        /// <summary>
        /// The three selections hold display text, not codes. CargarDatos translates them back, so
        /// each one must match an entry of its pick list exactly.
        /// </summary>
        public string DepartamentoSelected { get; set; }
        public string CategoriaSelected { get; set; }
        public string FechaSelected { get; set; }
        #endregion

        #region Get/Set
        /// <summary>
        /// Unlike the other properties, this setter raises a change on every assignment, even when
        /// the same contract is set again.
        /// </summary>
        public Contratacion ContratoSelected
        {
            get
            {
                return _contratoSelected;
            }
            set
            {
                _contratoSelected = value;
                OnPropertyChanged(nameof(ContratoSelected));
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
                    OnPropertyChanged(nameof(Categorias));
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
                    OnPropertyChanged(nameof(Departamentos));
                }
            }
        }
        public ObservableCollection<string> Fechas
        {
            get
            {
                return _fechas;
            }
            set
            {
                if (_fechas != value)
                {
                    _fechas = value;
                    OnPropertyChanged(nameof(Fechas));
                }
            }
        }
        public ObservableCollection<Contratacion> Contratos
        {
            get
            {
                return _contratos;
            }
            set
            {
                if (_contratos != value)
                {
                    _contratos = value;
                    OnPropertyChanged(nameof(Contratos));
                }
            }
        }
        #endregion

        public ContratosFechaViewModel()
        {
            AsyncHelper.RunSync(() => this.CargarFechas());
            CargarCategorias();
            CargarDepartamentos();
        }

        public async Task CargarFechas()
        {
            Fechas = new ObservableCollection<string>();
            CodEdicion[] cods = await ContratacionScraper.GetCodEdicion();
            foreach (CodEdicion ce in cods)
            {
                // Labels take the form Mes + " - " + Anyo. CargarDatos rebuilds the same form to
                // find the chosen edition, so both places must change together.
                Fechas.Add(ce.Mes + " - " + ce.Anyo);
            }
        }

        public void CargarCategorias()
        {
            Categorias = new ObservableCollection<string>(CategoriasConstantes.Get().Select(x => x.Value));
        }

        public void CargarDepartamentos()
        {
            Departamentos = new ObservableCollection<string>(DepartamentosConstantes.Get().Select(x => x.Value));
        }

        public async Task CargarDatos()
        {
            // The editions are fetched again below because Fechas holds only labels, and the
            // request needs the edition's Valor. FechaSelected must match one of those labels, or
            // no edition is found.
            List<Contratacion> auxContratos = new List<Entity.Contratacion>();
            //Cojo codCategoria seleccionada
            string codCategoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value.Equals(CategoriaSelected)).Key;
            //Cojo codEdicion seleccionada
            CodEdicion codEdicionSelected = (await ContratacionScraper.GetCodEdicion()).FirstOrDefault(x => FechaSelected.Equals(x.Mes + " - " + x.Anyo));


            string message = "Cargando contratos: \n" + CategoriaSelected + "\n" + codEdicionSelected.Mes + " - " + codEdicionSelected.Anyo;
            DependencyService.Get<IModalPopup>().Show(message);
            var contrataciones = await ContratacionScraper.GetContrataciones(codCategoria, codEdicionSelected.Valor, codEdicionSelected.Mes, codEdicionSelected.Anyo);
            if (contrataciones == null)
            {
                DependencyService.Get<IModalPopup>().Show("No se puede acceder porque la web de la GVA está caída, intente más tarde");
                // Keeps the message on screen for five seconds before returning; Contratos keeps
                // its previous contents.
                await Task.Delay(5000);
                return;
            }
            // The department filter is an exact, case-sensitive text match; a department absent
            // from the month's results leaves an empty list.
            contrataciones = contrataciones.Where(x => x.Departamento.Equals(DepartamentoSelected)).ToList();
            auxContratos.AddRange(contrataciones);

            Contratos = new ObservableCollection<Contratacion>(auxContratos);
        }

        /// <summary>
        /// Looks up the cut-off points of one contract, writes them into item.Puntos and returns
        /// the same object. Any exception, including a Posicion that is not a number, is caught. In
        /// that case the popup is hidden and the item is returned without Puntos being changed.
        /// </summary>
        public async Task<Contratacion> CargarPuntosContratoSelected(Entity.Contratacion item)
        {
            try
            {
                //Cargo modal
                DependencyService.Get<IModalPopup>().Show("Cargando datos..");
                string codCategoria = CategoriasConstantes.GetCodByDesc(item.Categoria);
                string codDepartamento = DepartamentosConstantes.GetCodDepartamentoByDesc(item.Departamento);
                // The search window spans 10000 positions on either side of the contract, so
                // Posicion "25000" asks for "15000" to "35000". The result is then matched to the
                // contract by Nombre.
                var puntosCorte = AsyncHelper.RunSync(() => PuntosCorteScraper.GetPuntosCorte(item.Turno, codCategoria, codDepartamento,
                                                                                 item.TurnoCompleto, item.Categoria, item.Departamento,
                                                                                 (Int32.Parse(item.Posicion)-10000).ToString(), 
                                                                                 (Int32.Parse(item.Posicion) + 10000).ToString())).
                          FirstOrDefault(x => x.Nombre == item.Nombre);

                // When no row in the window has the contract's Nombre, Puntos gets a text message
                // instead of a score.
                item.Puntos = puntosCorte != null && item.Nombre == puntosCorte.Nombre
                    ? puntosCorte.Puntos
                    : "No se ha podido recuperar";
                DependencyService.Get<IModalPopup>().Hidden();
            }
            catch (Exception)
            {
                DependencyService.Get<IModalPopup>().Hidden();
            }
            return item;
        }

    }
}
