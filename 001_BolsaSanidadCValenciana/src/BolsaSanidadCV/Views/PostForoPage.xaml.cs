/*
 * Shows the questions of one forum category and handles posting, liking, copying and deleting
 * them, with every data operation going through the PostForoViewModel bound as the page's
 * BindingContext. When the page appears it loads the posts, starts an interstitial ad whose load
 * events close the loading popup, and can scroll to one post given by row key. A featured post is
 * published only from the rewarded-ad callback, so Button_Clicked and Current_OnUserEarnedReward
 * share the editor text as the pending question. After a post is sent, the device subscribes to a
 * messaging topic derived from the question's text.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCV.DataSource;
using BolsaSanidadCV.Entity.Foro;
using Xamarin.Essentials;
using System.Collections.Concurrent;
using System.Threading;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCValenciana.Modals;
using System.Threading.Tasks;
using BolsaSanidadCV.FirebaseService;
using BolsaSanidadCValenciana.Views.MasterDetailPage;
using BolsaSanidadCVXamarin.Ad;
using MarcTron.Plugin;
using MarcTron.Plugin.Extra;
using System.Collections.Generic;
using BolsaSanidadCValenciana.Analytics;
using System.Linq;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostForoPage : ContentPage
    {
        PostForoViewModel _postForoViewModel;

        readonly String _category;

        /// <summary>
        /// Row key of the post to scroll to after loading; it is set only by the second constructor
        /// and stays null otherwise, so the scroll step is skipped.
        /// </summary>
        readonly String _rowKeyPost;

        public PostForoPage(String category)
        {
            InitializeComponent();

            _category = category;

            Title = " " + category;

            _postForoViewModel = new PostForoViewModel(category);
            BindingContext = _postForoViewModel;

            DependencyService.Get<IAnalyticsService>().LogEvent("Posts", new Dictionary<string, string> { { "Category", _category } });

        }

        public PostForoPage(String category, string rowKeyPost)
        {
            InitializeComponent();

            _category = category;

            Title = " " + category;

            _rowKeyPost = rowKeyPost;

           _postForoViewModel = new PostForoViewModel(category);
            BindingContext = _postForoViewModel;

            DependencyService.Get<IAnalyticsService>().LogEvent("Posts", new Dictionary<string, string> { { "Category", _category } });
        }

        /// <summary>
        /// The loading popup is not hidden on the normal path here; it closes only when the ad
        /// manager raises AdLoaded or AdLoadedError, or when an exception reaches the catch block.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                DependencyService.Get<IModalPopup>().Show("Cargando..");

                await _postForoViewModel.LoadPosts();

                AdManager.Reset();
                AdManager.Instance.LoadAds();
                AdManager.Instance.AdLoaded += async (object sender, EventArgs e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                    await AdManager.Instance.ShowAd("Posts");
                };
                AdManager.Instance.AdLoadedError += (object sender, EventArgs e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                };

                // Waits half a second off the UI thread before scrolling, giving the list time to
                // render the newly loaded items.
                await Task.Run(() => { Thread.Sleep(500); });

                if (!String.IsNullOrEmpty(_rowKeyPost))
                {
                    var post = _postForoViewModel.Posts.FirstOrDefault(x => x.RowKey == _rowKeyPost);
                    lstPosts.ScrollTo(post, ScrollToPosition.MakeVisible, true);
                }
            }
            catch 
            {
                DependencyService.Get<IModalPopup>().Hidden();

                await DisplayAlert("Error", "Se ha producido al cargar las preguntas", "Ok");
            }

        }

        public async void OnPostTapped(object sender, ItemTappedEventArgs args)
        {
            Post post = (args.Item as Post);
            await Navigation.PushAsync(new ReplyForoPage(post));
        }

        /// <summary>
        /// Empty text returns before any dialog. A "No" answer posts straight away; a "Sí" answer
        /// first checks the featured limit and then requests a rewarded ad, and the actual post
        /// happens later in Current_OnUserEarnedReward.
        /// </summary>
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(txtPost.Text))
                    return;

                // Kept in a local because the normal path clears the editor before the topic
                // subscription below needs the text.
                String postText = txtPost.Text;

                if (await DisplayAlert("Atención", "¿Quieres que tu pregunta sea DESTACADA?(Se quedará en las 3 primeras posiciones durante 24h)", "Sí", "No"))
                {
                    List<Post> postsDestacados = await _postForoViewModel.GetPostsPremium();
                    // At most three featured questions may exist at once. The wait shown is the
                    // last returned featured post's publish time plus 24 hours minus now:
                    // published at 10:00 and checked at 20:30 gives 13 hours and 30 minutes.
                    if (postsDestacados.Count() >= 3)
                    {
#pragma warning disable CS0618 // Type or member is obsolete
                        var time = (postsDestacados.LastOrDefault().PublishDate.ToLocalTime().AddHours(24)).Subtract(DateTime.Now.ToLocalTime());
#pragma warning restore CS0618 // Type or member is obsolete
                        await DisplayAlert("Atención", "Ya existen 3 preguntas destacadas, deberás esperar al menos " + time.Hours.ToString() + " horas y " + time.Minutes.ToString() + " minutos.", "Ok");
                        return;
                    }

                    // Ad

                    // As with the reward handler below, one subscription however many presses.
                    CrossMTAdmob.Current.OnRewardedLoaded -= Current_OnRewardedLoaded;
                    CrossMTAdmob.Current.OnRewardedLoaded += Current_OnRewardedLoaded;

                    // Removing before adding keeps exactly one subscription of the reward handler,
                    // however many times the button is pressed.
                    CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
                    CrossMTAdmob.Current.OnUserEarnedReward += Current_OnUserEarnedReward;

                    CrossMTAdmob.Current.LoadRewarded("ca-app-pub-0000000000000000/0000000000");

                }
                else
                {
                    DependencyService.Get<IModalPopup>().Show("Publicando..");
                    await _postForoViewModel.Post(txtPost.Text);
                    txtPost.Text = String.Empty;
                    DependencyService.Get<IModalPopup>().Hidden();
                }

                // The topic name is the question text with the characters disallowed in table keys
                // replaced by "x", then compressed. On the featured path this runs as soon as the
                // ad is requested, before the question is published.
                DependencyService.Get<IMessaging>().Subscribe(StringCompression.Compress(Post.DisallowedCharsInTableKeys.Replace(postText, "x")));

                DependencyService.Get<IAnalyticsService>().LogEvent("PublicarPost");
            }
            catch 
            {
                DependencyService.Get<IModalPopup>().Hidden();

                await DisplayAlert("Error", "Se ha producido un error al publicar la pregunta", "Ok");
            }

        }

        private void Current_OnRewardedLoaded(object sender, EventArgs e)
        {
            CrossMTAdmob.Current.ShowRewarded();
            CrossMTAdmob.Current.OnRewardedLoaded -= Current_OnRewardedLoaded;
        }

        /// <summary>
        /// Publishes the editor's current text as a featured question once the user earns the
        /// reward, then unsubscribes so a later reward cannot post again. A failure is shown, and
        /// unsubscribes too.
        /// </summary>
        private async void Current_OnUserEarnedReward(object sender, MTEventArgs e)
        {
            try
            {
                await _postForoViewModel.PostPremium(txtPost.Text);

                DependencyService.Get<IModalPopup>().Hidden();
                txtPost.Text = String.Empty;


                CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
            }
            catch 
            {
                CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
                DependencyService.Get<IModalPopup>().Hidden();

                await DisplayAlert("Error", "Se ha producido un error al publicar la pregunta", "Ok");
            }
        }


        async void BtnAtras_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new RootPage(typeof(ForoPage)));
        }

        /// <summary>
        /// Returning true stops the default back navigation; the forum root page is pushed modally
        /// instead, the same as the back button handler.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PushModalAsync(new RootPage(typeof(ForoPage)));
            return true;
        }

        /// <summary>
        /// Forum admins may delete any post and skip the author check; everyone else may delete
        /// only posts whose author matches their username, compared case-insensitively. After a
        /// deletion the list is reloaded from the view model.
        /// </summary>
        private async void DeletePost_Clicked(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            Post post = mi.CommandParameter as Post;

            try
            {
                String userName = UsernameHelper.GetUsername();

                ForoUserDataSource userDataSource = new ForoUserDataSource();

                // The user record is looked up by the upper-cased username; a missing record is
                // treated as a non-admin.
                Entity.Foro.User user = await userDataSource.GetUser(userName.ToUpper());

                if(user != null && user.IsAdminForo)
                {
                    DependencyService.Get<IModalPopup>().Show("Eliminando..");
                    await _postForoViewModel.RemovePost(post);
                    await _postForoViewModel.LoadPosts();
                    DependencyService.Get<IModalPopup>().Hidden();

                    return;
                }


                if (userName.ToLower() != post.User.ToLower())
                {
                    await DisplayAlert("Información", "No puedes eliminar la pregunta porque no eres el autor/a", "Ok");
                    return;
                }
            
                DependencyService.Get<IModalPopup>().Show("Eliminando..");
                await _postForoViewModel.RemovePost(post);
                await _postForoViewModel.LoadPosts();
                DependencyService.Get<IModalPopup>().Hidden();
            }
            catch
            {
                // A failed removal or reload hides the popup and tells the user.
                DependencyService.Get<IModalPopup>().Hidden();

                await DisplayAlert("Error", "Se ha producido un error al eliminar la pregunta", "Ok");
            }
        }

        private async void CopyPost_Clicked(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            Post post = mi.CommandParameter as Post;

            await Clipboard.SetTextAsync(post.Title);
        }

        /// <summary>
        /// The popup is hidden in both the success and the catch path, so a failed like leaves the
        /// page usable without showing an error.
        /// </summary>
        async private void BtnMeGusta_Clicked(object sender, EventArgs e)
        {

            try
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("MeGustaPost");

                Button button = (Button)sender;
                Post post = button.CommandParameter as Post;

                DependencyService.Get<IModalPopup>().Show("Cargando..");

                await _postForoViewModel.MeGusta(post);

                DependencyService.Get<IModalPopup>().Hidden();
            }
            catch
            {
                DependencyService.Get<IModalPopup>().Hidden();
            }
        }

        /// <summary>
        /// While the editor has focus the list no longer expands into spare space; losing focus
        /// restores FillAndExpand.
        /// </summary>
        private void txtPost_Focused(object sender, FocusEventArgs e)
        {
            lstPosts.VerticalOptions = LayoutOptions.Fill;
        }

        private void txtPost_Unfocused(object sender, FocusEventArgs e)
        {
            lstPosts.VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
