/*
 * Holds the identifier, surname and consent values bound from the search form, and looks up the
 * candidate's record with FichaPersonalScraper. Before the lookup, both inputs are upper-cased and
 * trimmed. The scraper is tried with its flag set to true; only when that returns null is it tried
 * once more with the flag set to false.
 */
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class BuscarDniViewModel: ViewModelBase
    {
        #region Private Variables
        private string _identificacion;
        private string _apellido;
        private bool _consentimiento;
        #endregion

        #region Get/Set
        public string Identificacion
        {
            get
            {
                return _identificacion;
            }
            set
            {
                if (_identificacion != value)
                {
                    _identificacion = value;
                    OnPropertyChanged(nameof(Identificacion));
                }
            }
        }
        public string Apellido
        {
            get
            {
                return _apellido;
            }
            set
            {
                if (_apellido != value)
                {
                    _apellido = value;
                    OnPropertyChanged(nameof(Apellido));
                }
            }
        }
        public bool Consentimiento
        {
            get
            {
                return _consentimiento;
            }
            set
            {
                if(_consentimiento != value)
                {
                    _consentimiento = value;
                    OnPropertyChanged(nameof(Consentimiento));
                }
            }
        }
        #endregion

        public BuscarDniViewModel()
        {


        }

        /// <summary>
        /// Returns the record from the first attempt that is not null, or null when both attempts
        /// fail. Identificacion and Apellido must be set beforehand, since calling ToUpper on a
        /// null string throws.
        /// </summary>
        public async Task<FichaPersonal> BuscarFichaPersonal()
        {
            bool firstTried = true;
            FichaPersonal f = await FichaPersonalScraper.GetFichaPersonal(Identificacion.ToUpper().Trim(), Apellido.ToUpper().Trim(), firstTried);
            if (f == null)
            {
                // The second call negates firstTried, so it passes false, and it normalizes the
                // inputs the same way as the first call.
                f = await FichaPersonalScraper.GetFichaPersonal(Identificacion.ToUpper().Trim(), Apellido.ToUpper().Trim(), !firstTried);
            }
            return f;
        }

    }
}
