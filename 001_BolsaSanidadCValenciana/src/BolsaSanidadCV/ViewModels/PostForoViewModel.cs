/*
 * Drives the post list of one forum category, identified by the string given to the constructor.
 * LoadPosts reads whether the category accepts new posts and then loads its posts. Post,
 * PostPremium and RemovePost change the data through the service, then empty the list and reload
 * it. Search replaces the whole list, and MeGusta replaces a single item.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using BolsaSanidadCV.FirebaseService;

namespace BolsaSanidadCV.ViewModels
{
    public class PostForoViewModel : ViewModelBase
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

        private bool _isWritableCategory;

        /// <summary>
        /// The setter always notifies; LoadPosts sets this value from the category record before
        /// loading the posts.
        /// </summary>
        public bool IsWritableCategory
        {
            get { return _isWritableCategory; }
            set {
                _isWritableCategory = value;
                OnPropertyChanged("IsWritableCategory");
            }
        }

        private string _category;

        public string Category
        {
            get { return _category; }
            set {
                _category = value;
                OnPropertyChanged("Category");
            }
        }

        private ForoService _foroService;

        public PostForoViewModel(string category)
        {
            // The backing field is set directly, so no Category notification is raised during
            // construction.
            _category = category;
            _posts = new ObservableCollection<Post>();
            this.Posts = new ObservableCollection<Post>();
            _foroService = new ForoService();
        }

        public async Task LoadPosts()
        {
            // The category string serves both as the id for this lookup and as the filter for the
            // posts.
            var category = await _foroService.GetCategoryById(this._category);
            this.IsWritableCategory = category.IsWritableCategory;

            var posts = await _foroService.GetPostsByCategory(_category);

            this.Posts = new ObservableCollection<Post>(posts);
        }

        public async Task Post(string title)
        {
            await this._foroService.CreatePost(title, UsernameHelper.GetUsername(), _category);

            // Emptying the list first means the view shows no posts until LoadPosts finishes.
            this.Posts = new ObservableCollection<Post>();
            await this.LoadPosts();
        }

        public async Task PostPremium(string title)
        {
            await this._foroService.CreatePostPremium(title, UsernameHelper.GetUsername(), _category);

            this.Posts = new ObservableCollection<Post>();
            await this.LoadPosts();
        }

        public async Task<List<Post>> GetPostsPremium()
        { 
            // Returns the premium posts to the caller without touching Posts.
            return await _foroService.GetPostsByCategoryImportante(this._category);
        }

        public async Task Search(string txtSearch)
        {
            // The results replace the whole list, so LoadPosts must be called to return to the
            // unfiltered view.
            var posts = await this._foroService.SearchPosts(txtSearch, this._category);

            this.Posts = new ObservableCollection<Post>(posts);
        }

        public async Task RemovePost(Post post)
        {
            await this._foroService.RemovePost(post.Title);

            this.Posts = new ObservableCollection<Post>();
            await this.LoadPosts();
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

            // Notifies the post's author, post.User, using the compressed, sanitised title as the
            // key.
            DependencyService.Get<IMessaging>().Send($"{UsernameHelper.GetUsername()} ha dado me gusta a la pregunta.\nPost: {post.Title}",
            StringCompression.Compress(BolsaSanidadCV.Entity.Foro.Post.DisallowedCharsInTableKeys.Replace(post.Title, "x")),
            UsernameHelper.GetUsername(),
            post.User);
        }

     }
}
