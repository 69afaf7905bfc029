/*
 * Reply to a forum post, stored in table storage in a partition derived from the post's title,
 * with one row per reply.
 */
using System;
using System.Text.RegularExpressions;
using BolsaSanidadCV.Helpers;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.Entity.Foro
{
    public class Reply : TableEntity
    {
        public static readonly Regex DisallowedCharsInTableKeys = new Regex(@"[\\#%+/?\u0000-\u001F\u007F-\u009F]");

        /// <summary>
        /// Display value that is not stored; it stays "Nivel 0" until something sets it.
        /// </summary>
        [IgnoreProperty]
        public string Nivel { get; set; } = "Nivel 0";

        public Reply() { }

        public Reply(string post, string message, string user)
        {
            // When post is the parent's title, this gives the same hash as that Post's RowKey, so
            // all replies to it share one partition.
            this.PartitionKey = StringCompression.Compress(DisallowedCharsInTableKeys.Replace(post, "x"));
            // A new GUID on each call, so two identical replies still become separate rows.
            this.RowKey = Guid.NewGuid().ToString();
            this.Post = post;
            this.Message = message;
            this.User = user;
            this.PublishDate = DateTime.UtcNow;
        }

        public string Message { get; set; }
        public DateTime PublishDate { get; set; }
        public string User { get; set; }
        public string Post { get; set; }

        public int MeGusta { get; set; }
        public string MeGustaUsuarios { get; set; } = string.Empty;

        /// <summary>
        /// ShowAcceptButtons lives only in memory, while Accepted below is saved with the row.
        /// </summary>
        [IgnoreProperty]
        public bool ShowAcceptButtons { get; set; }
        public bool Accepted { get; set;}

        public string PublishDateLocalTime => PublishDate.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
    }
}
