/*
 * Shows a stored personal file: name, DNI and positions, plus the current edition of the list,
 * read as BaremacionViewModel reads it (the text before the first dot).
 */
using System.Collections.ObjectModel;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class FichaPersonalViewModel : ViewModelBase
    {
        public string NombreCompleto { get; set; }
        public string Dni { get; set; }
        public ObservableCollection<Puesto> Puestos { get; set; }
        public string CodEdicion { get; set; }

        public FichaPersonalViewModel(FichaPersonal ficha)
        {
            NombreCompleto = ficha.NombreCompleto;
            Dni = ficha.Dni;
            Puestos = new ObservableCollection<Puesto>(ficha.Puestos);
            CodEdicion = AsyncHelper.RunSync(() => ContratacionScraper.GetCodEdicionBolsa())?.Split('.')[0];
        }
    }
}
