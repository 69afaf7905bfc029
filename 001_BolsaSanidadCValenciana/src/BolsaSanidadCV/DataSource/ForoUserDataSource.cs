/*
 * Keeps per-user forum activity in the "User" table, where a row is found by a RowKey equal to the
 * upper-cased user name. Each activity method does the same read-modify-write: it looks the user
 * up, creates and re-reads the row if it is missing, calls one of User's counter methods, then
 * replaces the row. Each call builds a fresh table client from the single account set up in the
 * constructor, and no other state is kept between calls.
 */
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BolsaSanidadCV.DataSource
{
    public class ForoUserDataSource
    {
        private CloudStorageAccount _cloudStorageAccount;

        public ForoUserDataSource()
        {
            _cloudStorageAccount = BolsaSanidadCVXamarin.Helpers.ServerSettings.Account(() =>
            {
            var storageCredentials = new StorageCredentials(@"YOUR_STORAGE_ACCOUNT", "YOUR_STORAGE_ACCOUNT_KEY");
            return new CloudStorageAccount(storageCredentials, useHttps: true);
            });
        }

        public async Task CreateUser(User user)
        {
            // Insert throws a storage exception when a row with the same keys already exists, so
            // if two callers create the same user at once, one of them fails.
            TableOperation operation = TableOperation.Insert(user);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("User").ExecuteAsync(operation);
        }

        public async Task UpdateUser(User user)
        {
            // Replace checks the entity's ETag, so it fails if the row changed after this copy was
            // read; a concurrent update of the same user between GetUser and UpdateUser makes this
            // call throw instead of overwriting.
            TableOperation operation = TableOperation.Replace(user);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("User").ExecuteAsync(operation);
        }

        public async Task<User> GetOrCreateUser(string username)
        {
            // Names are upper-cased here but not inside GetUser, so "ana" and "ANA" reach the same
            // row only through this method and the activity methods below.
            var user = await GetUser(username.ToUpper());
            if (user == null)
            {
                user = new User(username.ToUpper());
                await CreateUser(user);
                //We do this to insure some manipulation of User over DB
                user = await GetUser(user.Name);
            }
            return user;
        }

        public async Task<User> GetUser(string username)
        {
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            var userTable = tableClient.GetTableReference("User");

            // The filter is an equality test on RowKey alone, with no PartitionKey, so the query
            // can look across every partition; its pages, the first ones possibly empty, are read
            // until the row is found or no continuation token is left.
            TableQuery<User> query = new TableQuery<User>()
            .Where(TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, username));

            TableContinuationToken token = null;
            User user;
            do
            {
                var segment = await userTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                user = segment.FirstOrDefault();
            } while (user == null && token != null);
            // Returns null when no row matches.
            return user;
        }

        public async Task<User> AddPregunta(String username)
        {
            var user = await GetUser(username.ToUpper());
            if (user == null)
            {
                user = new User(username.ToUpper());
                await CreateUser(user);
                //We do this to insure some manipulation of User over DB
                user = await GetUser(user.Name);
            }
            // The counter changes only on the in-memory User and reaches the table through
            // UpdateUser on the next line.
            user.AddPregunta();
            await UpdateUser(user);
            return user;
        }

        public async Task<User> AddRespuesta(String username)
        {
            var user = await GetUser(username.ToUpper());
            if (user == null)
            {
                user = new User(username.ToUpper());
                await CreateUser(user);
                //We do this to insure some manipulation of User over DB
                user = await GetUser(user.Name);
            }
            // Same flow as AddPregunta; only the User method that is called differs.
            user.AddRespuesta();
            await UpdateUser(user);
            return user;
        }

        public async Task<User> RespuestaAceptada(string username)
        {
            var user = await GetUser(username.ToUpper());
            if (user == null)
            {
                user = new User(username.ToUpper());
                await CreateUser(user);
                //We do this to insure some manipulation of User over DB
                user = await GetUser(user.Name);
            }
            user.RespuestaAceptada();
            await UpdateUser(user);
            return user;
        }

        public async Task<User> RespuestaMeGusta(string username)
        {
            var user = await GetUser(username.ToUpper());
            if (user == null)
            {
                user = new User(username.ToUpper());
                await CreateUser(user);
                //We do this to insure some manipulation of User over DB
                user = await GetUser(user.Name);
            }
            user.RespuestaMeGusta();
            await UpdateUser(user);
            return user;
        }

        public async Task<User> PreguntaMeGusta(string username)
        {
            var user = await GetUser(username.ToUpper());
            if (user == null)
            {
                user = new User(username.ToUpper());
                await CreateUser(user);
                //We do this to insure some manipulation of User over DB
                user = await GetUser(user.Name);
            }
            user.PreguntaMeGusta();
            await UpdateUser(user);
            return user;
        }

    }
}
