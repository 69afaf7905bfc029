/*
 * Reads and writes forum data in Azure Table storage, using the Category, Post and Reply tables
 * through one storage account set up in the constructor. Each call makes a new table client and
 * builds a filter query. It then pulls every result page by following continuation tokens, and
 * only afterwards sorts, filters or pages the list in memory. Replies are grouped under a
 * PartitionKey built from a post's title, and the reply readers rebuild that key from the title
 * they are given. RemovePost relies on this to delete a post's replies before the post itself, and
 * whole-thread reply reads also look up each author to fill in their level.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Linq;
using dotMorten.Xamarin.Forms;
using System.Web;

namespace BolsaSanidadCV.DataSource
{
    public class ForoDataSource
    {
        /// <summary>
        /// Shared by every method; the methods only create table clients from it, one per call.
        /// </summary>
        private CloudStorageAccount _cloudStorageAccount;
        /// <summary>
        /// Matches the characters kept out of a reply PartitionKey: backslash, #, %, +, /, ?, and
        /// the control ranges U+0000–U+001F and U+007F–U+009F. Each match becomes "x" before
        /// compression, so "a/b?" turns into "axbx", and two titles that differ only in these
        /// characters map to the same key.
        /// </summary>
        public static readonly Regex DisallowedCharsInTableKeys = new Regex(@"[\\#%+/?\u0000-\u001F\u007F-\u009F]");
        /// <summary>
        /// Used only by the first GetRepliesByPost overload, to look up each reply's author.
        /// </summary>
        ForoUserDataSource _foroUserDataSource;
        public ForoDataSource()
        {
            // The factory builds an account from fixed credentials with HTTPS switched on (the
            // second constructor argument). ServerSettings.Account receives it as a delegate, so
            // whether and when it runs is decided there.
            _cloudStorageAccount = BolsaSanidadCVXamarin.Helpers.ServerSettings.Account(() => new CloudStorageAccount(new StorageCredentials("<storage-account-name>", "<storage-account-key>"), true));
            _foroUserDataSource = new ForoUserDataSource();
        }

        public async Task<List<Category>> GetAllCategories()
        {
            var resp = new List<Category>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable categoryTable = tableClient.GetTableReference("Category");
            // Every category row shares the PartitionKey "Category", so this filter selects the
            // whole set from one partition.
            TableQuery<Category> query = new TableQuery<Category>().Where(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, "Category"));

            // The service returns results in segments of at most 1000 entities, with a non-null
            // token while more remain. Looping until the token is null gathers all of them.
            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Category> segment = await categoryTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Category entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            // Sorting waits until all pages are in, since the service returns rows in key order,
            // not by these fields.
            resp = resp.OrderBy(x => x.IsCategorySection).ThenBy(x => x.Name).ToList();
            return resp;
        }

        public async Task<Category> GetCategory(string category)
        {
            Category resp;
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable categoryTable = tableClient.GetTableReference("Category");
            // Filtering on RowKey alone, with no PartitionKey, matches across all partitions.
            TableQuery<Category> query = new TableQuery<Category>().Where(
                           TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, category));

            TableContinuationToken token = null;

            TableQuerySegment<Category> segment = await categoryTable.ExecuteQuerySegmentedAsync(query, token);
            token = segment.ContinuationToken;
            // Only the first segment is read. Its first match is returned, or null when that
            // segment is empty, and the token taken above is not followed.
            resp = segment.FirstOrDefault();


            return resp;
        }

        public async Task<Entity.Foro.Reply> GetReplyById(string replyId)
        {
            Entity.Foro.Reply resp;
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable replyTable = tableClient.GetTableReference("Reply");
            TableQuery<Entity.Foro.Reply> query = new TableQuery<Entity.Foro.Reply>().Where(
                           TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, replyId));

            TableContinuationToken token = null;
            // Without a PartitionKey the query may come back in pages, the first ones empty, so
            // it goes on while nothing is found and a continuation token is given.
            do
            {
                TableQuerySegment<Entity.Foro.Reply> segment = await replyTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                resp = segment.FirstOrDefault();
            } while (resp == null && token != null);

            
            return resp;
        }

        /// <summary>
        /// Merges a user's own posts with the posts they replied to, each post once, newest first.
        /// The name is uppercased before both lookups, so stored User values must be uppercase to
        /// match.
        /// </summary>
        public async Task<List<Post>> GetAllPostsOrRepliesByUsername(string username)
        {
            var posts = new List<Post>();

            List<Post> postsByUsername = await GetPostsByUsername(username.ToUpper());
            posts.AddRange(postsByUsername);

            List<Entity.Foro.Reply> repliesByUsername = await GetRepliesByUsername(username.ToUpper());
            foreach (Entity.Foro.Reply reply in repliesByUsername)
            {
                // A reply's PartitionKey is compared with post RowKeys. When a collected post
                // already has that RowKey, no lookup is made, which saves one table query per
                // reply to a known post.
                if (!posts.Exists(x => x.RowKey == reply.PartitionKey))
                {
                    var post = await GetPostByTitleCodified(reply.PartitionKey);
                    // The second check stops duplicates when several replies resolve to the same
                    // post that is not yet in the list. A null result, meaning no post has that
                    // RowKey, is skipped.
                    if(post != null && !posts.Any(x=>x.RowKey == post.RowKey))
                        posts.Add(post);
                }
            }

            // For example, a post of theirs from Monday and a post they replied to from Tuesday
            // come back Tuesday first.
            posts = posts.OrderByDescending(x => x.PublishDate).ToList();
            return posts;
        }

        public async Task UpdateReply(Entity.Foro.Reply reply)
        {
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable table = tableClient.GetTableReference("Reply");
            // Replace writes the whole entity. Per the storage library it throws a
            // StorageException if the row is missing or its ETag no longer matches the stored one
            // (unless the ETag is "*"), so the entity should come from a recent read.
            TableOperation operation = TableOperation.Replace(reply);
            await table.ExecuteAsync(operation);
        }

        public async Task UpdatePost(Entity.Foro.Post post)
        {
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable table = tableClient.GetTableReference("Post");
            // The same Replace rules as in UpdateReply apply to posts.
            TableOperation operation = TableOperation.Replace(post);
            await table.ExecuteAsync(operation);
        }

        public async Task<List<Post>> GetPostsByUsername(string username)
        {
            var resp = new List<Post>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable postTable = tableClient.GetTableReference("Post");
            // User is not a key, so the service scans the table and pages can come back empty with
            // a token, which the loop keeps following. The match is exact and case-sensitive.
            TableQuery<Post> query = new TableQuery<Post>().Where(
                           TableQuery.GenerateFilterCondition("User", QueryComparisons.Equal, username));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Post> segment = await postTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Post entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            resp = resp.OrderByDescending(x => x.PublishDate).ToList();
            return resp;
        }

        public async Task CreatePost(string category, string title, string user)
        {
            // The keys and PublishDate come from the Post constructor. Insert throws a
            // StorageException if a row with the same PartitionKey and RowKey already exists.
            Post post = new Post(title, user, category);
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable table = tableClient.GetTableReference("Post");
            TableOperation operation = TableOperation.Insert(post);
            await table.ExecuteAsync(operation);
        }

        public async Task CreatePostPremium(string category, string title, string user)
        {
            Post post = new Post(title, user, category);
            // Set before the insert so that GetPostsByCategoryImportante can pick the post up
            // through its Importante filter.
            post.Importante = true;
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable table = tableClient.GetTableReference("Post");
            TableOperation operation = TableOperation.Insert(post);
            await table.ExecuteAsync(operation);
        }

        public async Task CreateReply(string post, string message, string user)
        {
            // The Reply constructor receives the post argument and sets the keys; the readers
            // below find replies by a PartitionKey built from a post title.
            Entity.Foro.Reply reply = new Entity.Foro.Reply(post, message, user);
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable table = tableClient.GetTableReference("Reply");
            TableOperation operation = TableOperation.Insert(reply);
            await table.ExecuteAsync(operation);
        }

        /// <summary>
        /// Returns the first post whose RowKey equals the given value, across all categories, or
        /// null if there is none.
        /// </summary>
        public async Task<Post> GetPostByTitleCodified(string titleCodified)
        {
            Post resp = null;
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable postTable = tableClient.GetTableReference("Post");
            TableQuery<Post> query = new TableQuery<Post>().Where(
                           TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, titleCodified));
            TableContinuationToken token = null;

            // As in GetReplyById, later pages are read while nothing is found.
            do
            {
                TableQuerySegment<Post> segment = await postTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                resp = segment.FirstOrDefault();
            } while (resp == null && token != null);

            return resp;
        }

        /// <summary>
        /// Reads the whole category partition and runs the title search in memory. Matching is a
        /// lower-cased substring test, so "Plaza" matches "nueva plaza libre", and an empty search
        /// keeps every post.
        /// </summary>
        public async Task<List<Post>> GetPostsByCategorySearchTitle(string category, string search)
        {
            var resp = new List<Post>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable postTable = tableClient.GetTableReference("Post");
            TableQuery<Post> query = new TableQuery<Post>().Where(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, category));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Post> segment = await postTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Post entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            // A null Title or a null search throws here, since ToLower is called on both.
            resp = resp.Where(x => x.Title.ToLower().Contains(search.ToLower())).ToList();

            resp = resp.OrderByDescending(x => x.PublishDate).ToList();
            return resp;
        }

        /// <summary>
        /// Pages are counted from 1 and cut after sorting newest first. With page 2 and pageSize
        /// 10, Skip(10).Take(10) returns items 11–20. A page past the end returns an empty list,
        /// and page 0 gives Skip(-10), which LINQ treats as skipping none.
        /// </summary>
        public async Task<List<Post>> GetPostsByCategory(string category, int page, int pageSize)
        {
            var resp = new List<Post>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable postTable = tableClient.GetTableReference("Post");
            TableQuery<Post> query = new TableQuery<Post>().Where(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, category));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Post> segment = await postTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Post entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            resp = resp.OrderByDescending(x => x.PublishDate).ToList();
            resp = resp.Skip((page - 1) * pageSize).Take(pageSize).ToList();

            return resp;
        }

        public async Task<List<Post>> GetPostsByCategoryImportante(string category)
        {
            var resp = new List<Post>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable postTable = tableClient.GetTableReference("Post");
            // Both conditions are sent to the service, so only the important posts of this
            // category are fetched.
            string filter = TableQuery.CombineFilters(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, category),
                           TableOperators.And,
                           TableQuery.GenerateFilterConditionForBool("Importante", QueryComparisons.Equal, true)
                           );
            TableQuery<Post> query = new TableQuery<Post>().Where(
                           filter);

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Post> segment = await postTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Post entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            // Keeps posts no older than 24 hours: one published 20 hours ago passes, while one
            // from 30 hours ago is dropped.
            resp = resp.Where(x => x.PublishDate.ToLocalTime().AddHours(24) >= DateTime.Now.ToLocalTime()).ToList();

            resp = resp.OrderByDescending(x => x.PublishDate).ToList();
            // At most the three newest of those remain.
            resp = resp.Take(3).ToList();

            return resp;
        }

        /// <summary>
        /// Works like the paged overload but returns the whole category, newest first.
        /// </summary>
        public async Task<List<Post>> GetPostsByCategory(string category)
        {
            var resp = new List<Post>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable postTable = tableClient.GetTableReference("Post");
            TableQuery<Post> query = new TableQuery<Post>().Where(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, category));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Post> segment = await postTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Post entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            resp = resp.OrderByDescending(x => x.PublishDate).ToList();
            return resp;
        }

        public async Task<List<Entity.Foro.Reply>> GetRepliesByPost(string post)
        {
            var resp = new List<Entity.Foro.Reply>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable replyTable = tableClient.GetTableReference("Reply");
            // Rebuilds the key the same way replies are grouped: disallowed characters become "x",
            // then StringCompression.Compress is applied. Callers therefore pass the post title,
            // not the stored key.
            TableQuery<Entity.Foro.Reply> query = new TableQuery<Entity.Foro.Reply>().Where(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, StringCompression.Compress(DisallowedCharsInTableKeys.Replace(post,"x"))));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Entity.Foro.Reply> segment = await replyTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Entity.Foro.Reply entity in segment.Results)
                {
                    // Makes one awaited user lookup per reply, in sequence, so the cost grows with
                    // the number of replies. When no user is found, Nivel is left as it was.
                    var user = await _foroUserDataSource.GetUser(entity.User.ToUpper());
                    if (user != null)
                    {
                        // The level number comes from Nivel.GetNivelByExperiencia and is prefixed
                        // with "Nivel ".
                        entity.Nivel = "Nivel " + BolsaSanidadCV.Entity.Foro.Nivel.GetNivelByExperiencia(user.Experiencia);
                    }
                    resp.Add(entity);
                }
            } while (token != null);

            // Sorted oldest first, so the thread reads in the order the replies were posted.
            resp = resp.OrderBy(x => x.PublishDate).ToList();
            return resp;
        }

        /// <summary>
        /// Unlike the overload above, this one does not fill in Nivel. Paging works as in
        /// GetPostsByCategory: page 3 with pageSize 20 returns replies 41–60 in date order.
        /// </summary>
        public async Task<List<Entity.Foro.Reply>> GetRepliesByPost(string post, int page, int pageSize)
        {
            var resp = new List<Entity.Foro.Reply>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable replyTable = tableClient.GetTableReference("Reply");
            TableQuery<Entity.Foro.Reply> query = new TableQuery<Entity.Foro.Reply>().Where(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, StringCompression.Compress(DisallowedCharsInTableKeys.Replace(post, "x"))));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Entity.Foro.Reply> segment = await replyTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Entity.Foro.Reply entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            resp = resp.OrderBy(x => x.PublishDate).ToList();

            resp = resp.Skip((page - 1) * pageSize).Take(pageSize).ToList();

            return resp;
        }

        /// <summary>
        /// Scans on the non-key User property, with an exact, case-sensitive match, and returns the
        /// user's replies oldest first.
        /// </summary>
        public async Task<List<Entity.Foro.Reply>> GetRepliesByUsername(string username)
        {
            var resp = new List<Entity.Foro.Reply>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable replyTable = tableClient.GetTableReference("Reply");
            TableQuery<Entity.Foro.Reply> query = new TableQuery<Entity.Foro.Reply>().Where(
                           TableQuery.GenerateFilterCondition("User", QueryComparisons.Equal, username));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Entity.Foro.Reply> segment = await replyTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Entity.Foro.Reply entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            resp = resp.OrderBy(x => x.PublishDate).ToList();
            return resp;
        }

        /// <summary>
        /// The first argument is used as a post title to rebuild the reply PartitionKey. The search
        /// is a lower-cased substring test on each Message, and the matches are returned oldest
        /// first.
        /// </summary>
        public async Task<List<Entity.Foro.Reply>> GetRepliesByCategorySearchTitle(string post, string search)
        {
            var resp = new List<Entity.Foro.Reply>();

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable replyTable = tableClient.GetTableReference("Reply");
            TableQuery<Entity.Foro.Reply> query = new TableQuery<Entity.Foro.Reply>().Where(
                           TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, StringCompression.Compress(DisallowedCharsInTableKeys.Replace(post, "x"))));

            TableContinuationToken token = null;
            do
            {
                TableQuerySegment<Entity.Foro.Reply> segment = await replyTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (Entity.Foro.Reply entity in segment.Results)
                {
                    resp.Add(entity);
                }
            } while (token != null);

            resp = resp.Where(x => x.Message.ToLower().Contains(search.ToLower())).ToList();

            resp = resp.OrderBy(x => x.PublishDate).ToList();
            return resp;
        }

        public async Task RemovePost(Entity.Foro.Post post)
        {
            // Replies are found through post.Title, which must produce the same key the replies
            // were stored under. They are deleted one at a time before the post, so a failure
            // partway leaves the post and the remaining replies in place.
            List<Entity.Foro.Reply> replies = await this.GetRepliesByPost(post.Title);
            foreach (Entity.Foro.Reply reply in replies)
            {
                await this.RemoveReply(reply);
            }

            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable table = tableClient.GetTableReference("Post");
            // Delete checks the entity's ETag like Replace does, so a post changed since it was
            // read makes this throw after its replies are already gone.
            TableOperation operation = TableOperation.Delete(post);
            await table.ExecuteAsync(operation);
        }

        /// <summary>
        /// Delete also throws if the row no longer exists or its ETag no longer matches.
        /// </summary>
        public async Task RemoveReply(Entity.Foro.Reply reply)
        {
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            CloudTable table = tableClient.GetTableReference("Reply");
            TableOperation operation = TableOperation.Delete(reply);
            await table.ExecuteAsync(operation);
        }
    }
}
