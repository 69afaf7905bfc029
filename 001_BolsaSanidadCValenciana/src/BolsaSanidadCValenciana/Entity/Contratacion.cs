/*
 * Describes one contract offer and turns its shift, appointment-type and working-day codes into
 * full text through lookup tables. Its points text starts as a placeholder. When the points are
 * set later, any bound view is notified through INotifyPropertyChanged so the shown value
 * refreshes.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace BolsaSanidadCValenciana.Entity
{
    public class Contratacion  : INotifyPropertyChanged
    {
        public string Nombre { get; set; }

        public string Turno { get; set; }

        public string Categoria { get; set; }

        public string Departamento { get; set; }

        public string Posicion { get; set; }

        public string FInicio { get; set; }

        public string FFin { get; set; }

        public string TipoNombramiento { get; set; }

        public string Breve { get; set; }

        public string Jornada { get; set; }

        public string TurnoCompleto
        {
            get
            {
                // Returns the Value of the first lookup entry whose Key equals Turno; the other
                // two Completo properties work the same way with their own tables.
                return Constantes.TurnosConstantes.Get().Where(x => x.Key.Equals(this.Turno)).FirstOrDefault().Value;
            }
        }

        public string TipoNombramientoCompleto
        {
            get
            {
                return Constantes.TiposNombramientosConstantes.Get().Where(x => x.Key.Equals(this.TipoNombramiento)).FirstOrDefault().Value;
            }
        }

        public string JornadaCompleto{
            get
            {
                return Constantes.JornadasConstantes.Get().Where(x => x.Key.Equals(this.Jornada)).FirstOrDefault().Value;
            }
        }

        /// <summary>
        /// This placeholder is shown until the points are assigned through the setter below.
        /// </summary>
        private string _puntos = "(Pulse para ver puntos)";
        public string Puntos
        {
            get
            {
                return _puntos;
            }
            set
            {
                _puntos = value;
                // Raising the event after storing the value lets bindings read the new Puntos; the
                // null check above keeps this harmless when nothing is subscribed.
                OnPropertyChanged("Puntos");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string nameOfProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameOfProperty));

            }
        }
    }
}
