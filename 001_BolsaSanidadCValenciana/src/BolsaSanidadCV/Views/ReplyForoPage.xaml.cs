/*
 * Shows the replies of a forum post and lets the user publish, delete, copy and like replies, and
 * subscribe to or unsubscribe from the post's notifications. The post arrives directly through one
 * of the first two constructors. Alternatively, it arrives from a notification as an encoded
 * title, which OnAppearing resolves through ForoService before building the view model.
 * OnAppearing then loads the replies and requests ads, and the loading popup is hidden when an ad
 * loads or fails. The notification topic for a post is its title with disallowed key characters
 * replaced by "x", then compressed; every subscribe, unsubscribe and send call derives it the same
 * way.
 */
namespace BolsaSanidadCV.Views
{
    using BolsaSanidadCV.DataSource;
    using BolsaSanidadCV.Entity.Foro;
    using BolsaSanidadCV.FirebaseService;
    using BolsaSanidadCV.Helpers;
    using BolsaSanidadCV.Services;
    using BolsaSanidadCV.ViewModels;
    using BolsaSanidadCVXamarin.Ad;
    using BolsaSanidadCValenciana.Analytics;
    using BolsaSanidadCValenciana.Modals;
    using BolsaSanidadCValenciana.Views.MasterDetailPage;
    using System;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplyForoPage : ContentPage
    {
        /// <summary>
        /// Replaced with a new instance on every appearance, so handlers always act on the view
        /// model built for the current _post.
        /// </summary>
        ReplyForoViewModel _replyForoViewModel;
        Post _post;
        readonly ForoService _foroService;
        /// <summary>
        /// Stays false for the first and third constructors, so back navigation from those goes to
        /// PostForoPage.
        /// </summary>
        readonly bool _fromMiForo;
        /// <summary>
        /// Non-empty only through the notification constructor, and its presence is what makes
        /// OnAppearing fetch the post.
        /// </summary>
        readonly string _postTitleCodified;

        public ReplyForoPage(Post post)
        {
            InitializeComponent();
            // OnAppearing builds another view model for the same title, so this instance only
            // backs bindings until the page first appears.
            _replyForoViewModel = new ReplyForoViewModel(post.Title);
            BindingContext = _replyForoViewModel;
            _post = post;

            DependencyService.Get<IAnalyticsService>().LogEvent("Replies");
        }

        public ReplyForoPage(Post post, bool fromMiForo)
        {
            InitializeComponent();
            _replyForoViewModel = new ReplyForoViewModel(post.Title);
            BindingContext = _replyForoViewModel;
            _post = post;
            _fromMiForo = fromMiForo;

            DependencyService.Get<IAnalyticsService>().LogEvent("Replies");
        }

        /// <summary>
        /// Neither _post nor the view model is set here, so OnAppearing must fetch the post before
        /// anything reads _post.Title.
        /// </summary>
        public ReplyForoPage(string postTitleCodified)
        {
            InitializeComponent();
            _foroService = new ForoService();
            _postTitleCodified = postTitleCodified;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // If from a Notification
            if (!string.IsNullOrEmpty(_postTitleCodified))
            {
                // Runs on every appearance, not just the first, so the post is fetched again each
                // time the page returns to view.
                _post = await _foroService.GetPostByTitleCodified(_postTitleCodified);
            }

            _replyForoViewModel = new ReplyForoViewModel(_post.Title);
            BindingContext = _replyForoViewModel;

            try
            {
                // On success this popup stays open until AdLoaded or AdLoadedError fires; only the
                // catch block hides it directly.
                DependencyService.Get<IModalPopup>().Show("Cargando..");

                await _replyForoViewModel.LoadReplies();

                AdManager.Reset();

                AdManager.Instance.LoadAds();
                // The handlers are attached on each appearance after the ad manager is reset and
                // asked to load.
                AdManager.Instance.AdLoaded += async (sender, e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();

                    // Now we can show an interstitial
                    await AdManager.Instance.ShowAd("Replies");
                };

                AdManager.Instance.AdLoadedError += (sender, e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                };
            }
            catch (Exception ex)
            {
                DependencyService.Get<IModalPopup>().Hidden();
                await DisplayAlert("Error", "Se ha producido al cargar las respuestas", "Ok");
            }

            // The list takes whatever is left of 390 units after the reply area, e.g. a reply area
            // of 90 gives 300. Before the first layout pass Height is -1, which gives 391.
            lstReplies.HeightRequest = 390 - lblReplyLayout.Height;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Null or empty text returns before the popup is shown, so nothing needs hiding.
                if (string.IsNullOrEmpty(txtReply.Text))
                    return;

                DependencyService.Get<IModalPopup>().Show("Publicando..");

                // The reply is stored first and the list reloaded, so it shows the new reply
                // before the author is subscribed to the post's topic.
                await _replyForoViewModel.Reply(txtReply.Text);
                await _replyForoViewModel.LoadReplies();

                // Suscribirse al post
                DependencyService.Get<IMessaging>().Subscribe(StringCompression.Compress(Post.DisallowedCharsInTableKeys.Replace(_post.Title, "x")));

                // Sends to the same topic key used for subscribing, passing the current username
                // and the post's author along with the message.
                DependencyService.Get<IMessaging>()
                    .Send($"{UsernameHelper.GetUsername()} ha comentado en una publicación en la que has escrito.\n" +
                            $"Post: {_post.Title}", 
                        StringCompression.Compress(Post.DisallowedCharsInTableKeys.Replace(_post.Title, "x")), 
                        UsernameHelper.GetUsername(),
                        _post.User);

                // Cleared only on success; on failure the catch leaves the text so the user can
                // retry.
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

        private async void BtnDesuscribirse_Clicked(object sender, EventArgs e)
        {
            // The key must be derived exactly as in Subscribe, or the user would leave a different
            // topic than the one they joined.
            DependencyService.Get<IMessaging>().Unsubscribe(StringCompression.Compress(Post.DisallowedCharsInTableKeys.Replace(_post.Title, "x")));
            await DisplayAlert("Información", "Se ha desuscrito correctamente, ya no recibirá notificaciones", "Ok");

            // Analytics
            DependencyService.Get<IAnalyticsService>().LogEvent("Desuscribirse");
        }

        private async void BtnSuscribirse_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<IMessaging>().Subscribe(StringCompression.Compress(Post.DisallowedCharsInTableKeys.Replace(_post.Title, "x")));
            await DisplayAlert("Información", "Se ha suscrito correctamente, recibirá notificaciones cuando se publiquen respuestas", "Ok");

            // Analytics
            DependencyService.Get<IAnalyticsService>().LogEvent("Suscribirse");
        }

        /// <summary>
        /// Goes back by pushing a fresh RootPage modally rather than popping this page.
        /// </summary>
        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            /* Notificaciones desde el inicio de la app desde el apartado de pregunstas de mi foro */
            if (_fromMiForo)
            {
                await Navigation.PushModalAsync(new RootPage(typeof(MiForoPage)));
            }
            else
            {
                await Navigation.PushModalAsync(new RootPage(typeof(PostForoPage), _post.Category, _post.RowKey));
            }
        }

