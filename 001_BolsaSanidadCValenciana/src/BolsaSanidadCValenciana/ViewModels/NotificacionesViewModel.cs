/*
 * Holds the notification list shown to the user, filled by NotificacionesScraper when CargarDatos
 * is awaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;
using Newtonsoft.Json;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class NotificacionesViewModel : ViewModelBase
    {
        private IList<Notificacion> _notificaciones;

        public IList<Notificacion> Notificaciones
        {
            get => _notificaciones;
            set
            {
                if (Equals(_notificaciones, value)) return;
                _notificaciones = value;
                OnPropertyChanged("Notificaciones");
            }
        }

        public NotificacionesViewModel()
        {
            // An empty list is set first so the bound view never receives null before CargarDatos
            // completes.
            Notificaciones = new List<Notificacion>();
        }

        public async Task CargarDatos()
        {
            // Replaces the whole list; the setter raises the change only when a different instance
            // is returned.
            Notificaciones = await NotificacionesScraper.GetNotificaciones();
        }
    }
}
