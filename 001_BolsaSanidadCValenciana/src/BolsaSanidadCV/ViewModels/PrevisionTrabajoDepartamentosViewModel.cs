/*
 * Fetches job forecasts for one of the user's own categories. Categories come from the Puestos in
 * the stored personal record. Departments come from the constant list, with a MIS DEPARTAMENTOS
 * entry placed first. CargarPrevision reads the record again and calls one of two scraper methods,
 * depending on whether that entry is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCV.Scraper;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCV.ViewModels
{
    public class PrevisionTrabajoDepartamentosViewModel : ViewModelBase
    {

        private ObservableCollection<PrevisionTrabajo> _previsionTrabajo { get; set; }

        public ObservableCollection<PrevisionTrabajo> PrevisionTrabajo
        {
            get => _previsionTrabajo;
            set
            {
                if (_previsionTrabajo != value)
                {
                    _previsionTrabajo = value;
                    OnPropertyChanged("PrevisionTrabajo");
                }
            }
        }

        private ObservableCollection<string> _categorias { get; set; }
        private ObservableCollection<string> _departamentos { get; set; }

        /// <summary>
        /// Plain auto-properties with no notification. DepartamentoSelected starts as null, so
        /// CargarPrevision takes the per-department branch until the view sets it.
        /// </summary>
        public string DepartamentoSelected { get; set; }

        public string CategoriaSelected { get; set; }

        public ObservableCollection<string> Categorias
        {
            get => _categorias;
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
            get => _departamentos;
            set
            {
                if (_departamentos != value)
                {
                    _departamentos = value;
                    OnPropertyChanged("Departamentos");
                }
            }
        }

        public PrevisionTrabajoDepartamentosViewModel()
        {
            CargarCategorias();
            CargarDepartamentos();
        }

        public void CargarCategorias()
        {
            // Requires fichaPersonal to be stored: indexing a missing key throws instead of
            // returning null.
            var fichaPersonal = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString());
            var categorias = fichaPersonal.Puestos.Select(x => x.Categoria);
            this.Categorias = new ObservableCollection<string>(categorias);

            // Preselects the first category, or null when the record lists no Puestos.
            this.CategoriaSelected = this.Categorias.FirstOrDefault();
        }

        public void CargarDepartamentos()
        {
            var departamentos = DepartamentosConstantes.Get().Select(x => x.Value).ToList();
            this.Departamentos = new ObservableCollection<string>(departamentos);
            // Inserted after the collection is built, so it becomes item 0 and does not come from
            // the constants; CargarPrevision compares against this exact text.
            this.Departamentos.Insert(0, "MIS DEPARTAMENTOS");
        }

        public async Task CargarPrevision()
        {
            var datosFichaPersonal = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString());

            var prevision = new List<PrevisionTrabajo>();
            if (this.DepartamentoSelected == "MIS DEPARTAMENTOS")
            {
                prevision = await PrevisionTrabajoScraper.PrevisionTrabajo(datosFichaPersonal, this.CategoriaSelected, "TODOS");
            }
            else
            {
                prevision = await PrevisionTrabajoScraper.PrevisionTrabajoTodosDepartamentos(datosFichaPersonal, this.CategoriaSelected, this.DepartamentoSelected);
            }
            // Assigns a new collection, so the view is notified with the fresh forecast.
            this.PrevisionTrabajo = new ObservableCollection<PrevisionTrabajo>(prevision);
        }
    }
}
