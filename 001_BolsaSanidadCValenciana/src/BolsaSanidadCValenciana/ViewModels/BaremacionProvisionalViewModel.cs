/*
 * Loads the user's scores and groups them by category for display. The constructor reads the saved
 * personal record only for its DNI and surname. It then fetches a fresh record through the scraper
 * and runs that call synchronously, so creating the view model waits on the network. Scores from
 * every position are flattened into one list and grouped by their own category.
 */
using BolsaSanidadCV;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;
using Newtonsoft.Json;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class BaremacionProvisionalViewModel : ViewModelBase
    {
        #region Properties
        private ObservableCollection<Baremacion> _baremaciones;
        private ObservableCollection<Grouping<string, Baremacion>> _baremacionesGrouped { get; set; }

        public ObservableCollection<Grouping<string, Baremacion>> BaremacionesGrouped
        {
            get
            {
                return _baremacionesGrouped;
            }
            set
            {
                if (_baremacionesGrouped != value)
                {
                    _baremacionesGrouped = value;
                    OnPropertyChanged("BaremacionesGrouped");
                }
            }
        }

        public ObservableCollection<Baremacion> Baremaciones
        {
            get
            {
                return _baremaciones;
            }
            set
            {
                if (_baremaciones != value)
                {
                    _baremaciones = value;
                    OnPropertyChanged("Baremaciones");
                }
            }
        }
        #endregion

        #region Constructor
        public BaremacionProvisionalViewModel()
        {
            var fichaPersonalGuardada = JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonal"].ToString());
            // The DNI and surname are upper-cased and trimmed before the lookup. The fetched
            // record, not the saved one, supplies the scores, so they reflect the site at
            // construction time. A failed lookup (null) leaves the page empty.
            var fichaPersonal = AsyncHelper.RunSync(() => FichaPersonalScraper.GetFichaPersonal(fichaPersonalGuardada.Dni.ToUpper().Trim(), fichaPersonalGuardada.Apellido.ToUpper().Trim(), false)) ?? new FichaPersonal();

            List<Baremacion> baremaciones = new List<Baremacion>();

            foreach (var puesto in fichaPersonal.Puestos)
            {
                baremaciones.AddRange(puesto.Baremaciones);
            }

            Baremaciones = new ObservableCollection<Baremacion>(baremaciones);

            // Grouping uses each score's Categoria rather than its position. Scores of the same
            // category from different positions merge into one group, and groups appear in the
            // order their category first occurs.
            var grouped = from baremacion in Baremaciones
                          group baremacion by baremacion.Categoria into grupo
                          select new Grouping<string, Baremacion>(grupo.Key, grupo);

            BaremacionesGrouped = new ObservableCollection<Grouping<string, Baremacion>>(grouped);
        }
        #endregion
    }
}
