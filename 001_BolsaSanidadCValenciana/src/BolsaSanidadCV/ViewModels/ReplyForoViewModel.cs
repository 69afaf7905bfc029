/*
 * View model for the replies to one forum post, keyed by the post's title. LoadReplies fetches the
 * replies into Replies. Reply and RemoveReply only send the change, so the caller reloads
 * afterwards. MeGusta likes a reply, reloads, then fetches the post and sends a Firebase
 * notification to the post's author.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.ViewModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BolsaSanidadCV.FirebaseService;
using Xamarin.Forms;

namespace BolsaSanidadCV.ViewModels
{
    public class ReplyForoViewModel : ViewModelBase
    {
        private string _post { get; set; }
        public string Post
        {
            get
            {
                return _post;
            }
            set
            {
                _post = value;
                OnPropertyChanged("Post");
            }
        }
        /// <summary>
        /// Starts as an empty collection, so a binding that reads it before LoadReplies gets no
        /// items instead of null.
        /// </summary>
        private ObservableCollection<Reply> _replies { get; set; } = new ObservableCollection<Reply>();
        public ObservableCollection<Reply> Replies
        {
            get
            {
                return _replies;
            }
            set
            {
                if(_replies != value)
                {
                    _replies = value;
                    OnPropertyChanged("Replies");
                }
            }
        }

        private ForoService _foroService;

        /// <summary>
        /// Sets the backing field directly, so no PropertyChanged is raised for Post during
        /// construction.
        /// </summary>
        public ReplyForoViewModel(string post)
        {
            _post = post;
            _foroService = new ForoService();
        }

        /// <summary>
        /// Swaps in a new collection so the setter's notification refreshes the list.
        /// </summary>
        public async Task LoadReplies()
        {
            var replies = await _foroService.GetRepliesByPost(_post);
            Replies = new ObservableCollection<Reply>(replies);
        }

        /// <summary>
        /// Posts the reply under the current username and does not reload Replies.
        /// </summary>
        public async Task Reply(string message)
        {
            var username = UsernameHelper.GetUsername();
            await _foroService.CreateReply(_post, message, username);
        }

        /// <summary>
        /// Deletes by the reply's RowKey; Replies keeps the item until LoadReplies runs.
        /// </summary>
        public async Task RemoveReply(Reply reply)
        {
            await _foroService.RemoveReply(reply.RowKey);
        }

        /// <summary>
        /// The steps run in order: send the like, reload so the count shows, then fetch the post to
        /// learn its title and author for the notification.
        /// </summary>
        public async Task MeGusta(Reply reply)
        {
            var username = UsernameHelper.GetUsername();
            await _foroService.MeGustaReply(reply.RowKey, username);
            await LoadReplies();

            var p = await _foroService.GetPostByTitle(_post);
            //Notificación
            var firebase = DependencyService.Get<IMessaging>();
            // Arguments in order: message text, a compressed key made from the title with
            // disallowed table-key characters replaced by "x", the sender's username, and the post
            // author p.User as recipient.
            firebase.Send($"{UsernameHelper.GetUsername()} ha dado me gusta a la respuesta.\nPost: {p.Title}", StringCompression.Compress(BolsaSanidadCV.Entity.Foro.Post.DisallowedCharsInTableKeys.Replace(p.Title, "x")), UsernameHelper.GetUsername(), p.User);
        }
    }
}
