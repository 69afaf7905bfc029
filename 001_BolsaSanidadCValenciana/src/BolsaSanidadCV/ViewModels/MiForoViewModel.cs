/*
 * Lists the forum posts and replies written by the current user. It lets the user like one and
 * then notifies the post's author.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.FirebaseService;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BolsaSanidadCV.ViewModels
{
    public class MiForoViewModel : ViewModelBase
    {
        private ObservableCollection<Post> _posts { get; set; } = new ObservableCollection<Post>();

        public ObservableCollection<Post> Posts
        {
            get => _posts;
            set
            {
                if (_posts != value)
                {
                    _posts = value;
                    OnPropertyChanged("Posts");
                }
            }
        }

        private ForoService _foroService;

        public MiForoViewModel()
        {
            _foroService = new ForoService();
        }

        /// <summary>
        /// Carga los posts y replies del usuario
        /// </summary>
        public async Task LoadPosts()
        {
            var username = UsernameHelper.GetUsername();

            // One service call returns posts and replies together, and both are shown as Post
            // items.
            var posts = await _foroService.GetAllPostsOrRepliesByUsername(username);

            this.Posts = new ObservableCollection<Post>(posts);
        }

        public async Task MeGusta(Post post)
        {
            var username = UsernameHelper.GetUsername();

            await _foroService.MeGustaPost(post.Title, username);
            // Fetches the post again by title so the replacement carries the updated like data;
            // IndexOf then locates it using Post's equality.
            post = await _foroService.GetPostByTitle(post.Title);
            var index = Posts.IndexOf(post);
            Posts[index] = post;

            // The message goes to post.User, the author. The key argument is the title with the
            // disallowed table-key characters replaced by x, then compressed.
            DependencyService.Get<IMessaging>().Send($"{UsernameHelper.GetUsername()} ha dado me gusta a la pregunta.\nPost: {post.Title}",
            StringCompression.Compress(BolsaSanidadCV.Entity.Foro.Post.DisallowedCharsInTableKeys.Replace(post.Title, "x")),
            UsernameHelper.GetUsername(),
            post.User);
        }
    }
}
