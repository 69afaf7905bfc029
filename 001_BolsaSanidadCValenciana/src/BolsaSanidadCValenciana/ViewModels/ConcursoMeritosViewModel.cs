/*
 * Backs the merit competition screen with a category list taken from CategoriasConstantes and a
 * list of EmpleoPublico results fetched by search text. The categories are loaded in the
 * constructor. CargarDatos must be awaited separately, after Buscador is set.
 */
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class ConcursoMeritosViewModel : ViewModelBase
    {
        #region Private Variables
        private ObservableCollection<EmpleoPublico> _concursoMeritos;
        private ObservableCollection<string> _categorias { get; set; }
        /// <summary>
        /// Search text passed to the scraper; setting it raises no change notification and starts
        /// no load.
        /// </summary>
        public string Buscador { get; set; }
        #endregion

        #region Get/Set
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
        public ObservableCollection<EmpleoPublico> ConcursoMeritos
        {
            get
            {
                return _concursoMeritos;
            }
            set
            {
                if (_concursoMeritos != value)
                {
                    _concursoMeritos = value;
                    OnPropertyChanged(nameof(ConcursoMeritos));
                }
            }
        }
        #endregion

        public ConcursoMeritosViewModel()
        {
            CargarCategorias();
        }

        public void CargarCategorias()
        {
            Categorias = new ObservableCollection<string>(CategoriasConstantes.Get().Select(x => x.Value));
        }

        public async Task CargarDatos()
        {
            var lista = await EmpleoPublicoScraper.GetConcursoMeritos(Buscador);
            // A new collection replaces the old one instead of being cleared and refilled, so the
            // setter raises a single change for ConcursoMeritos.
            ConcursoMeritos = new ObservableCollection<EmpleoPublico>(lista);
        }
    }
}
