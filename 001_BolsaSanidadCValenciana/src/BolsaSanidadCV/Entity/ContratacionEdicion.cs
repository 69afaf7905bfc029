/*
 * Pairs a Contratacion with a CodEdicion as one value.
 */
using BolsaSanidadCValenciana.Entity;

namespace BolsaSanidadCV.Entity
{
    public class ContratacionEdicion
    {
        public Contratacion Contratacion { get; set; }
        public CodEdicion CodEdicion { get; set; }
    }
}
