/*
 * Stores news items in "Noticias" and their replies in "NoticiaReply", with replies grouped under
 * a PartitionKey derived from the news title. Reading replies walks every result page, adds a
 * level computed from each author's experience through ForoUserDataSource, and sorts the replies
 * by publish date. The other methods insert one row, replace one row, or look one up by RowKey,
 * reading only the first result page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCValenciana.Entity;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.DataSource
{
    public class NoticiaDataSource
    {
        private CloudStorageAccount _cloudStorageAccount;
        /// <summary>
        /// Used only to fetch the author of each reply, one lookup per reply.
        /// </summary>
        ForoUserDataSource _foroUserDataSource;
        //Forbidden chars and signs into storage account table 
        //https://docs.microsoft.com/en-us/rest/api/storageservices/Understanding-the-Table-Service-Data-Model?redirectedfrom=MSDN
        //https://stackoverflow.com/questions/2038212/forbidden-characters-in-wcf-table-storage
        // Characters that are not permitted: https://docs.microsoft.com/en-gb/rest/api/storageservices/Understanding-the-Table-Service-Data-Model#characters-disallowed-in-key-fields
        public static readonly System.Text.RegularExpressions.Regex DisallowedCharsInTableKeys = new System.Text.RegularExpressions.Regex(@"[\\\#%+/?\u0000-\u001F\u007F-\u009F]");

        public NoticiaDataSource()
        {
            _cloudStorageAccount = BolsaSanidadCVXamarin.Helpers.ServerSettings.Account(() =>
            {
            var storageCredentials = new StorageCredentials(@"YOUR_STORAGE_ACCOUNT", "YOUR_STORAGE_ACCOUNT_KEY");
            return new CloudStorageAccount(storageCredentials, useHttps: true);
            });
            _foroUserDataSource = new ForoUserDataSource();
        }

        public async Task CreateNoticia(string titulo, DateTime fecha, string enlace)
        {
            Noticia noticia = new Noticia(titulo, enlace, fecha);
            TableOperation operation = TableOperation.Insert(noticia);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("Noticias").ExecuteAsync(operation);
        }

        public async Task<List<NoticiaReply>> GetRepliesByNoticia(string noticia)
        {
            List<NoticiaReply> result = new List<NoticiaReply>();
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            // The PartitionKey compared below is the title with each disallowed character turned
            // into 'x' and then passed through StringCompression.Compress; a reply stored under a
            // key formed any other way will not be found.
            var noticiaReplyTable = tableClient.GetTableReference("NoticiaReply");

            //replace disallowed chars with x because the OK work with PartitionKey
            TableQuery<NoticiaReply> query = new TableQuery<NoticiaReply>()
            .Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, StringCompression.Compress(DisallowedCharsInTableKeys.Replace(noticia, "x"))));

            TableContinuationToken token = null;
            // Keeps looping until the service returns no continuation token, so replies from every
            // page are collected, not just the first.
            do
            {
                var segment = await noticiaReplyTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (var noticiaReply in segment.Results)
                {
                    // Author names are upper-cased to match how ForoUserDataSource keys its rows;
                    // each reply waits for its own lookup, so the time grows with the number of
                    // replies.
                    User u = await _foroUserDataSource.GetUser(noticiaReply.User.ToUpper());
                    if (u != null)
                    {
                        // For example, a level of 3 from GetNivelByExperiencia gives "Nivel 3";
                        // when the author has no row, Nivel keeps whatever value the entity
                        // already held.
                        noticiaReply.Nivel = "Nivel " + Nivel.GetNivelByExperiencia(u.Experiencia).ToString();
                    }
                    result.Add(noticiaReply);
                }
            } while (token != null);

            // Sorted oldest first once all pages are in, because the table returns rows in key
            // order, not date order.
            result = result.OrderBy(x => x.PublishDate).ToList();
            return result;
        }

        public async Task<Noticia> GetNoticiaByTitleCodified(string titleCodified)
        {
            Noticia noticia = null;
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            var noticiasTable = tableClient.GetTableReference("Noticias");

            TableQuery<Noticia> query = new TableQuery<Noticia>()
            .Where(TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, titleCodified));

            TableContinuationToken token = null;
            // Null when no news item has that RowKey; later pages are read while nothing is found.
            do
            {
                var segment = await noticiasTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                noticia = segment.FirstOrDefault();
            } while (noticia == null && token != null);

            return noticia;
        }

        public async Task CreateReplyNoticia(string noticia, string message, string user)
        {
            NoticiaReply noticiaReply = new NoticiaReply(noticia, message, user);
            TableOperation operation = TableOperation.Insert(noticiaReply);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("NoticiaReply").ExecuteAsync(operation);
        }

        public async Task UpdateNoticia(Noticia noticia)
        {
            // Replace uses the ETag carried by noticia, so the object must come from an earlier
            // read such as GetNoticiaByTitleCodified; if the row changed in the meantime, the call
            // fails.
            TableOperation operation = TableOperation.Replace(noticia);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("Noticias").ExecuteAsync(operation);
        }

        public async Task<NoticiaReply> GetNoticiaReplyById(string noticiaReplyId)
        {
            NoticiaReply result = null;
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            var noticiaReplyTable = tableClient.GetTableReference("NoticiaReply");

            TableQuery<NoticiaReply> query = new TableQuery<NoticiaReply>()
            .Where(TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, noticiaReplyId));

            TableContinuationToken token = null;
            var segment = await noticiaReplyTable.ExecuteQuerySegmentedAsync(query, token);
            token = segment.ContinuationToken;
            result = segment.FirstOrDefault();

            return result;
        }

        public async Task UpdateNoticiaReply(NoticiaReply noticiaReply)
        {
            // The same ETag rule as UpdateNoticia applies, usually to an entity obtained from
            // GetNoticiaReplyById.
            TableOperation operation = TableOperation.Replace(noticiaReply);
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("NoticiaReply").ExecuteAsync(operation);
        }
    }
}
