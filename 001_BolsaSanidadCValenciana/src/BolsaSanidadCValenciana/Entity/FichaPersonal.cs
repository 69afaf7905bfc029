/*
 * Holds a candidate's identity and positions, and derives a username from the surname and the
 * identity number.
 */
using System.Collections.Generic;
using System.Linq;

namespace BolsaSanidadCValenciana.Entity
{
    public class FichaPersonal
    {
        public string Dni { get; set; }

        public string NombreCompleto { get; set; }

        public string Apellido { get; set; }

        public List<Puesto> Puestos { get; set; }

        public string Username
        {
            get
            {
                // Sums the character codes of Dni: for example, "12" gives 49 + 50 = 99, so an
                // Apellido of "X" yields "X_99".
                var sum = Dni.Sum(x => x);
                return Apellido + "_" + sum;
            }
        }

        public FichaPersonal()
        {
            this.Puestos = new List<Puesto>();
        }
    }
}
