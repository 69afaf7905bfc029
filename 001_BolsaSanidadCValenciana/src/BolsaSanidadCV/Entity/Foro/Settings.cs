/*
 * Points awarded for posting a question, posting an answer, and having an answer accepted; read
 * from remote JSON by SettingsScraper.
 */
namespace BolsaSanidadCV.Entity.Foro
{
    public class Settings
    {
        public int PuntosAddPregunta { get; set; }
        public int PuntosAddRespuesta { get; set; }
        public int PuntosPreguntaAceptada { get; set; }
    }
}
