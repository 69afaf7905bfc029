/*
 * Replacement for the forum, news and user function API (functions.example/api/...), used by
 * ForoService, NoticiaService and UsuarioService. It starts from data/functions.json and the news
 * feed, keeps what it is sent in memory, and answers from that. The function key is not checked.
 * It also does the server's part in the "User" table, through the app's own ForoUserDataSource:
 * each question, reply, accepted reply and like counts for its author, and replies carry the
 * author's level.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// Map seeds in-memory lists of categories, posts and replies and a username-to-key table, then
/// registers GET and POST routes under /functions.example/api/ that read and change those lists
/// under one lock on gate. Posts are matched by title; a post's RowKey and each reply's
/// PartitionKey are the MD5 Key of the title it belongs to, and reply counts are recomputed on each
/// read. In a Count route the change runs under the lock and returns the user it counts for; only
/// then, outside the lock, is the ForoUserDataSource bookkeeping awaited. Reply lists look up each
/// author's level after the lock is released.
/// </summary>
static class Functions
{
    class Category { public string Name { get; set; } public bool IsWritableCategory { get; set; } public bool IsCategorySection { get; set; } public DateTime LastPostCreated { get; set; } }
    // Posts and replies are liked the same way: once per user, the users kept joined by ";".
    class Liked
    {
        public int MeGusta { get; set; } public string MeGustaUsuarios { get; set; } = "";

        public string User { get; set; }

        // Returns the author when the like counts, null when the user had liked it already.
        public string Like(string username)
        {
            var list = MeGustaUsuarios.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (list.Contains(username)) return null;
            list.Add(username);
            MeGustaUsuarios = string.Join(";", list);
            MeGusta = list.Count;
            return User;
        }
    }
    class Post : Liked
    {
        public string PartitionKey { get; set; } public string RowKey { get; set; } public string Title { get; set; } public DateTime PublishDate { get; set; }
        public string Category { get; set; } public bool Resolved { get; set; } public bool Importante { get; set; }
        public int NumReplies { get; set; }
    }
    class Reply : Liked
    {
        public string PartitionKey { get; set; } public string RowKey { get; set; } = Guid.NewGuid().ToString(); public string Post { get; set; }
        public string Noticia { get; set; } public string Message { get; set; } public DateTime PublishDate { get; set; }
        public bool Accepted { get; set; } public string Nivel { get; set; } = "Nivel 0";
    }
    class Body { public string CategoryId { get; set; } public string Title { get; set; } public string Username { get; set; } public string Message { get; set; }
        public string ReplyId { get; set; } public string Noticia { get; set; } public string ReplyNoticiaId { get; set; } }

    static readonly Regex Disallowed = new Regex(@"[\\#%+/?\u0000-\u001F\u007F-\u009F]");
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

    // The same key as the app's StringCompression: MD5 of the title with disallowed characters as "x".
    static string Key(string title) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Disallowed.Replace(title, "x")))).ToLowerInvariant();

    static bool Destacado(Post p) => p.Importante && p.PublishDate > DateTime.UtcNow.AddHours(-24);

    public static void Map(WebApplication app, string dataDir)
    {
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "functions.json")));
        var categories = seed["categories"].Deserialize<List<Category>>();
        var posts = new List<Post>();
        var replies = new List<Reply>();
        var users = seed["users"].AsArray().ToDictionary(u => (string)u["username"], u => (string)u["key"]);
        var gate = new object();
        var foroUsers = new BolsaSanidadCV.DataSource.ForoUserDataSource();

        Post NewPost(string title, string user, string category, DateTime date, bool importante) =>
            new Post { PartitionKey = category, RowKey = Key(title), Title = title, User = user, Category = category, PublishDate = date, Importante = importante };
        // A reply to a post or to a news item, in the partition of the title it answers.
        Reply NewReply(string post, string noticia, string message, string user, DateTime date) =>
            new Reply { PartitionKey = Key(post ?? noticia), Post = post, Noticia = noticia, Message = message, User = user, PublishDate = date };
        foreach (var p in seed["posts"].AsArray())
            posts.Add(NewPost((string)p["Title"], (string)p["User"], (string)p["Category"], (DateTime)p["PublishDate"], false));
        foreach (var r in seed["replies"].AsArray())
            replies.Add(NewReply((string)r["Post"], null, (string)r["Message"], (string)r["User"], (DateTime)r["PublishDate"]));

        Post WithReplies(Post p) { p.NumReplies = replies.Count(r => r.Post == p.Title); return p; }
        List<Post> Listed(IEnumerable<Post> list) =>
            list.OrderByDescending(Destacado).ThenByDescending(p => p.PublishDate).Select(WithReplies).ToList();
        JsonArray Noticias()
        {
            var feed = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "files", "storage.example", "feeds", "noticias.txt"))).AsArray();
            foreach (var n in feed) n["NumReplies"] = replies.Count(r => r.Noticia == (string)n["Titulo"]);
            return feed;
        }
        IResult Ok(object value) => Results.Json(value, Json);
        void Get(string name, Func<HttpRequest, object> answer) =>
            app.MapGet("/functions.example/api/" + name, (HttpRequest request) => { lock (gate) return Ok(answer(request)); });
        // A post whose action names the user it counts for (null for none), then the bookkeeping for that user.
        void Count(string name, Func<Body, string> action, Func<string, Task> bookkeeping) =>
            app.MapPost("/functions.example/api/" + name, async (HttpRequest request) =>
            {
                var body = await JsonSerializer.DeserializeAsync<Body>(request.Body, Json);
                string user;
                lock (gate) user = action(body);
                if (user != null) await bookkeeping(user);
                return Results.Ok();
            });
        // Replies with their authors' level, as ForoDataSource.GetRepliesByPost gives it.
        void GetReplies(string name, Func<HttpRequest, IEnumerable<Reply>> answer) =>
            app.MapGet("/functions.example/api/" + name, async (HttpRequest request) =>
            {
                List<Reply> list;
                lock (gate) list = answer(request).ToList();
                foreach (var reply in list)
                {
                    var user = await foroUsers.GetUser(reply.User.ToUpper());
                    if (user != null) reply.Nivel = "Nivel " + BolsaSanidadCV.Entity.Foro.Nivel.GetNivelByExperiencia(user.Experiencia);
                }
                return Ok(list);
            });
        void Post(string name, Action<Body> action) => Count(name, b => { action(b); return null; }, null);
        string Q(HttpRequest r, string name) => r.Query[name].ToString();
        string Created(Body b, bool importante)
        {
            if (posts.Any(p => p.Title == b.Title)) return null;
            posts.Add(NewPost(b.Title, b.Username, b.CategoryId, DateTime.UtcNow, importante));
            return b.Username;
        }
        string LikedReply(Body b, string id) => replies.FirstOrDefault(x => x.RowKey == id)?.Like(b.Username);
        string Accept(string id)
        {
            var reply = replies.FirstOrDefault(x => x.RowKey == id && !x.Accepted);
            if (reply == null) return null;
            reply.Accepted = true;
            return reply.User;
        }

        Get("GetCategories", r => categories);
        Get("GetCategoriesLastDateTimePostCreated", r => categories.Select(c => new Category
        {
            Name = c.Name, IsWritableCategory = c.IsWritableCategory, IsCategorySection = c.IsCategorySection,
            LastPostCreated = posts.Where(p => p.Category == c.Name).Select(p => p.PublishDate).DefaultIfEmpty(DateTime.MinValue).Max()
        }));
        Get("GetCategoryById", r => categories.FirstOrDefault(c => c.Name == Q(r, "categoryId")));
        Get("GetPostsByCategory", r => Listed(posts.Where(p => p.Category == Q(r, "categoryId"))));
        Get("GetPostsByCategoryImportante", r => Listed(posts.Where(p => p.Category == Q(r, "categoryId") && Destacado(p))));
        Get("SearchPosts", r => Listed(posts.Where(p => p.Category == Q(r, "categoryId") && p.Title.Contains(Q(r, "search"), StringComparison.OrdinalIgnoreCase))));
        Get("GetPostByTitle", r => posts.Where(p => p.Title == Q(r, "title")).Select(WithReplies).FirstOrDefault());
        Get("GetPostByTitleCodified", r => posts.Where(p => p.RowKey == Q(r, "titleCodified")).Select(WithReplies).FirstOrDefault());
        GetReplies("GetRepliesByPost", r => replies.Where(x => x.Post == Q(r, "post")).OrderBy(x => x.PublishDate));
        Get("GetAllPostsOrRepliesByUsername", r => Listed(posts.Where(p => p.User == Q(r, "username") || replies.Any(x => x.Post == p.Title && x.User == Q(r, "username")))));
        Count("CreatePost", b => Created(b, false), foroUsers.AddPregunta);
        Count("CreatePostPremium", b => Created(b, true), foroUsers.AddPregunta);
        Post("RemovePost", b => { posts.RemoveAll(p => p.Title == b.Title); replies.RemoveAll(x => x.Post == b.Title); });
        Count("MeGustaPost", b => posts.FirstOrDefault(p => p.Title == b.Title)?.Like(b.Username), foroUsers.PreguntaMeGusta);
        Post("PostResolved", b => posts.Where(p => p.Title == b.Title).ToList().ForEach(p => p.Resolved = true));
        Count("CreateReply", b => { replies.Add(NewReply(b.Title, null, b.Message, b.Username, DateTime.UtcNow)); return b.Username; }, foroUsers.AddRespuesta);
        Post("RemoveReply", b => replies.RemoveAll(x => x.RowKey == b.ReplyId));
        Count("AcceptReply", b => Accept(b.ReplyId), foroUsers.RespuestaAceptada);
        Count("MeGustaReply", b => LikedReply(b, b.ReplyId), foroUsers.RespuestaMeGusta);

        Get("GetNoticiasTable", r => Noticias());
        Get("GetNoticiaByTitle", r => Noticias().FirstOrDefault(n => (string)n["Titulo"] == Q(r, "title")));
        GetReplies("GetRepliesByNoticia", r => replies.Where(x => x.Noticia == Q(r, "noticia")).OrderBy(x => x.PublishDate));
        Post("CreateReplyNoticia", b => replies.Add(NewReply(null, b.Noticia, b.Message, b.Username, DateTime.UtcNow)));
        Post("MeGustaReplyNoticia", b => LikedReply(b, b.ReplyNoticiaId));

        // The ed16 list lies in files named by the first letter of the first surname, as UsuarioDataSource reads them.
        Get("BuscarUsuarioListadoEd16", r =>
        {
            string apellido1 = Q(r, "apellido1"), apellido2 = Q(r, "apellido2"), nombre = Q(r, "nombre");
            var file = Path.Combine(dataDir, "files", "blobstore.example", "container", "ed16", "ed16-" + apellido1.Substring(0, 1).ToUpperInvariant() + ".json");
            if (!File.Exists(file)) return new JsonArray();
            return new JsonArray(JsonNode.Parse(File.ReadAllText(file)).AsArray().Where(u => ((string)u["Apellido1"]).Contains(apellido1)
                && ((string)u["Apellido2"]).Contains(apellido2) && ((string)u["Nombre"]).Contains(nombre)).Select(u => u.DeepClone()).ToArray());
        });
        Get("Login", r => users.TryGetValue(Q(r, "username"), out var key) && key == Q(r, "key"));
        Get("LoginFake", r => users.ContainsKey(Q(r, "username")));
    }
}
