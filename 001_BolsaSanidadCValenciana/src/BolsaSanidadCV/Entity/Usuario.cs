/*
 * Table storage row for an app user, keyed by username in the single "Usuario" partition, holding
 * a key made by hashing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.Entity
{
    public class Usuario : TableEntity
    {

        public string Username { get; set; }
        public string Key { get; set; }

        public Usuario() { }

        public Usuario(string username)
        {
            this.PartitionKey = "Usuario";
            // The username is the RowKey, so each username maps to exactly one row.
            this.RowKey = username;
            this.Username = username;
        }

        public void CreateKey(string dni, string apellido)
        {
           // The two values are joined with no separator before hashing.
           Key = Sha256Hash(dni + apellido);
        }

        /// <summary>
        /// Returns SHA-256 of the value's UTF-8 bytes as 64 lowercase hex characters.
        /// </summary>
        public string Sha256Hash(string value)
        {
            StringBuilder sb = new StringBuilder();

            using (SHA256 hash = SHA256Managed.Create())
            {
                Encoding enc = Encoding.UTF8;
                Byte[] result = hash.ComputeHash(enc.GetBytes(value));

                foreach (Byte b in result)
                    sb.Append(b.ToString("x2"));
            }

            return sb.ToString();

        }

    }
}
