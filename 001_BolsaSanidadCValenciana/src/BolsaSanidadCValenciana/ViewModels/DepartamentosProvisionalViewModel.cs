/*
 * Builds the department list for the stored candidate from a fresh lookup instead of the stored
 * copy. The constructor reads the record saved under "fichaPersonal" only for its Dni and
 * Apellido, and fetches the record again through FichaPersonalScraper with the flag set to false.
 * It then flattens the Departamento entries of every Puesto and groups them by Categoria. The
 * lookup runs inside the constructor through AsyncHelper.RunSync, and its result is used before
 * the constructor returns.
 */
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class DepartamentosProvisionalViewModel: ViewModelBase
    {
        #region Private Variables
        private ObservableCollection<Departamento> _departamentos;
        private ObservableCollection<Grouping<string, Departamento>> _departamentosGrouped { get; set; }
        #endregion

        #region Get/Set
        public ObservableCollection<Grouping<string, Departamento>> DepartamentosGrouped
        {
            get
            {
                return _departamentosGrouped;
            }
            set
            {
                if (_departamentosGrouped != value)
                {
                    _departamentosGrouped = value;
                    OnPropertyChanged(nameof(DepartamentosGrouped));
                }
            }
        }
        public ObservableCollection<Departamento> Departamentos
        {
            get
            {
                return _departamentos;
            }
            set
            {
                if (_departamentos != value)
                {
                    _departamentos = value;
                    OnPropertyChanged(nameof(Departamentos));
                }
            }
        }
        #endregion

        public DepartamentosProvisionalViewModel()
        {
            //Cargo departamentos
            var fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString());
            //Cojo fichaPersonal de la applicacion y hago un scraping la lista de valenciano
            var fichaPersonalProvisional = AsyncHelper.RunSync(() => FichaPersonalScraper.GetFichaPersonal(
                                                                                                fichaPersonal.Dni.ToUpper().Trim(),
                                                                                                fichaPersonal.Apellido.ToUpper().Trim(),
                                                                                                false)) ?? new FichaPersonal();
            List<Departamento> departamentos = new List<Departamento>();
            // Each Puesto adds all its Departamento entries in order, so the flat list keeps the
            // positions in the order the scraper returned them.
            foreach (Puesto p in fichaPersonalProvisional.Puestos)
            {
                departamentos.AddRange(p.Departamentos);
            }
            Departamentos = new ObservableCollection<Departamento>(departamentos);

            //Agrupo 
            var detailsInGroups =
                Departamentos.GroupBy(x => x.Categoria)
                    .Select(x => new Grouping<string, Departamento>(x.Key, x));

            // Grouping by Categoria keeps categories in the order they first appear, and each
            // group keeps its entries in flat-list order.
            DepartamentosGrouped = new ObservableCollection<Grouping<string, Departamento>>(detailsInGroups);
        }

       

      
    }
}
