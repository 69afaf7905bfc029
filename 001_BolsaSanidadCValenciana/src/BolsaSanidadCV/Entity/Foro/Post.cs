/*
 * Forum thread stored in table storage, partitioned by category, with a RowKey derived from the
 * title; Reply derives its partition the same way, so a post and its replies share that hash.
 */
using System;
using System.Text.RegularExpressions;
using BolsaSanidadCV.Helpers;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.Entity.Foro
{
    public class Post : TableEntity, IEquatable<Post>
    {
        /// <summary>
        /// Matches backslash, #, %, +, /, ? and control characters; these are replaced by "x"
        /// before hashing.
        /// </summary>
        public static readonly Regex DisallowedCharsInTableKeys = new Regex(@"[\\#%+/?\u0000-\u001F\u007F-\u009F]");

        public Post() { }

        public Post(string title, string user, string category)
        {
            this.PartitionKey = category;
            // Hashing gives a fixed 32-hex-character key, so two posts with the same title in one
            // category get the same key.
            this.RowKey = StringCompression.Compress(DisallowedCharsInTableKeys.Replace(title, "x"));
            this.Title = title;
            this.User = user;
            this.Category = category;
            this.PublishDate = DateTime.UtcNow;
        }

        public string Title { get; set; }
        public DateTime PublishDate { get; set; }
   
        public string User { get; set; }
        public string Category { get; set; }

        public bool Resolved { get; set; }
        public bool Importante { get; set; }

        public int MeGusta { get; set; }

        public string MeGustaUsuarios { get; set; } = string.Empty;

        public int NumReplies { get; set; }

        /// <summary>
        /// PublishDate is set in UTC; this converts it to device local time, shown as
        /// day/month/year and 24-hour time.
        /// </summary>
        public string PublishDateLocalTime => PublishDate.ToLocalTime().ToString("dd/MM/yyyy HH:mm");

        /// <summary>
        /// Equality compares only RowKey, so posts with the same title are equal even across
        /// categories.
        /// </summary>
        public bool Equals(Post other)
        {
            if (other is null)
                return false;

            return this.RowKey.Equals(other.RowKey);
        }
    }
}
