/*
 * Builds the score list for the candidate whose record is stored in the application properties
 * under "fichaPersonal". The constructor deserializes that record, gathers the Baremacion entries
 * of every Puesto into one flat list, fetches an edition code through ContratacionScraper and
 * groups the flat list by Categoria for display. All the work happens in the constructor, so the
 * properties are ready as soon as the object exists. The stored record must already be saved
 * before the view model is created.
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
    public class BaremacionViewModel: ViewModelBase
    {
        #region Private Variables
        /// <summary>
        /// Flat list of every score across all positions; BaremacionesGrouped is built from it, so
        /// this list must be filled first.
        /// </summary>
        private ObservableCollection<Baremacion> _baremaciones;
        private ObservableCollection<Grouping<string, Baremacion>> _baremacionesGrouped { get; set; }
        public string CodEdicion { get; set; }
        #endregion

        #region Get/Set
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
                    OnPropertyChanged(nameof(BaremacionesGrouped));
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
                    OnPropertyChanged(nameof(Baremaciones));
                }
            }
        }
        #endregion

        public BaremacionViewModel()
        {
            //Cargo baremacion
            var ficha = JsonConvert.DeserializeObject<FichaPersonal>(Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString());
            List<Baremacion> baremaciones = new List<Baremacion>();
            foreach (Puesto p in ficha.Puestos)
            {
                baremaciones.AddRange(p.Baremaciones);
            }
            Baremaciones = new ObservableCollection<Baremacion>(baremaciones);
            CodEdicion = AsyncHelper.RunSync(() => ContratacionScraper.GetCodEdicionBolsa());
            // Keeps only the text before the first dot, so a code "X.Y" becomes "X". A code with
            // no dot is kept whole, because Split always returns at least one element.
            CodEdicion = CodEdicion.Split('.')[0];

            //Agrupo 
            var detailsInGroups =
                Baremaciones.GroupBy(x => x.Categoria)
                    .Select(x => new Grouping<string, Baremacion>(x.Key, x));

            // GroupBy keeps the groups in the order each Categoria first appears and keeps the
            // entries in list order inside each group, so two positions of the same category end
            // up in one group.
            BaremacionesGrouped = new ObservableCollection<Grouping<string, Baremacion>>(detailsInGroups);
        }
    }
}
