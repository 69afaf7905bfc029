/*
 * Lets the user filter stored call-up scores by category and department. The constructor fills
 * both pickers with the display values of the constant lists. CargarDatos maps the two selected
 * texts back to their keys and replaces PuntosLlamamiento with what the data source returns for
 * that department and category.
 */
using BolsaSanidadCV.DataSource;
using BolsaSanidadCV.Entity;
using BolsaSanidadCValenciana.Constantes;
using BolsaSanidadCValenciana.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BolsaSanidadCV.ViewModels
{
    public class ListadoPuntosLlamamientoViewModel : ViewModelBase
    {
        private ObservableCollection<string> _categorias { get; set; }
        private ObservableCollection<string> _departamentos { get; set; }

        /// <summary>
        /// Starts as an empty collection, so bindings have a list before the first CargarDatos
        /// call.
        /// </summary>
        private ObservableCollection<BolsaSanidadCV.Entity.PuntosLlamamiento> _PuntosLlamamiento = new ObservableCollection<Entity.PuntosLlamamiento>();

        /// <summary>
        /// Unlike the list properties, these setters notify on every assignment, even when the
        /// value is the same.
        /// </summary>
        public string CategoriaSelected
        {
            get { return _categoriaSelected; }
            set
            {
                _categoriaSelected = value;
                OnPropertyChanged("CategoriaSelected");
            }
        }

        public string DepartamentoSelected
        {
            get { return _departamentoSelected; }
            set
            {
                _departamentoSelected = value;
                OnPropertyChanged("DepartamentoSelected");
            }
        }

        public ObservableCollection<Entity.PuntosLlamamiento> PuntosLlamamiento
        {
            get => _PuntosLlamamiento;
            set
            {
                if (_PuntosLlamamiento != value)
                {
                    _PuntosLlamamiento = value;
                    OnPropertyChanged("PuntosLlamamiento");
                }
            }
        }

        private PuntosLlamamientoDataSource _puntosLlamamientoDataSource;
        private string _categoriaSelected;
        private string _departamentoSelected;

        public ObservableCollection<string> Categorias
        {
            get => _categorias;
            set
            {
                if (_categorias != value)
                {
                    _categorias = value;
                    OnPropertyChanged("Categorias");
                }
            }
        }

        public ObservableCollection<string> Departamentos
        {
            get => _departamentos;
            set
            {
                if (_departamentos != value)
                {
                    _departamentos = value;
                    OnPropertyChanged("Departamentos");
                }
            }
        }

        public ListadoPuntosLlamamientoViewModel()
        {
            // The data source is created once and reused by every CargarDatos call.
            _puntosLlamamientoDataSource = new PuntosLlamamientoDataSource();
            CargarCategorias();
            CargarDepartamentos();
        }

        public void CargarCategorias()
        {
            // Only display texts go to the picker; CargarDatos recovers each key by matching this
            // text, so the picker values must be exactly the constants' values.
            var categorias = CategoriasConstantes.Get().Select(x => x.Value).ToList();
            this.Categorias = new ObservableCollection<string>(categorias);
        }

        public void CargarDepartamentos()
        {
            var departamentos = DepartamentosConstantes.Get().Select(x => x.Value).ToList();
            this.Departamentos = new ObservableCollection<string>(departamentos);
        }

        public async Task CargarDatos()
        {
            // Finds the first constant entry whose display value equals the selection and takes
            // its key.
            var categoria = CategoriasConstantes.Get().FirstOrDefault(x => x.Value.Equals(CategoriaSelected)).Key;
            var departamento = DepartamentosConstantes.Get().FirstOrDefault(x => x.Value.Equals(DepartamentoSelected)).Key;

            // Note the argument order: department first, then category.
            var puntosLlamamiento = await _puntosLlamamientoDataSource.Get(departamento, categoria);

            // A new collection is assigned rather than the old one refilled, so the setter sees a
            // different instance and notifies the view.
            this.PuntosLlamamiento = new ObservableCollection<Entity.PuntosLlamamiento>(puntosLlamamiento);
        }
    }
}
