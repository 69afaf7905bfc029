/*
 * Shows one news item and the replies to it, keyed by its title. LoadReplies fetches the replies
 * for that title and Reply posts a new one. MeGusta records a like, reloads the list and sends a
 * notification about the liked reply to the admin.
 */
using BolsaSanidadCV.FirebaseService;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BolsaSanidadCV.ViewModels
{
    public class DetalleNoticiaViewModel : ViewModelBase
    {
        private NoticiaService _noticiaService;

        private Noticia _noticia { get; set; }

        /// <summary>
        /// Reads and writes go straight through to the stored Noticia, and the setter notifies even
        /// when the value is unchanged.
        /// </summary>
        public string Titulo
        {
            get { return _noticia.Titulo; }
            set
            {
                _noticia.Titulo = value;
                OnPropertyChanged("Titulo");
            }
        }

        public string Enlace
        {
            get { return _noticia.Enlace; }
            set
            {
                _noticia.Enlace = value;
                OnPropertyChanged("Enlace");
            }
        }

        private ObservableCollection<Entity.Foro.NoticiaReply> _replies { get; set; } = new ObservableCollection<Entity.Foro.NoticiaReply>();

        public ObservableCollection<Entity.Foro.NoticiaReply> Replies
        {
            get => _replies;
            set
            {
                if (_replies != value)
                {
                    _replies = value;
                    OnPropertyChanged("Replies");
                }
            }
        }

        public DetalleNoticiaViewModel(Noticia noticia)
        {
            _noticia = noticia;
            _noticiaService = new NoticiaService();
        }

        public async Task LoadReplies()
        {
            // Replies are looked up by the news title, so the title serves as the item's
            // identifier here.
            var replies = await _noticiaService.GetRepliesByNoticia(_noticia.Titulo);
            this.Replies = new ObservableCollection<Entity.Foro.NoticiaReply>(replies);
        }

        public async Task Reply(string message)
        {
            var username = Helpers.UsernameHelper.GetUsername();

            // Does not refresh Replies; the caller must run LoadReplies to show the new reply.
            await _noticiaService.CreateReplyNoticia(_noticia.Titulo, message, username, _noticia.Enlace);
        }

        public async Task MeGusta(Entity.Foro.NoticiaReply reply)
        {
            var username = Helpers.UsernameHelper.GetUsername();

            await _noticiaService.MeGustaReplyNoticia(reply.RowKey, username);
            // Reloads so the updated like count appears, since the reply object itself is not
            // changed here.
            await LoadReplies();

            var noticia = await _noticiaService.GetNoticiaByTitle(_noticia.Titulo);

            // The second argument is the title with the characters not allowed in table keys
            // replaced by x, then compressed; the recipient is the fixed user Admin.
            DependencyService.Get<IMessaging>().Send($"{Helpers.UsernameHelper.GetUsername()} ha dado me gusta a la respuesta.\nNoticia: {noticia.Titulo}",
            BolsaSanidadCV.Helpers.StringCompression.Compress(Noticia.DisallowedCharsInTableKeys.Replace(noticia.Titulo, "x")),
            Helpers.UsernameHelper.GetUsername(),
            "Admin");
        }
    }
}
