/*
 * Forum category stored in table storage under the fixed "Category" partition, with flags for
 * writability and section grouping.
 */
using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.Entity.Foro
{
    public class Category : TableEntity
    {
        public Category()
        {
            PartitionKey = "Category";
            RowKey = Name;
        }

        private string _name;

        /// <summary>
        /// The category's name is its RowKey too, so a name set after construction keys the row.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; RowKey = value; }
        }
        public bool IsWritableCategory { get; set; }
        public bool IsCategorySection { get; set; }

        /// <summary>
        /// The two IgnoreProperty values live only in memory and are never written to the table.
        /// </summary>
        [IgnoreProperty]
        public DateTime LastPostCreated { get; set; }

        [IgnoreProperty]
        public bool NotRead { get; set; }
    }
}
