/*
 * Backs the form for registering a call-up score. The constructor stamps Fecha with the current
 * time and fills the three pickers with the display values of the category, department and
 * appointment-type constant lists. The view binds the selected texts, Puntos and Posicion, and
 * then calls Registrar. Registrar maps each selected text back to its key in the same lists and
 * sends keys, display texts, date, score, position and the current username to the data source in
 * one call.
 */
using BolsaSanidadCV.DataSource;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BolsaSanidadCV.ViewModels
{
    public class CrearPuntosLlamamientoViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing stores for the picker lists; each public wrapper raises a change notification
        /// only when a different collection instance is assigned.
        /// </summary>
        private ObservableCollection<string> _categorias { get; set; }
        private ObservableCollection<string> _departamentos { get; set; }
        private ObservableCollection<string> _tiposNombramiento { get; set; }

        /// <summary>
        /// Holds the display text chosen in the view, not the key; Registrar looks the key up from
        /// this text. These are plain auto-properties, so setting them raises no change
        /// notification.
        /// </summary>
        public string CategoriaSelected { get; set; }

        public string DepartamentoSelected { get; set; }

        public string TipoNombramientoSelected { get; set; }

        /// <summary>
        /// Score and position are kept as the raw text the user typed and are passed on unparsed.
        /// </summary>
        private string _puntos;
        private string _posicion;
        private DateTime _fecha;

        private PuntosLlamamientoDataSource _puntosLlamamientoDataSource;

        public string Posicion
        {
            get { return _posicion; }
            set
            {
                if (_posicion != value)
                {
                    _posicion = value;
                    OnPropertyChanged("Posicion");
                }
            }
        }

        public string Puntos
        {
            get { return _puntos; }
            set
            {
                if (_puntos != value)
                {
                    _puntos = value;
                    OnPropertyChanged("Puntos");
                }
            }
        }

        public DateTime Fecha
        {
            get { return _fecha; }
            set
            {
                if (_fecha != value)
                {
                    _fecha = value;
                    OnPropertyChanged("Fecha");
                }
            }
        }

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

        public ObservableCollection<string> TiposNombramiento
        {
            get => _tiposNombramiento;
            set
            {
                if (_tiposNombramiento != value)
                {
                    _tiposNombramiento = value;
                    OnPropertyChanged("TiposNombramiento");
                }
            }
        }

        public CrearPuntosLlamamientoViewModel()
        {
            _puntosLlamamientoDataSource = new PuntosLlamamientoDataSource();

            // Defaults the date to the moment the form is opened, so Registrar sends that value if
            // the user never changes it.
            this.Fecha = DateTime.Now;

            CargarCategorias();
            CargarDepartamentos();
            CargarTiposNombramiento();
        }

        public void CargarCategorias()
        {
            // Only the display values go to the picker; the keys stay in the constant list and are
            // recovered by matching text in Registrar, so the two must stay in step.
            var categorias = CategoriasConstantes.Get().Select(x => x.Value).ToList();
            this.Categorias = new ObservableCollection<string>(categorias);
        }

        public void CargarDepartamentos()
        {
            var departamentos = DepartamentosConstantes.Get().Select(x => x.Value).ToList();
            this.Departamentos = new ObservableCollection<string>(departamentos);
        }

        public void CargarTiposNombramiento()
        {
            var tiposNombramiento = TiposNombramientosConstantes.Get().Select(x => x.Value).ToList();
            this.TiposNombramiento = new ObservableCollection<string>(tiposNombramiento);
        }

        public async Task Registrar()
        {
            // Reverse lookup: finds the first constant entry whose display value equals the
            // selected text and takes its key. Both the keys and the texts are sent, so the stored
            // record carries both forms.
            var categoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value.Equals(CategoriaSelected)).Key;
            var departamento = DepartamentosConstantes.Get().FirstOrDefault(x => x.Value.Equals(DepartamentoSelected)).Key;
            var tipoNombramiento = TiposNombramientosConstantes.Get().FirstOrDefault(x => x.Value.Equals(TipoNombramientoSelected)).Key;

            var username = Helpers.UsernameHelper.GetUsername();

            await _puntosLlamamientoDataSource.CreatePuntoLlamamiento(
                    categoria, departamento, Fecha, tipoNombramiento, Puntos, username, CategoriaSelected, DepartamentoSelected, TipoNombramientoSelected, Posicion);
        }

        public string GetUsername()
        {
            // When the key fichaPersonal is missing, the empty string deserializes to null and the
            // method falls back to the fichaPersonalProvisional entry, which must then exist or
            // the indexer throws.
            var fichaPersonal = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(Xamarin.Forms.Application.Current.Properties.ContainsKey("fichaPersonal") ? Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString() : "");
            var username = "";

            if (fichaPersonal == null)
            {
                username = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(Xamarin.Forms.Application.Current.Properties["fichaPersonalProvisional"].ToString()).Username;
            }
            else
            {
                username = fichaPersonal.Username;
            }

            return username;
        }
    }
}
