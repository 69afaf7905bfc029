/*
 * Builds the user's personal record from a search the user runs and a name they pick from the
 * results. The search button sends the typed surnames and name to the view model, whose grouped
 * results fill the list. On confirm, the flat result rows for the chosen name are grouped by
 * category code. Each group becomes one position with its departments and score breakdown, added
 * to the record already stored under "fichaPersonal". The record is saved back to the app
 * properties and the root page opens modally.
 */
using BolsaSanidadCV.Entity;
using Newtonsoft.Json;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCValenciana.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using BolsaSanidadCValenciana.Views.MasterDetailPage;
using BolsaSanidadCValenciana.Modals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BolsaSanidadCValenciana.Constantes;

namespace BolsaSanidadCV.Views
{
    public partial class SeleccionarUsuarioPage : ContentPage
    {
        /// <summary>
        /// Holds the typed search fields, the grouped list items and the flat rows that confirm
        /// reads back.
        /// </summary>
        private SeleccionarUsuarioViewModel _viewModel;

        public SeleccionarUsuarioPage()
        {
            InitializeComponent();
            this.Title = " BUSCAR USUARIO";
        }

        /// <summary>
        /// Runs on every appearance, so each return to the page builds a fresh view model and
        /// binding context, dropping earlier input and results, and shows the notice again.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel = new SeleccionarUsuarioViewModel();
            this.BindingContext = _viewModel;
            await DisplayAlert("Atención", "Este formulario es provisional hasta que el apartado de búsqueda por DNI de la GVA funcione.", "Ok");
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // The first surname is the only required field; the second surname and name may stay
            // empty.
            if (string.IsNullOrEmpty(_viewModel.Apellido1))
            {
                await DisplayAlert("Atención", "El campo 1º Apellido es obligatorio", "Ok");
                return;
            }
            // The loading popup covers the whole awaited search and is hidden once it completes.
            DependencyService.Get<IModalPopup>().Show("Cargando..");
            await _viewModel.BuscarUsuarios();
            DependencyService.Get<IModalPopup>().Hidden();
        }

        public async void OnConfirmarClicked(object sender, EventArgs e)
        {
            // Confirming needs a selected list entry, because everything below is built from it.
            if (lstCategoriasDepartamentos.SelectedItem == null)
            {
                await DisplayAlert("Atención", "Tienes que seleccionar tu usuario para continuar", "Ok");
                return;
            }
            // Starts from the record already stored under "fichaPersonal", so that key must exist;
            // the dictionary indexer throws when it is absent.
            FichaPersonal ficha = JsonConvert.DeserializeObject<FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());
            var usuarioAgrupadoSelected = (UsuarioCategoriaDepartamentoPuntosAgrupados)lstCategoriasDepartamentos.SelectedItem;
            // The list shows grouped entries, so the flat rows behind the selection are found
            // again by matching the full-name text.
            IEnumerable<UsuarioCategoriaDepartamentoPuntos> usuariosFiltrados = _viewModel.UsuariosFiltrados.Where(x => x.NombreCompleto == usuarioAgrupadoSelected.NombreCompleto);
            ficha.NombreCompleto = usuarioAgrupadoSelected.NombreCompleto;
            // Each category code yields one new position, appended to any positions the stored
            // record already holds.
            foreach (var items in usuariosFiltrados.GroupBy(x => x.CodCategoria))
            {
                Puesto puesto = new Puesto();
                ficha.Puestos.Add(puesto);
                foreach (var departamentoCategoria in items)
                {
                    // These are overwritten for every row in the group, so the position keeps the
                    // category and shift of the group's last row.
                    puesto.Categoria = departamentoCategoria.Categoria;
                    puesto.Turno = departamentoCategoria.Turno;
                    Departamento departamento = new Departamento();
                    departamento.Categoria = departamentoCategoria.Categoria;
                    // The department entry is found by value, and its key becomes the department's
                    // Puesto.
                    var departamentoSelected = DepartamentosConstantes.Get().FirstOrDefault(x => x.Value == departamentoCategoria.Departamento);
                    departamento.Puesto = departamentoSelected.Key;
                    // The list position is paired with a fixed text; a position of 12 gives
                    // "12/dato no disponible".
                    departamento.Total = departamentoCategoria.Posicion.ToString() + "/dato no disponible";
                    puesto.Departamentos.Add(departamento);
                    // The breakdown comes only from the group's first row, because later rows see
                    // a non-empty list. One category found in three departments gives three
                    // departments and nine breakdown entries: A, A1, A2, B, B1, B2, C, D and
                    // Total.
                    if (puesto.Baremaciones.Count == 0)
                    {
                        Baremacion baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado A";
                        baremacion.Valor = departamentoCategoria.ApartadoA.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado A1";
                        baremacion.Valor = departamentoCategoria.ApartadoA1.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado A2";
                        baremacion.Valor = departamentoCategoria.ApartadoA2.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado B";
                        baremacion.Valor = departamentoCategoria.ApartadoB.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado B1";
                        baremacion.Valor = departamentoCategoria.ApartadoB1.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado B2";
                        baremacion.Valor = departamentoCategoria.ApartadoB2.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado C";
                        baremacion.Valor = departamentoCategoria.ApartadoC.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Apartado D";
                        baremacion.Valor = departamentoCategoria.ApartadoD.ToString();
                        puesto.Baremaciones.Add(baremacion);
                        baremacion = new Baremacion();
                        baremacion.Categoria = departamentoCategoria.Categoria;
                        baremacion.Texto = "Total";
                        baremacion.Valor = departamentoCategoria.PuntosTotales.ToString();
                        puesto.Baremaciones.Add(baremacion);
                    }
                }
            }
            // The record is serialised back to the same key and saved to storage before the root
            // page opens. The root page is pushed modally, so it sits above this page.
            Application.Current.Properties["fichaPersonal"] = JsonConvert.SerializeObject(ficha);
            await Application.Current.SavePropertiesAsync();
            await Navigation.PushModalAsync(new RootPage());
        }
    }
}
