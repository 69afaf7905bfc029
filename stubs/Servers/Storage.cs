/*
 * Joins the replacement servers to the storage emulator (Azurite) that BOLSA_STORAGE names: makes
 * the tables and the container that the app's data sources use, as the real account has them,
 * and serves storage.example/bolsasanidadcv/<blob> from that container, where ErrorService
 * uploads errors.txt. Without BOLSA_STORAGE it does nothing.
 */
using System.Text;
using Microsoft.WindowsAzure.Storage;

static class Storage
{
    public static void Map(WebApplication app)
    {
        var connection = Environment.GetEnvironmentVariable("BOLSA_STORAGE");
        if (string.IsNullOrEmpty(connection)) return;
        var account = CloudStorageAccount.Parse(connection);
        var tables = account.CreateCloudTableClient();
        foreach (var name in new[] { "Category", "Post", "Reply", "Noticias", "NoticiaReply", "User", "Usuario", "PuntosLlamamiento" })
            tables.GetTableReference(name).CreateIfNotExistsAsync().Wait();
        var container = account.CreateCloudBlobClient().GetContainerReference("bolsasanidadcv");
        container.CreateIfNotExistsAsync().Wait();
        app.MapGet("/storage.example/bolsasanidadcv/{name}", async (string name) =>
        {
            var blob = container.GetBlockBlobReference(name);
            return await blob.ExistsAsync() ? Results.Text(await blob.DownloadTextAsync(), "text/plain", Encoding.UTF8) : Results.NotFound();
        });
    }
}
