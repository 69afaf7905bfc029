/*
 * View model for a work forecast screen. The constructor fills Categorias from the FichaPersonal
 * JSON stored in Application.Current.Properties and fills Departamentos from
 * DepartamentosConstantes, with "MIS DEPARTAMENTOS" first. After the view sets CategoriaSelected
 * and DepartamentoSelected, CargarPrevision asks PrevisionTrabajoScraper for the forecast and
 * replaces PrevisionTrabajo. Building this object or calling CargarPrevision throws if
 * "fichaPersonal" is not stored.
 */
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCValenciana.Views;
using BolsaSanidadCV.Scraper;
using BolsaSanidadCV.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BolsaSanidadCV.ViewModels
{
    public class PrevisionTrabajoPuntosDepartamentosViewModel : ViewModelBase
    {

        private ObservableCollection<PrevisionTrabajoPuntos> _previsionTrabajo { get; set; }
        public ObservableCollection<PrevisionTrabajoPuntos> PrevisionTrabajo
        {
            get
            {
                return _previsionTrabajo;
            }
            set
            {
                if(_previsionTrabajo != value)
                {
                    _previsionTrabajo = value;
                    OnPropertyChanged("PrevisionTrabajo");
                }
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification; CargarPrevision reads them.
        /// While DepartamentoSelected is null it does not equal the sentinel, so the per-department
        /// branch runs.
        /// </summary>
        public string DepartamentoSelected { get; set; }
        public string CategoriaSelected { get; set; }

        private ObservableCollection<string> _categorias { get; set; }

        private ObservableCollection<string> _departamentos { get; set; }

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

        /// <summary>
        /// Both lists are ready before the constructor returns, so bindings see them on first read.
        /// </summary>
        public PrevisionTrabajoPuntosDepartamentosViewModel()
        {
            CargarCategorias();
            CargarDepartamentos();
        }

        /// <summary>
        /// Takes one category per entry of Puestos and keeps duplicates. CategoriaSelected becomes
        /// the first of them, or null when Puestos is empty.
        /// </summary>
        public void CargarCategorias()
        {
            var fichaPersonal = Newtonsoft.Json.JsonConvert.DeserializeObject<FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());

            Categorias = new ObservableCollection<string>(fichaPersonal.Puestos.Select(x => x.Categoria));
            CategoriaSelected = Categorias.FirstOrDefault();
        }

        public void CargarDepartamentos()
        {
            // Uses only the Value of each entry from DepartamentosConstantes.Get(), in the order
            // it returns them.
            var departamentos = DepartamentosConstantes.Get().Select(x => x.Value).ToList();

            Departamentos = new ObservableCollection<string>(departamentos);
            // Inserted after the collection is built, so the sentinel sits at index 0.
            // CargarPrevision matches this exact string, so both places must change together.
            Departamentos.Insert(0, "MIS DEPARTAMENTOS");
        }

        /// <summary>
        /// Reads the personal record again at call time, so it uses whatever is stored at that
        /// moment.
        /// </summary>
        public async Task CargarPrevision()
        {
            var fichaPersonal = Newtonsoft.Json.JsonConvert.DeserializeObject<FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());

            List<PrevisionTrabajoPuntos> prevision = new List<PrevisionTrabajoPuntos>();
            if(DepartamentoSelected == "MIS DEPARTAMENTOS")
            {
                prevision = await PrevisionTrabajoScraper.PrevisionTrabajoPuntos(6, fichaPersonal, CategoriaSelected, "TODOS");
            }
            else
            {
                prevision = await PrevisionTrabajoScraper.PrevisionTrabajoTodosDepartamentosPuntos(6, fichaPersonal, CategoriaSelected, DepartamentoSelected);
            }

            // Assigning a new collection, rather than filling the old one, makes the setter raise
            // PropertyChanged.
            PrevisionTrabajo = new ObservableCollection<PrevisionTrabajoPuntos>(prevision);
        }
    }
}
