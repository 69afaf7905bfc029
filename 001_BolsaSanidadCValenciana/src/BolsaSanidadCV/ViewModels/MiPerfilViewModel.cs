/*
 * Backs the profile screen. CargarDatos fetches the forum user for the current username, creating
 * one if none exists, and copies its counters into bindable properties. Each setter raises a
 * change only when the value differs, so reloading with unchanged data triggers no notifications.
 */
using BolsaSanidadCV.DataSource;
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCValenciana.ViewModels;
using System;
using System.Threading.Tasks;
using BolsaSanidadCV.Helpers;

namespace BolsaSanidadCV.ViewModels
{
    public class MiPerfilViewModel : ViewModelBase
    {
        private ForoUserDataSource _foroUserDataSource;
        private string _username;
        private string _adminForo;
        private int _nivel;
        private int _numPreguntas;
        private int _numRespuestas;
        private int _numRespuestasAceptadas;
        private int _meGusta;
        private long _puntos;

        /// <summary>
        /// A read-out for the profile page: the view only displays these properties, and within
        /// this class only CargarDatos sets them.
        /// </summary>
        public int Nivel
        {
            get { return _nivel; }
            set
            {
                if (_nivel != value)
                {
                    _nivel = value;
                    OnPropertyChanged("Nivel");
                }
            }
        }

        public int MeGusta
        {
            get { return _meGusta; }
            set
            {
                if (_meGusta != value)
                {
                    _meGusta = value;
                    OnPropertyChanged("MeGusta");
                }
            }
        }

        public long Puntos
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


        public string AdminForo
        {
            get { return _adminForo; }
            set
            {
                if (_adminForo != value)
                {
                    _adminForo = value;
                    OnPropertyChanged("AdminForo");
                }
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (_username != value)
                {
                    _username = value;
                    OnPropertyChanged("Username");
                }
            }
        }

        public int NumPreguntas
        {
            get { return _numPreguntas; }
            set
            {
                if (_numPreguntas != value)
                {
                    _numPreguntas = value;
                    OnPropertyChanged("NumPreguntas");
                }
            }
        }

        public int NumRespuestas
        {
            get { return _numRespuestas; }
            set
            {
                if (_numRespuestas != value)
                {
                    _numRespuestas = value;
                    OnPropertyChanged("NumRespuestas");
                }
            }
        }

        public int NumRespuestasAceptadas
        {
            get { return _numRespuestasAceptadas; }
            set
            {
                if (_numRespuestasAceptadas != value)
                {
                    _numRespuestasAceptadas = value;
                    OnPropertyChanged("NumRespuestasAceptadas");
                }
            }
        }

        /// <summary>
        /// Only creates the data source; nothing is loaded until CargarDatos is awaited, so until
        /// then the properties hold their defaults, zero or null.
        /// </summary>
        public MiPerfilViewModel()
        {
            _foroUserDataSource = new ForoUserDataSource();
        }

        public async Task CargarDatos()
        {
            // The username comes from the helper, not from the fetched record, and it is the key
            // for the lookup.
            var username = UsernameHelper.GetUsername();

            // Because this is a get-or-create call, a first visit creates the record instead of
            // finding none.
            var user = await _foroUserDataSource.GetOrCreateUser(username);
            // The level is computed from experience through the Nivel table rather than stored;
            // Puntos below shows the same experience value unconverted.
            Nivel = Entity.Foro.Nivel.GetNivelByExperiencia(user.Experiencia);
            NumPreguntas = user.NumPreguntas;
            NumRespuestas = user.NumRespuestas;
            NumRespuestasAceptadas = user.NumRespuestasAceptadas;
            this.Username = username;
            this.Puntos = user.Experiencia;
            // Converts the admin flag to the display text Sí or No.
            this.AdminForo = user.IsAdminForo ? "Sí" : "No";
            this.MeGusta = user.MeGusta;
        }
    }
}
