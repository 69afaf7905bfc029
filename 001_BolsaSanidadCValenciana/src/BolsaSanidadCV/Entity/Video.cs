/*
 * One entry from the remote video list: a title and its source.
 */
namespace BolsaSanidadCV.Entity
{
    public class Video
    {
        public string Titulo { get; set; }
        public string Source { get; set; }
    }
}
