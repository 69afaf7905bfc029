/*
 * Client for the forum's HTTP functions, with one HttpClient per instance built on the handler
 * from ServerSettings. Read methods send a GET with query parameters and read the JSON body into
 * Category, Post or Reply objects. Write methods POST a small anonymous object serialized to JSON,
 * whose property names are the C# names as written, and call EnsureSuccessStatusCode so a
 * non-success status throws. Nothing is caught here, so network, status and JSON errors all reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using BolsaSanidadCV.Entity.Foro;
using Newtonsoft.Json;

namespace BolsaSanidadCV.Services
{
    public class ForoService
    {
        /// <summary>
        /// Created once in the constructor and reused by every call on this instance.
        /// </summary>
        private HttpClient _httpClient;

        public ForoService()
        {
            _httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());
        }

        /// <summary>
        /// GetStringAsync throws on a non-success status, so a failed call never yields an empty
        /// list.
        /// </summary>
        public async Task<List<Category>> GetCategories()
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetCategories?code=YOUR_FUNCTION_KEY");

            return JsonConvert.DeserializeObject<List<Category>>(response);
        }

        /// <summary>
        /// Same request shape as GetCategories against another function, read into the same
        /// Category type.
        /// </summary>
        public async Task<List<Category>> GetCategoriesLastDateTimePostCreated()
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetCategoriesLastDateTimePostCreated?code=YOUR_FUNCTION_KEY");

            return JsonConvert.DeserializeObject<List<Category>>(response);
        }

        /// <summary>
        /// categoryId is put into the query unescaped, so it must already be URL-safe; the same
        /// holds in GetPostsByCategory and GetPostsByCategoryImportante.
        /// </summary>
        public async Task<Category> GetCategoryById(string categoryId)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetCategoryById?code=YOUR_FUNCTION_KEY&categoryId={categoryId}");

            return JsonConvert.DeserializeObject<Category>(response);
        }

        public async Task<List<Post>> GetPostsByCategory(string categoryId)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetPostsByCategory?code=YOUR_FUNCTION_KEY&categoryId={categoryId}");

            return JsonConvert.DeserializeObject<List<Post>>(response);
        }

        /// <summary>
        /// Sends a body shaped like {"categoryId":..,"title":..,"username":..}; the JSON names come
        /// from the parameter names, so renaming a parameter changes the request.
        /// </summary>
        public async Task CreatePost(string title, string username, string categoryId)
        {
            var post = new
            {
                categoryId,
                title,
                username
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/CreatePost?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();

        }

        /// <summary>
        /// Same body as CreatePost, sent to a separate function.
        /// </summary>
        public async Task CreatePostPremium(string title, string username, string categoryId)
        {
            var post = new
            {
                categoryId,
                title,
                username
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/CreatePostPremium?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();

        }

        public async Task<List<Post>> GetPostsByCategoryImportante(string categoryId)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetPostsByCategoryImportante?code=YOUR_FUNCTION_KEY&categoryId={categoryId}");

            return JsonConvert.DeserializeObject<List<Post>>(response);
        }

        /// <summary>
        /// Only search is escaped; a search of "a&amp;b" travels as "a%26b" and stays one value,
        /// while categoryId goes in as is.
        /// </summary>
        public async Task<List<Post>> SearchPosts(string search, string categoryId)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/SearchPosts?code=YOUR_FUNCTION_KEY&categoryId={categoryId}&search={Uri.EscapeDataString(search)}");

            return JsonConvert.DeserializeObject<List<Post>>(response);
        }

        /// <summary>
        /// The post is identified by its title alone; no id or username is sent.
        /// </summary>
        public async Task RemovePost(string title)
        {
            var post = new
            {
                title
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/RemovePost?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Records the like for username against the post with this title.
        /// </summary>
        public async Task MeGustaPost(string title, string username)
        {
            var post = new
            {
                title,
                username
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/MeGustaPost?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Escaping keeps titles with spaces, '&amp;' or '=' inside one query value.
        /// </summary>
        public async Task<Post> GetPostByTitle(string title)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetPostByTitle?code=YOUR_FUNCTION_KEY&title={Uri.EscapeDataString(title)}");
            return JsonConvert.DeserializeObject<Post>(response);
        }

        /// <summary>
        /// Unlike GetPostByTitle, the value is inserted without escaping, so it must already be
        /// safe inside a URL.
        /// </summary>
        public async Task<Post> GetPostByTitleCodified(string titleCodified)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetPostByTitleCodified?code=YOUR_FUNCTION_KEY&titleCodified={titleCodified}");
            return JsonConvert.DeserializeObject<Post>(response);
        }

        /// <summary>
        /// The post argument is the post's title: ReplyForoViewModel passes the same string here
        /// and to GetPostByTitle.
        /// </summary>
        public async Task<List<Reply>> GetRepliesByPost(string post)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetRepliesByPost?code=YOUR_FUNCTION_KEY&post={Uri.EscapeDataString(post)}");

            return JsonConvert.DeserializeObject<List<Reply>>(response);
        }

        /// <summary>
        /// The post's title goes out under the JSON key "title", not "post".
        /// </summary>
        public async Task CreateReply(string post, string message, string username)
        {
            var reply = new
            {
                title = post,
                username,
                message
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(reply), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/CreateReply?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();

        }

        /// <summary>
        /// ReplyForoViewModel passes Reply.RowKey as replyId; AcceptReply and MeGustaReply take the
        /// same kind of id.
        /// </summary>
        public async Task RemoveReply(string replyId)
        {
            var reply = new
            {
                replyId
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(reply), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/RemoveReply?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Marks the post found by title as resolved; the body has only the title.
        /// </summary>
        public async Task PostResolved(string title)
        {
            var post = new
            {
                title
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/PostResolved?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }

        public async Task AcceptReply(string replyId)
        {
            var reply = new
            {
                replyId
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(reply), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/AcceptReply?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Same body shape as MeGustaPost, but keyed by reply id instead of title.
        /// </summary>
        public async Task MeGustaReply(string replyId, string username)
        {
            var reply = new
            {
                replyId,
                username
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(reply), Encoding.UTF8, "application/json");
            (await _httpClient.PostAsync($"https://functions.example/api/MeGustaReply?code=YOUR_FUNCTION_KEY", stringContent)).EnsureSuccessStatusCode();
        }


        /// <summary>
        /// Returns a Post list even though the name mentions replies; username goes into the query
        /// unescaped.
        /// </summary>
        public async Task<List<Post>> GetAllPostsOrRepliesByUsername(string username)
        {
            var response = await _httpClient.GetStringAsync($"https://functions.example/api/GetAllPostsOrRepliesByUsername?code=YOUR_FUNCTION_KEY&username={username}");
            return JsonConvert.DeserializeObject<List<Post>>(response);
        }
    }
}
