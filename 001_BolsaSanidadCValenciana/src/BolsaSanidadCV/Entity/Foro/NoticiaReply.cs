/*
 * Comment on a news item, stored in table storage like Reply: the partition is derived from the
 * news string, and each comment gets its own GUID row.
 */
using System;
using System.Text.RegularExpressions;
using BolsaSanidadCV.Helpers;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.Entity.Foro {
    public class NoticiaReply : TableEntity {
        public static readonly Regex DisallowedCharsInTableKeys = new Regex(@"[\\#%+/?\u0000-\u001F\u007F-\u009F]");

        /// <summary>
        /// Display value that is not stored; it defaults to "Nivel 0".
        /// </summary>
        [IgnoreProperty]
        public string Nivel { get; set; } = "Nivel 0";

        public NoticiaReply() { }

        public NoticiaReply(string noticia, string message, string user) {
            // Replacing disallowed characters and then hashing gives a 32-character key, shared by
            // every comment on the same news string.
            PartitionKey = StringCompression.Compress(DisallowedCharsInTableKeys.Replace(noticia, "x"));
            RowKey = Guid.NewGuid().ToString();
            this.Noticia = noticia;
            this.Message = message;
            this.User = user;
            this.PublishDate = DateTime.UtcNow;
        }

        public string Message { get; set; }
        public DateTime PublishDate { get; set; }
        public string User { get; set; }
        public string Noticia { get; set; }

        public int MeGusta { get; set; }
        public string MeGustaUsuarios { get; set; } = string.Empty;

        /// <summary>
        /// Only Accepted is saved; ShowAcceptButtons stays in memory.
        /// </summary>
        [IgnoreProperty]
        public bool ShowAcceptButtons { get; set; }
        public bool Accepted { get; set; }

        /// <summary>
        /// Converts the UTC PublishDate to device local time, formatted as day/month/year and
        /// 24-hour time.
        /// </summary>
        public string PublishDateLocalTime => PublishDate.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
    }
}
