/*
 * Shows the user's forum posts from one MiForoViewModel that is created in the constructor and set
 * as the binding context, so the list binds to its Posts. Each time the page appears, the posts
 * are reloaded behind a loading popup. Tapping a row opens a reply page for that post. Liking a
 * post goes through the view model, which also sends the message naming the post's author. Both back
 * actions open the forum root page modally.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiForoPage : ContentPage
    {

        /// <summary>
        /// Shared by OnAppearing and BtnMeGusta_Clicked, so both act on the same list the XAML
        /// shows.
        /// </summary>
        MiForoViewModel _miForoViewModel;

        public MiForoPage()
        {
            InitializeComponent();

            Title = " MI FORO";
            _miForoViewModel = new MiForoViewModel();
            BindingContext = _miForoViewModel;

            DependencyService.Get<BolsaSanidadCValenciana.Analytics.IAnalyticsService>().LogEvent("MiForo");

            var toolbarItem = new ToolbarItem
            {
                Text = "Ayuda",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0
            };
            toolbarItem.Clicked += OnAyudaClicked;

            ToolbarItems.Add(toolbarItem);
        }

        /// <summary>
        /// Runs on every appearance, so coming back from a reply page reloads the list. The popup
        /// is hidden on both the success and the error path.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                DependencyService.Get<BolsaSanidadCValenciana.Modals.IModalPopup>().Show("Cargando..");
                await _miForoViewModel.LoadPosts();
                DependencyService.Get<BolsaSanidadCValenciana.Modals.IModalPopup>().Hidden();
            }
            catch (Exception ex)
            {
                DependencyService.Get<BolsaSanidadCValenciana.Modals.IModalPopup>().Hidden();
                await DisplayAlert("Error", "Se ha producido al cargar las preguntas", "Ok");
            }

        }

        public async void OnPostTapped(object sender, ItemTappedEventArgs args)
        {
            var post = args.Item as Post;

            await Navigation.PushAsync(new ReplyForoPage(post));
        }

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage(typeof(ForoPage)));
        }

        /// <summary>
        /// Returning true marks the press as handled, so the page is not popped. The modal push is
        /// not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PushModalAsync(
                        new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage(typeof(ForoPage))
                    );

            return true;
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Información", "En este apartado encontrarás tanto las preguntas que has realizado como en las que has participado.", "Ok");
        }

        private async void BtnMeGusta_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<BolsaSanidadCValenciana.Analytics.IAnalyticsService>().LogEvent("MeGustaPost");

                var btn = (Button)sender;
                // The XAML sets CommandParameter to the row's own item, which identifies the liked
                // post.
                var post = btn.CommandParameter as Post;

                DependencyService.Get<BolsaSanidadCValenciana.Modals.IModalPopup>().Show("Cargando..");
                await _miForoViewModel.MeGusta(post);

                DependencyService.Get<BolsaSanidadCValenciana.Modals.IModalPopup>().Hidden();
            }
            catch
            {
                DependencyService.Get<BolsaSanidadCValenciana.Modals.IModalPopup>().Hidden();
            }
        }
    }
}
