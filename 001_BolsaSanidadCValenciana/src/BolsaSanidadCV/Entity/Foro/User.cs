/*
 * Forum user stored under the fixed "User" partition and keyed by name, with activity counters and
 * an experience total that its methods raise. Posting a question or an answer, or having an answer
 * accepted, fetches the remote Settings on each call and adds the configured points. Each like
 * adds one point.
 */
using System;
using BolsaSanidadCV.Scraper;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;
using Microsoft.WindowsAzure.Storage.Table;

namespace BolsaSanidadCV.Entity.Foro
{
    public class User : TableEntity
    {
        public User() { }

        public User(string name)
        {
            this.PartitionKey = "User";
            this.RowKey = name;
            this.Name = name;
        }

        public string Name { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsAdminForo { get; set; }

        public long Experiencia { get; set; }
        public int NumPreguntas { get; set; }
        public int NumRespuestas { get; set; }
        public int NumRespuestasAceptadas { get; set; }

        public int MeGusta { get; set; }


        public void Admin() {
            this.IsAdmin = true;
        }

        public void AdminForo() {
            this.IsAdminForo = true;
        }

        public void AddPregunta() {
            this.NumPreguntas++;
            // GetSettingsForo returns null on any failure; the question still counts, but it
            // adds no experience then.
            var settings = AsyncHelper.RunSync(async () => await SettingsScraper.GetSettingsForo());
            SumarExperiencia(settings?.PuntosAddPregunta ?? 0);
        }

        /// <summary>
        /// For example, with PuntosAddRespuesta at 5, a user at 20 experience moves to 25, which
        /// Nivel maps from level 1 to level 2.
        /// </summary>
        public void AddRespuesta() {
            NumRespuestas++;
            var settings = AsyncHelper.RunSync(async () => await SettingsScraper.GetSettingsForo());
            SumarExperiencia(settings?.PuntosAddRespuesta ?? 0);
        }

        public void RespuestaAceptada() {
            NumRespuestasAceptadas++;
            var settings = AsyncHelper.RunSync(async () => await SettingsScraper.GetSettingsForo());
            SumarExperiencia(settings?.PuntosPreguntaAceptada ?? 0);
        }


        public void SumarExperiencia(long experiencia) {
            Experiencia = Experiencia + experiencia;
        }

        /// <summary>
        /// Both like methods raise the same MeGusta counter, whether the like was on a reply or on
        /// a question.
        /// </summary>
        public void RespuestaMeGusta() {
            MeGusta++;
            SumarExperiencia(1);
        }

        public void PreguntaMeGusta() {
            this.MeGusta++;
            SumarExperiencia(1);
        }
    }
}
