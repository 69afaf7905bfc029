/*
 * Combines scraped news items with reply counts from NoticiaService, matching the two lists by
 * exact title equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class NoticiasViewModel : ViewModelBase
    {
        private IList<Noticia> _noticias;

        public IList<Noticia> Noticias
        {
            get => _noticias;
            set
            {
                if (Equals(_noticias, value)) return;
                _noticias = value;
                OnPropertyChanged("Noticias");
            }
        }

        public NoticiasViewModel()
        {
            // Starts with an empty list so bindings see a non-null collection before CargarDatos
            // runs.
            Noticias = new List<Noticia>();
        }

        public async Task CargarDatos()
        {
            var noticiaService = new NoticiaService();
            var jsonNoticias = await noticiaService.GetNoticias();
            var noticias = await NoticiasScraper.GetNoticias();

            // Only scraped items reach the result. Service entries with no title match are
            // dropped, and when several scraped items share a title only the first receives the
            // count.
            foreach (var noticiaTable in jsonNoticias)
            {
                var noticiaScraper = noticias.FirstOrDefault(x => x.Titulo == noticiaTable.Titulo);
                if (noticiaScraper != null) noticiaScraper.NumReplies = noticiaTable.NumReplies;
            }

            Noticias = noticias;
        }
    }
}
