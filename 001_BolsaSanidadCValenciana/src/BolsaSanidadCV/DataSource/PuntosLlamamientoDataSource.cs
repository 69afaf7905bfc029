/*
 * Reads and writes reported appointment scores in the "PuntosLlamamiento" table. Get returns every
 * row that matches both a category code and a department code, newest first.
 * CreatePuntoLlamamiento inserts one report built from the given codes, display names, score and
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BolsaSanidadCV.Entity;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.DataSource
{
    public class PuntosLlamamientoDataSource
    {
        private CloudStorageAccount _cloudStorageAccount;
        public PuntosLlamamientoDataSource()
        {
            _cloudStorageAccount = BolsaSanidadCVXamarin.Helpers.ServerSettings.Account(() =>
            {
            var storageCredentials = new StorageCredentials(@"YOUR_STORAGE_ACCOUNT", "YOUR_STORAGE_ACCOUNT_KEY");
            return new CloudStorageAccount(storageCredentials, useHttps: true);
            });
        }

        public async Task<List<PuntosLlamamiento>> Get(string codDepartamentoSelected, string codCategoriaSelected)
        {
            List<PuntosLlamamiento> result = new List<PuntosLlamamiento>();
            var tableClient = _cloudStorageAccount.CreateCloudTableClient();
            // Both conditions test plain properties, not keys, and are joined with And, so a row
            // is kept only when its category and its department both match exactly.
            var puntosLlamamientoTable = tableClient.GetTableReference("PuntosLlamamiento");

            TableQuery<PuntosLlamamiento> query = new TableQuery<PuntosLlamamiento>()
            .Where(TableQuery.CombineFilters(TableQuery.GenerateFilterCondition("CodCategoria", QueryComparisons.Equal, codCategoriaSelected), TableOperators.And, TableQuery.GenerateFilterCondition("CodDepartamento", QueryComparisons.Equal, codDepartamentoSelected)));

            TableContinuationToken token = null;
            // Pages are read until the continuation token is null, so rows from every page are
            // included.
            do
            {
                var segment = await puntosLlamamientoTable.ExecuteQuerySegmentedAsync(query, token);
                token = segment.ContinuationToken;
                foreach (var puntosLlamamiento in segment.Results)
                {
                    result.Add(puntosLlamamiento);
                }
            } while (token != null);

            // Ordered by Fecha descending, so the latest report comes first.
            result = result.OrderByDescending(x => x.Fecha).ToList();
            return result;
        }

        public async Task CreatePuntoLlamamiento(string codCategoria, string codDepartamento, DateTime fecha, string codTipoNombramiento, string puntos, string username, string categoria, string departamento, string tipoNombramiento, string posicion)
        {
            // The category code goes to the constructor and every other value is set as a
            // property; Insert throws if a row with the same keys already exists.
            TableOperation operation = TableOperation.Insert(new PuntosLlamamiento(codCategoria)
            {
                CodDepartamento = codDepartamento,
                Fecha = fecha,
                Puntos = puntos,
                CodTipoNombramiento = codTipoNombramiento,
                Username = username,
                Categoria = categoria,
                Departamento = departamento,
                TipoNombramiento = tipoNombramiento,
                Posicion = posicion
            });
            await _cloudStorageAccount.CreateCloudTableClient().GetTableReference("PuntosLlamamiento").ExecuteAsync(operation);
        }
    }
}
