/*
 * Shows the forum's categories from a view model in a list and routes each tap to the matching
 * page. Each time the page appears, it awaits the forum load and then starts loading an ad, with a
 * loading popup that is hidden only when the ad manager reports a loaded ad or a load error. Most
 * categories open their posts page. The call-up points entry opens a modal page instead. A toolbar
 * item shows a fixed help note, and the back button is swallowed.
 */
using System;
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Views.MasterDetailPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForoPage : ContentPage
    {
        private readonly ForoViewModel _foroViewModel;

        public ForoPage()
        {
            InitializeComponent();

            Title = " FORO";

            _foroViewModel = new ForoViewModel();

            // The XAML list binds its rows to the Categories property of this view model.
            BindingContext = _foroViewModel;
            
            DependencyService.Get<IAnalyticsService>().LogEvent("Foro");

            ToolbarItem tbi = new ToolbarItem { Text = "Ayuda", Order = ToolbarItemOrder.Secondary, Priority = 0 };
            tbi.Clicked += OnAyudaClicked;
            ToolbarItems.Add(tbi);
            ToolbarItem miForo = new ToolbarItem { Text = "Mi foro", Order = ToolbarItemOrder.Secondary, Priority = 1 };
            miForo.Clicked += BtnMiForo_Clicked;
            ToolbarItems.Add(miForo);
            ToolbarItem miPerfil = new ToolbarItem { Text = "Mi perfil", Order = ToolbarItemOrder.Secondary, Priority = 2 };
            miPerfil.Clicked += BtnMiPerfil_Clicked;
            ToolbarItems.Add(miPerfil);
              
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The popup stays up across the awaited forum load and the ad load. Either ad event
            // handler below closes it.
            DependencyService.Get<IModalPopup>().Show("Cargando..");
            await _foroViewModel.CargarForo();

            AdManager.Reset();
            AdManager.Instance.LoadAds();
            AdManager.Instance.AdLoaded += async (object sender, EventArgs e) =>
            {
                DependencyService.Get<IModalPopup>().Hidden();
                await AdManager.Instance.ShowAd("Foro");
            };
            AdManager.Instance.AdLoadedError += (object sender, EventArgs e) =>
            {
                DependencyService.Get<IModalPopup>().Hidden();
            };
        }


        public async void OnCategoryTapped(object sender, ItemTappedEventArgs args)
        {
            Category cat = args.Item as Category;

            // Routing depends on an exact, case-sensitive match of this display name.
            if (cat.Name != "Puntos llamamiento actuales")
            {
                // Stores a date-time under the category name before its posts page is pushed.
                ForoHelper.AddDateTimeCategoriaForo(cat.Name);
                await Navigation.PushAsync(new PostForoPage(cat.Name));
            }
            else
                await Navigation.PushModalAsync(new RootPage(typeof(ListadoPuntosLlamamientoPage)));
        }

        async void BtnMiForo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MiForoPage());
        }

        async void BtnMiPerfil_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MiPerfilPage());
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            // The scoring and level text is fixed here and does not come from the view model.
            await DisplayAlert("Información", "PUNTUACIÓN\nPor cada pregunta realizada 2 puntos\nPor cada respuesta escrita 3 puntos\nPor cada respuesta aceptada 10 puntos\nNIVELES\nNivel 1\nPuntos entre 1 y 24\nNivel 2\nPuntos entre 25 y 99\nNivel 3\nPuntos entre 100 y 249\nNivel 4\nPuntos entre 250 y 449\nNivel 5\nPuntos entre 500 y 999\n", "Ok");
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays open.
            return true;
        }
    }
}
