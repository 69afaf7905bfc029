/*
 * Loads cut-off scores for vacancies of one category and shift, and works out the reference month
 * shown beside them. Category and shift pickers list display names from CategoriasConstantes and
 * TurnosConstantes. CargarDatos maps the selected names back to their keys, fetches by category
 * code and filters by shift code. CategoriaSelected and TurnoSelected must be set before
 * CargarDatos is awaited.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class PuntosCorteVacantesViewModel : ViewModelBase
    {
        private ObservableCollection<String> _categorias { get; set; }
        private ObservableCollection<String> _turnos { get; set; }
        private ObservableCollection<PuntosCorte> _puntosCorte;
        public string CategoriaSelected { get; set; }
        public string TurnoSelected { get; set; }

        public ObservableCollection<PuntosCorte> PuntosCorte
        {
            get => _puntosCorte;
            set
            {
                if (Equals(_puntosCorte, value)) return;
                _puntosCorte = value;
                OnPropertyChanged("PuntosCorte");
            }
        }

        public ObservableCollection<String> Categorias
        {
            get => _categorias;
            set
            {
                if (Equals(_categorias, value)) return;
                _categorias = value;
                OnPropertyChanged("Categorias");
            }
        }

        public ObservableCollection<String> Turnos
        {
            get => _turnos;
            set
            {
                if (Equals(_turnos, value)) return;
                _turnos = value;
                OnPropertyChanged("Turnos");
            }
        }

        private string _fecha;

        /// <summary>
        /// Unlike the collection properties, this setter raises the change even when the value is
        /// unchanged.
        /// </summary>
        public string Fecha
        {
            get => _fecha;
            set
            {
                _fecha = value;
                OnPropertyChanged("Fecha");
            }
        }

        public PuntosCorteVacantesViewModel()
        {
            CargarCategorias();
            CargarTurnos();


            // The '/' in the format is replaced by the current culture's date separator.
            string fecha = DateTime.Now.ToString("MM/yyyy");

            // During the first days of a month the previous month is shown: on the 5th the label
            // names the prior month, and early in January AddMonths(-1) also rolls the year back.
            // The upper bound is midnight at the start of the 10th, so from just after 00:00 on
            // the 10th the current month is used. The lower bound always holds, so only the upper
            // bound decides.
            if (DateTime.Now >= new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1) &&
                DateTime.Now <= new DateTime(DateTime.Now.Year, DateTime.Now.Month, 10))
                fecha = DateTime.Now.AddMonths(-1).ToString("MM/yyyy");

            Fecha = fecha;
        }


        public void CargarCategorias()
        {
            Categorias = new ObservableCollection<string>(CategoriasConstantes.Get().Select(x => x.Value));
        }

        public void CargarTurnos()
        {
            Turnos = new ObservableCollection<string>(TurnosConstantes.Get().Select(x => x.Value));
        }

        public async Task CargarDatos()
        {
            // Clearing first empties the view while loading, and leaves it empty if the scraper
            // returns null.
            PuntosCorte = new ObservableCollection<PuntosCorte>();

            var codCategoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value.Equals(CategoriaSelected)).Key;
            // The shift is matched by its code rather than its display name.
            var codTurnoSelected = TurnosConstantes.Get().FirstOrDefault(x => x.Value.Equals(TurnoSelected)).Key;
            var listPuntosCorte =
                await PuntosCorteScraper.GetPuntosCorteVacantesByCategoria(codCategoria);

            if (listPuntosCorte == null) return;
            // Null entries are dropped together with rows for other shifts.
            listPuntosCorte = listPuntosCorte.Where(x => x != null && x.CodTurno == codTurnoSelected).ToList();
            var listPuntosCorteAux = listPuntosCorte.ToList();
            listPuntosCorteAux.RemoveAll(x => x == null);
            PuntosCorte = new ObservableCollection<PuntosCorte>(listPuntosCorteAux);
        }
    }
}