        /// <summary>
        /// Returning true suppresses the default back behaviour; the push is started but not
        /// awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_fromMiForo)
            {
                Navigation.PushModalAsync(new RootPage(typeof(MiForoPage)));
            }
            else
            {
                Navigation.PushModalAsync(new RootPage(typeof(PostForoPage), _post.Category, _post.RowKey));
            }

            return true;
        }

        /// <summary>
        /// Forum admins may delete any reply, while other users may only delete their own.
        /// </summary>
        async void DeleteReply_Clicked(System.Object sender, System.EventArgs e)
        {
            var menuItem = ((MenuItem)sender);

            var reply = menuItem.CommandParameter as Reply;

            var username = UsernameHelper.GetUsername();

            /* Comprobamos si el usuario es administrador del foro */
            var userDS = new ForoUserDataSource();

            // The user record is looked up by the upper-cased username, while the authorship check
            // below compares lower-cased names.
            var user = await userDS.GetUser(username.ToUpper());

            // A null user falls through to the authorship check, so an unknown user is treated as
            // a regular author.
            if (user != null && user.IsAdminForo)
            {
                DependencyService.Get<IModalPopup>().Show("Eliminando..");

                await _replyForoViewModel.RemoveReply(reply);
                await _replyForoViewModel.LoadReplies();

                DependencyService.Get<IModalPopup>().Hidden();

                return;
            }

            // Comprobamos que el usuario que elimina es el mismo que el que creó la respuesta
            if (username.ToLower() != reply.User.ToLower())
            {
                await DisplayAlert("Información", "No puedes eliminar la respuesta porque no eres el/la autor/a", "Ok");
                return;
            }

            DependencyService.Get<IModalPopup>().Show("Eliminando..");

            await _replyForoViewModel.RemoveReply(reply);
            await _replyForoViewModel.LoadReplies();

            DependencyService.Get<IModalPopup>().Hidden();
        }

        async void CopyReply_Clicked(object sender, System.EventArgs e)
        {
            var menuItem = ((MenuItem)sender);

            var reply = menuItem.CommandParameter as Reply;

            // Copies only the reply's message text, not its author.
            await Clipboard.SetTextAsync(reply.Message);
        }

        async private void BtnMeGusta_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Analytics
                DependencyService.Get<IAnalyticsService>().LogEvent("MeGustaReply");

                // The liked reply comes from the button's CommandParameter, which is bound per
                // list item.
                var reply = ((Button)sender).CommandParameter as Reply;

                DependencyService.Get<IModalPopup>().Show("Cargando..");

                await _replyForoViewModel.MeGusta(reply);

                DependencyService.Get<IModalPopup>().Hidden();
            }
            catch
            {
                // A failed like only hides the popup; no message is shown.
                DependencyService.Get<IModalPopup>().Hidden();
            }
        }

        void txtReply_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Esto hace que al hacer focus en la respuesta 
            // la lista se suba y el editor no tape la respuesta
            lstReplies.VerticalOptions = LayoutOptions.Fill;
        }

        /// <summary>
        /// Restores the expanding layout that txtReply_Focused replaced with plain Fill.
        /// </summary>
        void txtReply_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Al quitar el focus de la respuesta la lista vuelve a ocupar todo el espacio
            lstReplies.VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
