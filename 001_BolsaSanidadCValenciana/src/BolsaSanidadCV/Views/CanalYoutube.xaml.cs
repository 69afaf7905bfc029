/*
 * Lists tutorial videos fetched when the page appears. Each one gets a bold title, an embedded web
 * view and a button that opens the video in the system browser. Once the list is built, an ad is
 * requested and shown when AdManager raises AdLoaded.
 */
using BolsaSanidadCV.Entity;
using BolsaSanidadCVXamarin.Ad;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BolsaSanidadCValenciana.Analytics;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CanalYoutube : ContentPage
    {
        public CanalYoutube()
        {
            InitializeComponent();
            Title = " TUTORIALES";

            layoutVideos.Children.Clear();

            DependencyService.Get<IAnalyticsService>().LogEvent("CanalYoutube");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Controls are added only after the fetch completes. An empty array leaves the layout
            // empty but still requests the ad.
            Video[] videos = await Scraper.VideosScraper.GetVideos();
            // A page that appears again shows the fetched videos once, not after the earlier ones.
            layoutVideos.Children.Clear();
            foreach (var item in videos)
            {
                Label label = new Label
                {
                    Text = item.Titulo,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                layoutVideos.Children.Add(label);

                WebView webView = new WebView
                {
                    HeightRequest = 200,
                    WidthRequest = 150,
                    Source = item.Source
                };

                layoutVideos.Children.Add(webView);

                Button boton = new Button()
                {
                    Text = "Abrir en Youtube",
                    BackgroundColor = Color.FromHex("#E8A93A"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 20)
                };

                // Each handler captures its own item, since a foreach variable is fresh per
                // iteration, so every button opens its own video.
                boton.Clicked += async (o, i) =>
                {
                    await Browser.OpenAsync(item.Source);
                };

                layoutVideos.Children.Add(boton);
            }

            AdManager.Reset();
            AdManager.Instance.LoadAds();
            AdManager.Instance.AdLoaded += async (sender, e) =>
            {
                await AdManager.Instance.ShowAd("CanalYoutube");
            };
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so this page cannot be left that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
