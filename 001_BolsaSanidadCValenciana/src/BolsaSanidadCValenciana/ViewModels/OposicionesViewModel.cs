/*
 * Offers every category display name for selection and searches public job openings by free text
 * through EmpleoPublicoScraper. The search text is read from Buscador at the moment CargarDatos
 * runs. Buscador raises no change notification, so the view must write it before calling.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class OposicionesViewModel : ViewModelBase
    {
        private ObservableCollection<String> _categorias { get; set; }
        private ObservableCollection<EmpleoPublico> _oposiciones;

        public string Buscador { get; set; }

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

        public ObservableCollection<EmpleoPublico> Oposiciones
        {
            get => _oposiciones;
            set
            {
                if (Equals(_oposiciones, value)) return;
                _oposiciones = value;
                OnPropertyChanged("Oposiciones");
            }
        }

        public OposicionesViewModel()
        {
            CargarCategorias();
        }

        public void CargarCategorias()
        {
            // Only display values are kept, because the search here uses text alone and needs no
            // category codes.
            Categorias = new ObservableCollection<string>(CategoriasConstantes.Get().Select(x => x.Value));
        }

        public async Task CargarDatos()
        {
            var oposiciones = await EmpleoPublicoScraper.GetOposicion(Buscador);
            // Each search replaces the collection with a new instance, so the bound list
            // refreshes.
            Oposiciones = new ObservableCollection<EmpleoPublico>(oposiciones);
        }
    }
}
