/*
 * Plain data holder for one person's ranked points in a category, department and shift, with a
 * code and a display name for each, plus decimal subtotals per section.
 */
namespace BolsaSanidadCV.Entity
{
    public class UsuarioCategoriaDepartamentoPuntos
    {
        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
        public string Nombre { get; set; }
        /// <summary>
        /// Joins the parts with single spaces; a null part becomes empty, so with Apellido2 null,
        /// "A1" and "N" give "A1  N" with a double space.
        /// </summary>
        public string NombreCompleto => Apellido1 + " " + Apellido2 + " " + Nombre;

        public decimal PuntosTotales { get; set; }
        public int Posicion { get; set; }
        public string CodCategoria { get; set; }
        public string Categoria { get; set; }
        public string CodDepartamento { get; set; }
        public string Departamento { get; set; }
        public string CodTurno { get; set; }
        public string Turno { get; set; }

        public decimal ApartadoA { get; set; }
        public decimal ApartadoA1 { get; set; }
        public decimal ApartadoA2 { get; set; }

        public decimal ApartadoB { get; set; }
        public decimal ApartadoB1 { get; set; }
        public decimal ApartadoB2 { get; set; }
        public decimal ApartadoC { get; set; }
        public decimal ApartadoD { get; set; }
    }
}
