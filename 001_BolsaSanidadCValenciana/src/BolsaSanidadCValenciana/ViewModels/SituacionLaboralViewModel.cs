/*
 * Builds the list of work-status entries shown to the user from the profile saved in the
 * application properties. It fetches the current edition code once, then for each position and
 * department of that profile asks the scraper for a ranked list around the user's place. It keeps
 * only the entry whose name equals the profile's full name, and appends it to the bound collection
 * as a model. An error for one department is swallowed so the remaining departments still load.
 */
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class SituacionLaboralViewModel : ViewModelBase
    {
        public ObservableCollection<SituacionLaboralModel> SituacionLaboral
        {
            get => _situacionLaboral;
            set
            {
                if (_situacionLaboral != value)
                {
                    _situacionLaboral = value;
                    OnPropertyChanged(nameof(SituacionLaboral));
                }
            }
        }

        private ObservableCollection<SituacionLaboralModel> _situacionLaboral = new ObservableCollection<SituacionLaboralModel>();

        public SituacionLaboralViewModel()
        {
        }

        public async Task CargarDatos()
        {
            // A fresh collection raises a property change so the view rebinds; the entries added
            // later show up through the collection's own change notifications.
            this.SituacionLaboral = new ObservableCollection<SituacionLaboralModel>();
            // This read sits outside the try, so a missing or malformed saved profile ends the
            // call with an exception instead of an empty list.
            var fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());
            string nombreCompleto = fichaPersonal.NombreCompleto;
            List<Puesto> puestos = fichaPersonal.Puestos;
            string codEdicion = await HttpClientHelper.GetCodEdicion();

            foreach (Puesto puesto in puestos)
                foreach (Departamento departamento in puesto.Departamentos)
                {
                    try
                    {
                        string codCategoria = CategoriasConstantes.GetCodByDesc(puesto.Categoria);
                        if (codCategoria == null)
                        {
                            // When the current description has no code, the lookup is retried
                            // against the older category descriptions.
                            codCategoria = CategoriasConstantes.GetCodByOldDesc(puesto.Categoria);

                        }
                        string codTurno = TurnosConstantes.GetCodByDesc(puesto.Turno);
                        // Total holds a value like "1234/5000"; only the part before the slash is
                        // parsed, and the search window becomes 234 to 2234. A non-numeric part
                        // throws and skips this department.
                        int total = int.Parse(departamento.Total.Split('/')[0]);
                        List<SituacionLaboral> lista = await SituacionLaboralScraper.GetSituacionLaboral(codTurno, codCategoria, departamento.Puesto, puesto.Turno, puesto.Categoria, departamento.PuestoCompleto, (total - 1000).ToString(), (total + 1000).ToString(), codEdicion);
                        // The match is exact string equality with the profile name, so any
                        // difference in spacing or accents finds nothing and the department is
                        // skipped.
                        SituacionLaboral situacionLaboral = lista.FirstOrDefault(x => x.Nombre == nombreCompleto);
                        if (lista == null || situacionLaboral == null) continue;
                        if (!string.IsNullOrEmpty(situacionLaboral.Departamento))
                            situacionLaboral.Situacion = $"{situacionLaboral.Situacion} ({situacionLaboral.Departamento})";
                        var model = SituacionLaboralModel.Create(situacionLaboral, puesto.Categoria, departamento.PuestoCompleto);
                        SituacionLaboral.Add(model);
                    }
                    catch { }
                }
        }
    }
}
