using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BolsaSanidadCV.Services
{
    public class Error
    {
        public string View { get; set; }
        public DateTime Date { get; set; }
        public string Departamento { get; set; }
        public string Categoria { get; set; }
        public string Turno { get; set; }
        public string Message { get; set; }
    }

    public static class ErrorService
    {
        // One report at a time, so errors reported close together each read the list that the
        // one before wrote, and none is dropped.
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public static async Task<Error[]> GetErrors()
        {
            try
            {
                HttpClient client = new HttpClient(BolsaSanidadCVXamarin.Helpers.ServerSettings.Handler());
                var response = await client.GetStringAsync($"https://storage.example/bolsasanidadcv/errors.txt");
                response = response.Replace("\n", "");

                return JsonConvert.DeserializeObject<Error[]>(response);
            }
            catch (System.Exception)
            {
                return new List<Error>().ToArray();
            }
        }

        public static async void CreateError(string view, string departamento, string categoria, string turno, string message)
        {
            await _lock.WaitAsync();
            try
            {
                CloudStorageAccount account = BolsaSanidadCVXamarin.Helpers.ServerSettings.Account(() => CloudStorageAccount.Parse("DefaultEndpointsProtocol=https;AccountName=YOUR_STORAGE_ACCOUNT;AccountKey=YOUR_STORAGE_ACCOUNT_KEY;EndpointSuffix=core.windows.net"));
                var blobClient = account.CreateCloudBlobClient();
                var container = blobClient.GetContainerReference("bolsasanidadcv");
                CloudBlockBlob blockBlobErrors = container.GetBlockBlobReference("errors.txt");

                var errors = (await GetErrors()).ToList();
                // GetErrors gives an empty list when the download fails too: with the blob there,
                // uploading would overwrite the errors logged before, so this one is not kept.
                if (!errors.Any() && await blockBlobErrors.ExistsAsync())
                    return;
                Error error = new Error() { Date = DateTime.Now, View = view, Departamento = departamento, Categoria = categoria, Turno = turno, Message = message };
                errors.Insert(0, error);

                await blockBlobErrors.UploadTextAsync(Newtonsoft.Json.JsonConvert.SerializeObject(errors));
            }
            catch (System.Exception)
            {
                // Reporting an error must not crash the app: a failed report is dropped.
            }
            finally
            {
                _lock.Release();
            }
        }
    }
}
