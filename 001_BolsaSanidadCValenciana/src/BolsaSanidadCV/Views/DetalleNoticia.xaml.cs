/*
 * Shows one news item with its reply thread and keeps the view model as the single source for the
 * bound title, link and replies. The constructor binds a view model built from the item and picks
 * between showing the raw link or the open and share buttons. OnAppearing shows a loading popup,
 * loads replies and then starts an ad load whose handlers close that popup. Posting a reply saves
 * it, reloads the list, then subscribes to and sends a message on a topic derived from the title.
 * Both back paths push a new root page modally.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.FirebaseService;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Views;
using BolsaSanidadCValenciana.Views.MasterDetailPage;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalleNoticia : ContentPage
    {
        DetalleNoticiaViewModel _detalleNoticiaViewModel;
        private readonly Noticia _noticia;

        public DetalleNoticia(Noticia noticia)
        {
            InitializeComponent();

            _detalleNoticiaViewModel = new DetalleNoticiaViewModel(noticia);
            this.BindingContext = _detalleNoticiaViewModel;

            _noticia = noticia;

            // Open and share both pass the link on as a URI, so they are hidden when it is not
            // absolute; when it is, the plain label is hidden instead.
            if(!Uri.IsWellFormedUriString(_noticia.Enlace, UriKind.Absolute))
            {
                btnLeerNoticia.IsVisible = false;
                btnCompartir.IsVisible = false;
            }
            else
            {
                lblEnlace.IsVisible = false;
            }

            DependencyService.Get<IAnalyticsService>().LogEvent("NoticiaReplies");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // On success this popup stays up until the ad loads or fails, because only those
                // handlers or the catch block hide it.
                DependencyService.Get<IModalPopup>().Show("Cargando..");

                await _detalleNoticiaViewModel.LoadReplies();

                AdManager.Reset();
                AdManager.Instance.LoadAds();
                AdManager.Instance.AdLoaded += async (object sender, EventArgs e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                    await AdManager.Instance.ShowAd("NoticiasReplies");
                };
                AdManager.Instance.AdLoadedError += (object sender, EventArgs e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                };
            }
            catch
            {
                DependencyService.Get<IModalPopup>().Hidden();

                await DisplayAlert("Error", "Se ha producido al cargar las respuestas", "Ok");
            }

            // Runs after the try/catch, so it applies even when loading fails; a header measured
            // at 90 gives the list 390 - 90 = 300.
            lstReplies.HeightRequest = 390 - lblReplyLayout.Height;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Returns before the popup is shown, so nothing is left to hide.
                if (string.IsNullOrEmpty(txtReply.Text))
                    return;

                DependencyService.Get<IModalPopup>().Show("Publicando..");
                await _detalleNoticiaViewModel.Reply(txtReply.Text);

                await _detalleNoticiaViewModel.LoadReplies();

                // The topic is the title with disallowed key characters replaced by "x", then
                // compressed. Subscribing first puts this user on the same topic as earlier
                // commenters, so the message sent next and later replies reach them.
                DependencyService.Get<IMessaging>().Subscribe(StringCompression.Compress(Post.DisallowedCharsInTableKeys.Replace(_noticia.Titulo, "x")));
                DependencyService.Get<IMessaging>().Send($"{UsernameHelper.GetUsername()} ha comentado en una publicación en la que has escrito.\nPost: {_noticia.Titulo}", StringCompression.Compress(Post.DisallowedCharsInTableKeys.Replace(_noticia.Titulo, "x")), UsernameHelper.GetUsername(), "Admin");

                // Cleared only after every step succeeds, so the text stays in the editor after a
                // failure.
                txtReply.Text = string.Empty;
                DependencyService.Get<IModalPopup>().Hidden();
                DependencyService.Get<IAnalyticsService>().LogEvent("PublicarRespuesta");
            }
            catch
            {
                DependencyService.Get<IModalPopup>().Hidden();

                await DisplayAlert("Error", "Se ha producido un error al publicar la respuesta", "Ok");
            }
            
        }

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            // A fresh root page is pushed modally instead of popping this page.
            var noticiasPage = new RootPage(typeof(NoticiasPage)); 
            await Navigation.PushModalAsync(noticiasPage);
        }

        protected override bool OnBackButtonPressed()
        {
            var noticiasPage = new RootPage(typeof(NoticiasPage));
            // Returning true marks the hardware back press as handled, so the default back
            // navigation does not also run. The push is not awaited.
            Navigation.PushModalAsync(noticiasPage);
            return true;
        }

        private async void BtnMeGusta_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("MeGustaReply");
                // The template binds CommandParameter to the whole row item, so this yields the
                // tapped reply, or null if the cast fails.
                var noticiaReply = ((Button)sender).CommandParameter as NoticiaReply;

                DependencyService.Get<IModalPopup>().Show("Cargando..");
                await _detalleNoticiaViewModel.MeGusta(noticiaReply);
                DependencyService.Get<IModalPopup>().Hidden();
            }
            catch
            {
                // Failures only close the popup and show no alert.
                DependencyService.Get<IModalPopup>().Hidden();
            }
        }

        private async void Navigation_Clicked(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri(_noticia.Enlace));
        }

        private async void Compartir_Clicked(object sender, EventArgs e)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = _noticia.Enlace,
                Title = "Share Web Link"
            });
        }

        /// <summary>
        /// While typing, the list stops expanding into spare space, and unfocusing restores the
        /// XAML value.
        /// </summary>
        private void txtReply_Focused(object sender, FocusEventArgs e)
            => lstReplies.VerticalOptions = LayoutOptions.Fill;

        private void txtReply_Unfocused(object sender, FocusEventArgs e)
            => lstReplies.VerticalOptions = LayoutOptions.FillAndExpand;
    }
}
