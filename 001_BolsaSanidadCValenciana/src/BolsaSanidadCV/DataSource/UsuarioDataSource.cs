/*
 * Looks up "Usuario" rows whose RowKey starts with a given prefix, and filters published candidate
 * score lists. The prefix search turns the prefix into a range filter built by GetStartsWithFilter
 * and reads every result page. GetUsuario downloads the JSON list for the first letter of the
 * first surname, then keeps only the entries whose surnames and name contain the given parts.
 */
using BolsaSanidadCV.Entity;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Table;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BolsaSanidadCV.DataSource
{
    public class UsuarioDataSource
    {
        private CloudStorageAccount _cloudStorageAccount;

        public UsuarioDataSource()
        {
            _cloudStorageAccount = BolsaSanidadCVXamarin.Helpers.ServerSettings.Account(() =>
            {
            var storageCredentials = new StorageCredentials(@"YOUR_STORAGE_ACCOUNT", "YOUR_STORAGE_ACCOUNT_KEY");
            return new CloudStorageAccount(storageCredentials, useHttps: true);
            });
        }

        public async Task CreateUser(Usuario user)
        {
            TableOperation operation = TableOperation.Insert(user);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("Usuario").ExecuteAsync(operation);
        }

        public async Task UpdateUser(Usuario user)
        {
            TableOperation operation = TableOperation.Replace(user);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("Usuario").ExecuteAsync(operation);
        }

        /// <summary>
        /// Matching is by RowKey prefix and is case-sensitive, so the caller's casing must match
        /// the stored keys; an empty list is returned when nothing matches.
        /// </summary>
        public async Task<List<Usuario>> GetUser(string username)
        {
            List<Usuario> result = new List<Usuario>();
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            var usuarioTable = tableClient.GetTableReference("Usuario");

            TableQuery<Usuario> query = new TableQuery<Usuario>()
            .Where(GetStartsWithFilter("RowKey", username));
            TableContinuationToken token = null;
            do
            {
                var segment = await usuarioTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (var usuario in segment.Results)
                {
                    result.Add(usuario);
                }
            } while (token != null);

            return result;
        }

        public string GetStartsWithFilter(string columnName, string startsWith)
        {
            // Builds an exclusive upper bound by raising the last character by one: "ANA" gives
            // "ANB", so the filter keeps keys from "ANA" up to but not including "ANB", which are
            // exactly the keys that start with "ANA". An empty prefix makes the index -1, and the
            // array access throws.
            int lastCharAt = startsWith.Length - 1;
            int lastChar = startsWith.ToCharArray()[lastCharAt] + 1;
            string endsWidth = startsWith.Substring(0, lastCharAt) + (char)lastChar;

            return TableQuery.CombineFilters(
                       TableQuery.GenerateFilterCondition(columnName, QueryComparisons.GreaterThanOrEqual, startsWith),
                       TableOperators.And,
                       TableQuery.GenerateFilterCondition(columnName, QueryComparisons.LessThan, endsWidth));
        }

        public async Task<List<UsuarioCategoriaDepartamentoPuntos>> GetUsuario(string apellido1, string apellido2, string nombre)
        {
            // Only the first letter of apellido1, upper-cased, picks which file is fetched; an
            // empty apellido1 throws here.
            string firstPart = apellido1[0].ToString().ToUpper();

            string response;
            using (var httpClient = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler()))
                response = await httpClient.GetStringAsync(@"https://blobstore.example/container/ed16/ed16-" + firstPart + ".json");

            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UsuarioCategoriaDepartamentoPuntos>>(response);

            // Contains here is ordinal and case-sensitive, and an empty apellido2 or nombre
            // matches every entry; an entry with a null name field throws.
            return result.Where(x => x.Apellido1.Contains(apellido1) && x.Apellido2.Contains(apellido2) && x.Nombre.Contains(nombre)).ToList();
        }
    }
}
