/*
 * Stores news items as cloud table entities and writes their date as day/month/year text. Each
 * item is partitioned by its publication day. Its row key comes from its title, with characters
 * that table keys do not allow replaced before compression, and equality rests on that row key
 * alone.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Text.RegularExpressions;
using BolsaSanidadCV.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BolsaSanidadCValenciana.Entity {
    public class Noticia: TableEntity, IEquatable<Noticia> {


        public Noticia()
        {
        }

        public Noticia(string title, string enlace, DateTime fecha)
        {
            // The yyyyMMdd format puts all news of one day in the same partition.
            PartitionKey = fecha.ToString("yyyyMMdd");
            RowKey = StringCompression.Compress(DisallowedCharsInTableKeys.Replace(title, "x"));
            Titulo = title;
            Fecha = fecha;
            Enlace = enlace;
        }

        /// <summary>
        /// Matches backslash, #, %, +, /, ? and control characters; for example, "A/B?" becomes
        /// "AxBx" before compression.
        /// </summary>
        public static readonly Regex DisallowedCharsInTableKeys = new Regex(@"[\\\#%+/?\u0000-\u001F\u007F-\u009F]");

        public string Titulo { get; set; }



        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime Fecha { get; set; }

        public string Enlace { get; set; }

        public int NumReplies { get; set; }

        public bool Equals(Noticia other)
        {
            if (other == null)
            {
                return false;
            }

            // Items whose row keys match are equal even when their dates or links differ.
            return this.RowKey.Equals(other.RowKey);
        }
    }

    public class CustomDateTimeConverter : DateTimeConverterBase
    {
        private const string Format = "dd/MM/yyyy";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToString(Format));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token, or text not in exact dd/MM/yyyy form under the invariant culture,
            // yields null instead of throwing.
            if (reader.Value == null) { return null; }
            if (DateTime.TryParseExact(reader.Value.ToString(), Format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d))
            {
                return d;
            }
            return null;
        }
    }
}
