/*
 * Drives the forum and call-point view models and pages against the replacement function API and
 * table storage. Results are checked through the models and through the lines the host logs, such
 * as "send to" and "subscribe:" lines, which carry a compressed post title. Storage keeps data
 * between tests, so tests create titles, names or positions with a GUID or random part, and
 * compare counts with values read first. Helpers open pages as a user would, through the side menu
 * and toolbar items, and return the page the host shows afterwards.
 */
using System;
using System.Linq;
using BolsaSanidadCV.DataSource;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.Start;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCV.Views;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    /// <summary>The forum and the call points, against the replacement function API and Azurite.</summary>
    public class ForumTests : AppTest
    {
        /// <summary>
        /// A nine-character prefix plus eight hex digits from a GUID gives a title that no earlier
        /// run left in storage. The search test relies on the last digits being unique.
        /// </summary>
        static string NewTitle() => "Pregunta " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>Opens the replies page of a new post by another user.</summary>
        static ReplyForoPage ShowReplyPage(string title)
        {
            // The post is created under a guest name rather than the logged-in user's, so replying
            // to it means replying to someone else.
            var service = new BolsaSanidadCV.Services.ForoService();
            service.CreatePost(title, "Invitado_7", "General").Wait();
            return (ReplyForoPage)Host.Show(new ReplyForoPage(service.GetPostByTitle(title).Result));
        }

        /// <summary>Opens Foro from the side menu, as the user does.</summary>
        static ForoPage OpenForo(out BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage root)
        {
            // After LogIn the main page is the master-detail root. Tapping row 0 of its menu is
            // asserted to show the forum page.
            root = (BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage)Xamarin.Forms.Application.Current.MainPage;
            ((BolsaSanidadCValenciana.Views.MasterDetailPage.MenuPage)root.Master).Menu.NotifyRowTapped(0, null);
            return Assert.IsType<ForoPage>(Host.ShownPage(root));
        }

        /// <summary>Taps a page's toolbar item and gives the page that is shown then.</summary>
        static Xamarin.Forms.Page TapToolbar(Xamarin.Forms.Page root, Xamarin.Forms.Page page, string text)
        {
            ((Xamarin.Forms.IMenuItemController)page.ToolbarItems.Single(t => t.Text == text)).Activate();
            // The page is read from the root after activation, so the result is whichever page the
            // toolbar item pushed.
            return Host.ShownPage(root);
        }

        [Fact]
        public void ForoMarksCategoriesWithPostsNotRead()
        {
            LogIn();
            var vm = new ForoViewModel();
            vm.CargarForo().Wait();
            Assert.True(vm.Categories.Single(c => c.Name == "General").NotRead);
            // Marking General as read now clears its not-read flag on the next load.
            ForoHelper.AddDateTimeCategoriaForo("General");
            vm.CargarForo().Wait();
            Assert.False(vm.Categories.Single(c => c.Name == "General").NotRead);
        }

        [Fact]
        public void PostsAreCreatedFeaturedSearchedLikedAndRemoved()
        {
            LogIn();
            var vm = new PostForoViewModel("ENFERMERA/O");
            string title = NewTitle(), premium = NewTitle();
            vm.Post(title).Wait();
            vm.PostPremium(premium).Wait();
            // The featured post is listed first, even though it was created after the plain one.
            Assert.Equal(premium, vm.Posts[0].Title);
            Assert.Contains(vm.GetPostsPremium().Result, p => p.Title == premium);
            // Substring(10) skips the nine-character prefix and the first hex digit. The search
            // therefore uses the last seven hex digits, which match only this title.
            vm.Search(title.Substring(10)).Wait();
            Assert.Equal(title, vm.Posts.Single().Title);
            var logs = CaptureLog();
            // Capture starts only here, so the notification asserted below comes from the like and
            // not from posting.
            vm.MeGusta(vm.Posts[0]).Wait();
            Assert.Equal(1, vm.Posts[0].MeGusta);
            // The notification topic is the compressed title. StartsWith allows for the message
            // text that follows it.
            Assert.Contains(logs, l => l.StartsWith("send to " + StringCompression.Compress(title)));
            vm.RemovePost(vm.Posts[0]).Wait();
            Assert.DoesNotContain(vm.Posts, p => p.Title == title);
        }

        [Fact]
        public void FeaturedPostIsPublishedOnceTheRewardedAdIsWatched()
        {
            LogIn();
            string title = NewTitle();
            var page = (PostForoPage)Host.Show(new PostForoPage("General"));
            ((Xamarin.Forms.Editor)page.FindByName("txtPost")).Text = title;
            var logs = CaptureLog();
            // Every alert from here on is answered yes, so the send goes ahead as a featured post.
            Host.AlertAnswer = true;
            Host.Tap(page, "send");
            var service = new BolsaSanidadCV.Services.ForoService();
            // The post may be stored after the tap returns, so the test polls the service until it
            // appears.
            WaitUntil(() => service.GetPostByTitle(title).Result != null);
            var post = service.GetPostByTitle(title).Result;
            Assert.True(post.Importante);
            Assert.Contains("subscribe: " + StringCompression.Compress(title), logs);
            // Deletes this test's post from the shared storage.
            service.RemovePost(title).Wait();
        }

        [Fact]
        public void ReplyFromThePageNotifiesThePostsAuthor()
        {
            LogIn();
            string title = NewTitle();
            var page = ShowReplyPage(title);
            ((Xamarin.Forms.Editor)page.FindByName("txtReply")).Text = "Yo también";
            var logs = CaptureLog();
            Host.Tap(page, "send");
            // The author is notified on the post's compressed-title topic with the replier's user
            // name. Only the start of the line is fixed.
            string sent = "send to " + StringCompression.Compress(title) + ": " + UsernameHelper.GetUsername() + " ha comentado";
            WaitUntil(() => logs.Any(l => l.StartsWith(sent)));
            Assert.Contains(logs, l => l.StartsWith(sent));
            // The reply's text is also checked in storage, read back by the post's title.
            Assert.Equal("Yo también", new BolsaSanidadCV.Services.ForoService().GetRepliesByPost(title).Result.Single().Message);
        }

        [Fact]
        public void ForoToolbarOpensMiForoAndMiPerfil()
        {
            LogIn();
            var foro = OpenForo(out var root);
            // Both items are tapped on the same forum page, and TapToolbar reads the page shown
            // after each tap.
            Assert.IsType<MiForoPage>(TapToolbar(root, foro, "Mi foro"));
            Assert.IsType<MiPerfilPage>(TapToolbar(root, foro, "Mi perfil"));
        }

        [Fact]
        public void MiForoLikeShowsTheNewCountAndNotifiesTheAuthorOnce()
        {
            LogIn();
            string title = NewTitle();
            new PostForoViewModel("General").Post(title).Wait();
            var foro = OpenForo(out var root);
            var page = (MiForoPage)Host.Show(TapToolbar(root, foro, "Mi foro"));
            var list = (Xamarin.Forms.ListView)page.FindByName("lstPosts");
            // Finds the cell again on each call, so the polling below reads the button text from
            // the current templated items.
            Xamarin.Forms.Button LikeButton() => Host.Descendants(((Xamarin.Forms.ViewCell)list.TemplatedItems
                .Single(c => ((Entity.Foro.Post)c.BindingContext).Title == title)).View).OfType<Xamarin.Forms.Button>().Single();
            // The list fills after the page is shown, so the test waits for the post's cell before
            // tapping.
            WaitUntil(() => list.TemplatedItems.Any(c => ((Entity.Foro.Post)c.BindingContext).Title == title));
            var logs = CaptureLog();
            ((Xamarin.Forms.IButtonController)LikeButton()).SendClicked();
            WaitUntil(() => LikeButton().Text == "1");
            Assert.Equal("1", LikeButton().Text);
            // Single rather than Contains: one tap must send exactly one like notification.
            Assert.Single(logs, l => l.StartsWith("send to " + StringCompression.Compress(title) + ": " + UsernameHelper.GetUsername() + " ha dado me gusta"));
        }

        [Fact]
        public void ReplyPageButtonsSubscribeToThePost()
        {
            LogIn();
            string title = NewTitle();
            var page = ShowReplyPage(title);
            var logs = CaptureLog();
            Host.Tap(page, "subscription");
            Host.Tap(page, "unsubscription");
            // The filter on "subscribe: " matches both the subscribe and unsubscribe lines. The
            // assert therefore also fixes their order and checks that no other such line was
            // logged.
            Assert.Equal(new[] { "subscribe: " + StringCompression.Compress(title), "unsubscribe: " + StringCompression.Compress(title) }, logs.Where(l => l.Contains("subscribe: ")));
        }

        [Fact]
        public void RepliesAreAddedLikedAndRemovedAndShowInMiForo()
        {
            LogIn();
            string title = NewTitle();
            // The post is created first so that the reply can be added to it by title.
            new PostForoViewModel("General").Post(title).Wait();
            var vm = new ReplyForoViewModel(title);
            vm.Reply("Respuesta").Wait();
            vm.LoadReplies().Wait();
            var reply = vm.Replies.Single();
            vm.MeGusta(reply).Wait();
            Assert.Equal(1, vm.Replies.Single().MeGusta);
            var miForo = new MiForoViewModel();
            // MiForo lists the user's own post with its reply count, which is one here.
            miForo.LoadPosts().Wait();
            Assert.Contains(miForo.Posts, p => p.Title == title && p.NumReplies == 1);
            vm.RemoveReply(vm.Replies.Single()).Wait();
            vm.LoadReplies().Wait();
            Assert.Empty(vm.Replies);
        }

        [Fact]
        public void MiPerfilCountsTheUsersQuestionsAndReplies()
        {
            LogIn();
            var vm = new MiPerfilViewModel();
            vm.CargarDatos().Wait();
            // Counts are read first because storage keeps earlier tests' activity. The asserts
            // then compare differences.
            int preguntas = vm.NumPreguntas, respuestas = vm.NumRespuestas;
            long puntos = vm.Puntos;
            string title = NewTitle();
            new PostForoViewModel("General").Post(title).Wait();
            var replies = new ReplyForoViewModel(title);
            replies.Reply("Respuesta").Wait();
            vm.CargarDatos().Wait();
            Assert.Equal(preguntas + 1, vm.NumPreguntas);
            Assert.Equal(respuestas + 1, vm.NumRespuestas);
            Assert.Equal(puntos + 5 + 2, vm.Puntos); // PuntosAddPregunta and PuntosAddRespuesta in SettingsForo.txt
            Assert.StartsWith("GARCIA_", vm.Username);
            // The reply shows its author's level.
            replies.LoadReplies().Wait();
            // The expected level is derived from the experience the profile shows after the post
            // and reply raised it.
            Assert.Equal("Nivel " + BolsaSanidadCV.Entity.Foro.Nivel.GetNivelByExperiencia(vm.Puntos), replies.Replies.Single().Nivel);
            Assert.NotEqual("Nivel 0", replies.Replies.Single().Nivel);
        }

        [Fact]
        public void ActivityCountsWhenTheForumSettingsCantBeRead()
        {
            Host.Start(null);
            // A GUID-based name gives a user with no earlier activity, so each count should end at
            // one.
            string name = "SINAJUSTES_" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            var users = new ForoUserDataSource();
            // Only BOLSA_SERVERS is redirected and the table storage stays reachable. The counts
            // are therefore written while the forum settings can't be fetched.
            WithSiteDown(() =>
            {
                users.AddPregunta(name).Wait();
                users.AddRespuesta(name).Wait();
                users.RespuestaAceptada(name).Wait();
            });
            var user = users.GetUser(name).Result;
            Assert.Equal(new[] { 1, 1, 1 }, new[] { user.NumPreguntas, user.NumRespuestas, user.NumRespuestasAceptadas });
            // No experience is added when the settings that hold the point values can't be read.
            Assert.Equal(0, user.Experiencia);
        }

        [Fact]
        public void MiPerfilThatCantLoadGivesTheErrorAlert()
        {
            LogIn();
            var storage = Environment.GetEnvironmentVariable("BOLSA_STORAGE");
            // The table storage refuses a wrong key.
            Environment.SetEnvironmentVariable("BOLSA_STORAGE", "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=AAAA;TableEndpoint=http://127.0.0.1:10002/devstoreaccount1");
            var logs = CaptureLog();
            try { Host.Show(new MiPerfilPage()); }
            finally { Environment.SetEnvironmentVariable("BOLSA_STORAGE", storage); }
            WaitUntil(() => logs.Contains("popup hidden"));
            // The last two log lines must be the error alert followed by the popup being hidden.
            Assert.Equal(new[] { "alert: Error: Se ha producido un error al cargar los datos", "popup hidden" }, logs.Skip(logs.Count - 2));
        }

        [Fact]
        public void TitlesWithReservedCharactersFindTheirPostAndReplies()
        {
            LogIn();
            // The characters & + # have meaning in URLs. The post and its reply must still be
            // found by this exact title.
            string title = NewTitle() + " & 1+1 #2";
            new PostForoViewModel("General").Post(title).Wait();
            new ReplyForoViewModel(title).Reply("Respuesta").Wait();
            var service = new BolsaSanidadCV.Services.ForoService();
            Assert.Equal(title, service.GetPostByTitle(title).Result.Title);
            Assert.Equal("Respuesta", Assert.Single(service.GetRepliesByPost(title).Result).Message);
            // A post that the API refuses is an error, not a success.
            var servers = Environment.GetEnvironmentVariable("BOLSA_SERVERS");
            // Appending a path segment points the service at an address the API refuses. Wait
            // wraps the failure, hence ThrowsAny rather than an exact exception type.
            Environment.SetEnvironmentVariable("BOLSA_SERVERS", servers + "/ninguno");
            try { Assert.ThrowsAny<Exception>(() => service.CreatePost(NewTitle(), "Invitado_7", "General").Wait()); }
            finally { Environment.SetEnvironmentVariable("BOLSA_SERVERS", servers); }
        }

        [Fact]
        public void PostThatCantBeRemovedGivesTheErrorAlert()
        {
            LogIn();
            string title = NewTitle();
            new PostForoViewModel("General").Post(title).Wait();
            var page = (PostForoPage)Host.Show(new PostForoPage("General"));
            var vm = (PostForoViewModel)page.BindingContext;
            // The page loads its posts in the background and Posts may still be null, hence the
            // null-conditional check.
            WaitUntil(() => vm.Posts?.Any(p => p.Title == title) == true);
            var lista = (Xamarin.Forms.ListView)page.FindByName("lstPosts");
            // The cell is found by the post's index in Posts, taken as its position among the
            // list's templated items.
            var cell = ((Xamarin.Forms.ITemplatedItemsView<Xamarin.Forms.Cell>)lista).TemplatedItems[vm.Posts.IndexOf(vm.Posts.First(p => p.Title == title))];
            var logs = CaptureLog();
            WithSiteDown(() =>
            {
                ((Xamarin.Forms.IMenuItemController)cell.ContextActions.First(m => m.Text == "Eliminar")).Activate();
                // The wait stays inside WithSiteDown, so the removal runs and fails while the site
                // is unreachable.
                WaitFor(logs, "alert: Error: Se ha producido un error al eliminar la pregunta");
            });
            // The entry just before the last one logged must be the popup being hidden.
            Assert.Equal("popup hidden", logs.Reverse().Skip(1).First());
        }

        [Fact]
        public void SeleccionarUsuarioFindsTheEd16List()
        {
            Host.Start(null);
            // The surname has a leading space and both names are in lower case, yet exactly one
            // person is expected.
            var vm = new SeleccionarUsuarioViewModel { Apellido1 = " garcia", Nombre = "ana" };
            vm.BuscarUsuarios().Wait();
            var usuario = vm.Usuarios.Single();
            Assert.Equal("GARCIA LOPEZ ANA", usuario.NombreCompleto);
            Assert.Equal(25.75m, usuario.PuntosTotales);
            Assert.Equal(2, vm.UsuariosFiltrados.Count);
        }

        [Fact]
        public void CallPointsAreCreatedAndListed()
        {
            LogIn();
            // A random position lets the listing check find this run's entry among those left by
            // earlier runs.
            string posicion = new Random().Next(1, 100000).ToString();
            var page = (CrearPuntosLlamamientoPage)Host.Show(new CrearPuntosLlamamientoPage());
            var crear = (CrearPuntosLlamamientoViewModel)page.BindingContext;
            crear.CategoriaSelected = "CELADOR";
            crear.DepartamentoSelected = "CLINICO";
            crear.TipoNombramientoSelected = "Sustitución";
            crear.Puntos = "10.5";
            crear.Posicion = posicion;
            var logs = CaptureLog();
            // The click handler is called directly with no sender.
            page.OnRegistrarClicked(null, EventArgs.Empty);
            // The topic is the compressed concatenation of a fixed prefix, the category and the
            // department. The message gives the points, category and department.
            WaitFor(logs, "send to " + StringCompression.Compress("puntosllamamientoCELADORCLINICO") + ": 10.5 puntos - CELADOR - CLINICO (CELADOR, CLINICO)");
            var listado = new ListadoPuntosLlamamientoViewModel { CategoriaSelected = "CELADOR", DepartamentoSelected = "CLINICO" };
            listado.CargarDatos().Wait();
            Assert.Contains(listado.PuntosLlamamiento, p => p.Posicion == posicion && p.Puntos == "10.5");
        }

        [Fact]
        public void ForumAndCallPointPageNamesRouteToTheirPages()
        {
            LogIn();
            string title = NewTitle();
            new PostForoViewModel("General").Post(title).Wait();
            // Starting at Foro/ followed by the compressed title opens the replies of that post.
            var reply = Host.ShownPage(Host.Start("Foro/" + StringCompression.Compress(title)).MainPage);
            Assert.Equal(title, ((ReplyForoViewModel)Assert.IsType<ReplyForoPage>(reply).BindingContext).Post);
            // The push message names the category and department as MyFirebaseMessagingService puts them in the "page" extra.
            var listado = Assert.IsType<ListadoPuntosLlamamientoPage>(Host.ShownPage(Host.Start("Puntos Llamamiento&CELADOR&CLINICO").MainPage));
            // The department is the third &-separated part of the start page name.
            Assert.Equal("CLINICO", ((ListadoPuntosLlamamientoViewModel)listado.BindingContext).DepartamentoSelected);
        }

        [Fact]
        public void HelperRules()
        {
            Host.Start(null);
            // Compress gives a fixed 32-character lowercase hex string for a given input.
            Assert.Equal("e2fc714c4727ee9395f324cd2e7f331f", StringCompression.Compress("abcd"));
            Assert.Equal("ENFERMERIA Camion", "ENFERMERÍA Camión".RemoveDiacritics());
            // Each test has a fresh properties file, so a category that was never read returns
            // MinValue.
            Assert.Equal(DateTime.MinValue, ForoHelper.GetLastDateTimeReadCategory("General"));
            ForoHelper.AddDateTimeCategoriaForo("General");
            Assert.True(ForoHelper.GetLastDateTimeReadCategory("General") > DateTime.Now.AddMinutes(-1));
            // A stored file names the user by surname and the sum of the DNI's characters; a guest by its own name.
            Xamarin.Forms.Application.Current.Properties["fichaPersonal"] = Newtonsoft.Json.JsonConvert.SerializeObject(new BolsaSanidadCValenciana.Entity.FichaPersonal { Dni = "12", Apellido = "X" });
            // Surname X plus the character codes of '1' (49) and '2' (50) gives X_99.
            Assert.Equal("X_99", UsernameHelper.GetUsername());
            // With the guest flag set, the guest name takes precedence over the stored personal
            // file.
            Xamarin.Forms.Application.Current.Properties["invitado"] = true;
            Xamarin.Forms.Application.Current.Properties["invitadoName"] = "Invitado_7";
            Assert.Equal("Invitado_7", UsernameHelper.GetUsername());
            // A category's name keys its row, set after construction as well.
            Assert.Equal("General", new BolsaSanidadCV.Entity.Foro.Category { Name = "General" }.RowKey);
        }
    }
}
