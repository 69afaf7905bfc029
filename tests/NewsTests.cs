/*
 * Exercises the news, notification, video and information screens against the replacement site,
 * either by driving view models directly or by showing pages in the host and reading their
 * controls. The news test logs in first because replies and likes are signed with the user. The
 * other tests start the app without a stored file.
 */
using System;
using System.Linq;
using BolsaSanidadCV.Start;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCV.Views;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCValenciana.Views;
using Xamarin.Forms;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    /// <summary>News, notifications, videos and the information pages.</summary>
    public class NewsTests : AppTest
    {
        [Fact]
        public void NewsCountTheirRepliesAndAReplyCanBeAddedAndLiked()
        {
            LogIn();
            var noticias = new NoticiasViewModel();
            noticias.CargarDatos().Wait();
            Assert.Equal(2, noticias.Noticias.Count);
            var noticia = noticias.Noticias[0];
            // The reply count is taken before replying so that the later reload can be checked for
            // exactly one more.
            int replies = noticia.NumReplies;

            var detalle = new DetalleNoticiaViewModel(noticia);
            // A fresh GUID makes the message unique, so Single finds this run's reply even if
            // earlier runs left replies on the same news item.
            string message = "Gracias " + Guid.NewGuid();
            detalle.Reply(message).Wait();
            detalle.LoadReplies().Wait();
            var reply = detalle.Replies.Single(r => r.Message == message);
            Assert.StartsWith("GARCIA_", reply.User);
            // The log is captured just before the like, so the search finds only the notification
            // the like sends.
            var logs = CaptureLog();
            detalle.MeGusta(reply).Wait();
            Assert.Equal(1, detalle.Replies.Single(r => r.Message == message).MeGusta);
            Assert.Contains(logs, l => l.StartsWith("send to ") && l.Contains("ha dado me gusta a la respuesta"));

            noticias.CargarDatos().Wait();
            Assert.Equal(replies + 1, noticias.Noticias.Single(n => n.Titulo == noticia.Titulo).NumReplies);
        }

        [Fact]
        public void NotificationsComeFromTheFeed()
        {
            Host.Start(null);
            var vm = new NotificacionesViewModel();
            vm.CargarDatos().Wait();
            Assert.Equal("Nueva edición provisional publicada", vm.Notificaciones[0].Titulo);
        }

        [Fact]
        public void VideosPageListsEachVideoWithItsButton()
        {
            Host.Start(null);
            var page = (CanalYoutube)Host.Show(new CanalYoutube());
            var layout = page.FindByName<StackLayout>("layoutVideos");
            // Videos are added asynchronously, so the wait is for six children; the assertions
            // then expect two title labels and two buttons among them.
            WaitUntil(() => layout.Children.Count >= 6);
            Assert.Equal(new[] { "Cómo consultar tu ficha personal", "Cómo funcionan los puntos de corte" },
                layout.Children.OfType<Label>().Select(l => l.Text));
            Assert.Equal("https://video.example/ficha-personal", ((UrlWebViewSource)layout.Children.OfType<WebView>().First().Source).Url);
            Assert.Equal(2, layout.Children.OfType<Button>().Count());
        }

        [Fact]
        public void InfoPageShowsTheLinksItsButtonsCopy()
        {
            Host.Start(null);
            var links = Host.Descendants(new InformacionPage()).OfType<Label>().Select(l => l.Text).Where(t => t != null && t.StartsWith("https://"));
            Assert.Equal(3, links.Count());
        }

        [Fact]
        public void WebOficialAsksBeforeGoingBackToLogin()
        {
            var app = Host.Start(null);
            var page = new NavegacionWebOficialPage();
            Assert.Equal("https://www.san.gva.es/es/web/recursos-humans/consultas", ((UrlWebViewSource)page.FindByName<WebView>("navegacionView").Source).Url);
            var logs = CaptureLog();
            Host.Show(page);
            // The page consumes the back press, returning true, and asks for confirmation instead
            // of leaving at once.
            Assert.True(page.SendBackButtonPressed());
            Assert.Contains("alert: Confirmar: Deseas salir de la navegación?", logs);
            // After the confirmation the app is back at the log-in page.
            Assert.IsType<BuscarDniPage>(app.MainPage);
        }
    }
}
