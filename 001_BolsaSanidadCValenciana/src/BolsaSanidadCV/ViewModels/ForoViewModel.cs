/*
 * Builds the forum's category list from the service and appends one fixed extra category. It then
 * flags as not read every category whose last post is at or after the time ForoHelper reports it
 * was last read.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace BolsaSanidadCV.ViewModels
{
    public class ForoViewModel : ViewModelBase
    {
        private ObservableCollection<BolsaSanidadCV.Entity.Foro.Category> _categories { get; set; }

        public ObservableCollection<Category> Categories
        {
            get => _categories;
            set
            {
                if (_categories != value)
                {
                    _categories = value;
                    OnPropertyChanged("Categories");
                }
            }
        }

        private ForoService _foroService;

        public ForoViewModel()
        {
            _foroService = new ForoService();
        }

        /// <summary>
        /// Carga con estilo NOT READ si se ha accedido a los posts de ese foro o no
        /// </summary>
        public async Task CargarForo()
        {
            var categories = await _foroService.GetCategoriesLastDateTimePostCreated();

            // Added after the service call, so this extra entry always sits last in the list; it
            // is built with only a name.
            var categoriaPuntosLlamamiento = new Category
            {
                Name = "Puntos llamamiento actuales",
            };
            categories.Add(categoriaPuntosLlamamiento);
            this.Categories = new ObservableCollection<Category>(categories);

            foreach (var category in this.Categories)
            {
                // The comparison is inclusive: a post created at exactly the last-read time still
                // marks the category as not read.
                if (ForoHelper.GetLastDateTimeReadCategory(category.Name) <= category.LastPostCreated)
                {
                    category.NotRead = true;
                }
            }
        }
    }
}
