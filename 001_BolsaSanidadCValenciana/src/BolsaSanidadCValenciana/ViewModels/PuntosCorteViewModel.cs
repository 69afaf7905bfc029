/*
 * Loads cut-off scores for one category and keeps those for the selected shift. It presents them
 * flat and grouped by shift in ascending score order, along with a reference month label. Only the
 * category is mapped back to its code for the fetch; the shift is compared by its display text
 * against each row's Turno. CategoriaSelected and TurnoSelected must be set before CargarDatos is
 * awaited.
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
    public class PuntosCorteViewModel : ViewModelBase
    {
        private ObservableCollection<String> _categorias { get; set; }
        private ObservableCollection<String> _turnos { get; set; }
        private ObservableCollection<PuntosCorte> _puntosCorte;
        private ObservableCollection<Grouping<string, PuntosCorte>> _puntosCorteGrouped { get; set; }
        public string CategoriaSelected { get; set; }
        public string TurnoSelected { get; set; }

        public ObservableCollection<Grouping<string, PuntosCorte>> PuntosCorteGrouped
        {
            get => _puntosCorteGrouped;
            set
            {
                if (Equals(_puntosCorteGrouped, value)) return;
                _puntosCorteGrouped = value;
                OnPropertyChanged("PuntosCorteGrouped");
            }
        }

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

        public string Fecha
        {
            get => _fecha;
            set
            {
                _fecha = value;
                OnPropertyChanged("Fecha");
            }
        }

        public PuntosCorteViewModel()
        {
            CargarCategorias();
            CargarTurnos();

            // The '/' in the format is replaced by the current culture's date separator.
            string fecha = DateTime.Now.ToString("MM/yyyy");

            // Shows the previous month until midnight starting the 10th. For example, on the 3rd
            // of a month the label names the month before, and in January the year rolls back too.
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
            // Cleared up front so a null fetch below leaves both lists empty.
            PuntosCorte = new ObservableCollection<PuntosCorte>();
            PuntosCorteGrouped = new ObservableCollection<Grouping<string, PuntosCorte>>();

            var codCategoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value.Equals(CategoriaSelected)).Key;
            var listPuntosCorte =
                await PuntosCorteScraper.GetPuntosCorteByCategoria(codCategoria);

            if (listPuntosCorte == null) return;
            var listPuntosCorteAux = listPuntosCorte.ToList();
            // Nulls are removed before the Turno comparison, which dereferences each row.
            listPuntosCorteAux.RemoveAll(x => x == null);
            // Compares each row's Turno text exactly to the selected display name, not to a shift
            // code.
            listPuntosCorteAux = listPuntosCorteAux.Where(x => x.Turno.Equals(TurnoSelected)).ToList();
            PuntosCorte = new ObservableCollection<PuntosCorte>(listPuntosCorteAux);
            
            // Scores are text, parsed with the Spanish culture. Swapping '.' for ',' makes "7.25"
            // read as 7.25, as that culture's decimal separator is a comma, on any device. Every
            // row already has the selected shift, so this yields at most one group, and GroupBy
            // keeps the ascending order inside it.
            var groupedPuntosCorte = PuntosCorte.OrderBy(x => float.Parse(x.Puntos.Replace('.',','), System.Globalization.CultureInfo.GetCultureInfo("es-ES"))).GroupBy(x => x.Turno).Select(x => new Grouping<string, PuntosCorte>(x.Key, x));
            PuntosCorteGrouped = new ObservableCollection<Grouping<string, PuntosCorte>>(groupedPuntosCorte);
        }
    }
}
