/*
 * Shows the provisional personal file fetched by FichaPersonalProvisionalPage: name, DNI and
 * positions.
 */
using System.Collections.ObjectModel;
using BolsaSanidadCValenciana.Entity;

namespace BolsaSanidadCValenciana.ViewModels
{
    /// <summary>
    /// Copies a FichaPersonal's name, DNI and positions into properties once, at construction.
    /// Later changes to that ficha are not followed, and the setters raise no PropertyChanged.
    /// </summary>
    public class FichaPersonalProvisionalViewModel : ViewModelBase
    {
        public string NombreCompleto { get; set; }
        public string Dni { get; set; }
        public ObservableCollection<Puesto> Puestos { get; set; }

        public FichaPersonalProvisionalViewModel(FichaPersonal ficha)
        {
            NombreCompleto = ficha.NombreCompleto;
            Dni = ficha.Dni;
            Puestos = new ObservableCollection<Puesto>(ficha.Puestos);
        }
    }
}
