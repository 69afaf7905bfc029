/*
 * Builds the department list from the candidate record already stored under "fichaPersonal",
 * without fetching it again. The constructor flattens the Departamento entries of every Puesto,
 * fetches an edition code through ContratacionScraper, cuts it at the first dot and groups the
 * departments by Categoria. It follows the same steps as BaremacionViewModel, with departments in
 * place of scores.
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
    public class DepartamentosViewModel : ViewModelBase
    {
        #region Private Variables
        private ObservableCollection<Departamento> _departamentos;
        private ObservableCollection<Grouping<string, Departamento>> _departamentosGrouped { get; set; }
        /// <summary>
        /// Edition code exposed for the page; it holds only the part before the first dot of what
        /// GetCodEdicionBolsa returns.
        /// </summary>
        public string CodEdicion { get; set; }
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

        public DepartamentosViewModel()
        {
            //Cargo departamentos
            var ficha = JsonConvert.DeserializeObject<FichaPersonal>(Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString());
            List<Departamento> departamentos = new List<Departamento>();
            foreach (Puesto p in ficha.Puestos)
            {
                departamentos.AddRange(p.Departamentos);
            }
            Departamentos = new ObservableCollection<Departamento>(departamentos);
            CodEdicion = AsyncHelper.RunSync(() => ContratacionScraper.GetCodEdicionBolsa());
            // A code "X.Y" becomes "X". A code without a dot is kept whole, because Split on a
            // non-null string always yields at least one element.
            CodEdicion = CodEdicion.Split('.')[0];

            //Agrupo 
            var detailsInGroups =
                Departamentos.GroupBy(x => x.Categoria)
                    .Select(x => new Grouping<string, Departamento>(x.Key, x));

            // Entries of the same Categoria from different positions share one group, and the
            // groups are ordered by first appearance.
            DepartamentosGrouped = new ObservableCollection<Grouping<string, Departamento>>(detailsInGroups);
        }

    }
}
