/*
 * Searches users by surnames and first name through UsuarioService. It keeps the raw rows in
 * UsuariosFiltrados and exposes one row per full name in Usuarios. Null name fields become empty
 * strings before the call, and the search text is upper-cased and trimmed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCV.Entity;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.ViewModels;

namespace BolsaSanidadCV.ViewModels
{
    /// <summary>
    /// One display row per person: the full name and a single points value.
    /// </summary>
    public class UsuarioCategoriaDepartamentoPuntosAgrupados
    {
        public string NombreCompleto { get; set; }
        public decimal PuntosTotales { get; set; }
    }

    public class SeleccionarUsuarioViewModel : ViewModelBase
    {

        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
        public string Nombre { get; set; }

        /// <summary>
        /// Holds the rows as returned, possibly several per person, for use after the search.
        /// </summary>
        public List<UsuarioCategoriaDepartamentoPuntos> UsuariosFiltrados { get; set; }

        private ObservableCollection<UsuarioCategoriaDepartamentoPuntosAgrupados> _usuarios;
        public ObservableCollection<UsuarioCategoriaDepartamentoPuntosAgrupados> Usuarios
        {
            get
            {
                return _usuarios;
            }
            set
            {
                if(_usuarios != value)
                {
                    _usuarios = value;
                    OnPropertyChanged("Usuarios");
                }
            }
        }

        public async Task BuscarUsuarios()
        {
            var usuarioService = new UsuarioService();

            // Replaces null with empty so the ToUpper and Trim calls below cannot throw.
            Apellido1 = string.IsNullOrEmpty(Apellido1) ? string.Empty : Apellido1;
            Apellido2 = string.IsNullOrEmpty(Apellido2) ? string.Empty : Apellido2;
            Nombre = string.IsNullOrEmpty(Nombre) ? string.Empty : Nombre;

            // Input such as " garcía " is sent as "GARCÍA"; ToUpper follows the current culture.
            var usuarios = await usuarioService.BuscarUsuarioListadoEd16(Apellido1.ToUpper().Trim(), Apellido2.ToUpper().Trim(), Nombre.ToUpper().Trim());

            UsuariosFiltrados = usuarios;
            // Groups by NombreCompleto and takes PuntosTotales from the first row of each group
            // without summing, so rows with 10 and 12 points for one name give 10. Groups keep the
            // order in which names first appear.
            var filtrados = UsuariosFiltrados.GroupBy(x => x.NombreCompleto).Select(y => new UsuarioCategoriaDepartamentoPuntosAgrupados { NombreCompleto = y.Key, PuntosTotales = y.FirstOrDefault().PuntosTotales }).ToList();

            Usuarios = new ObservableCollection<UsuarioCategoriaDepartamentoPuntosAgrupados>(filtrados);
        }
    }
}
