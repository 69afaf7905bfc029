/*
 * Carries an employment situation for a position, plus a model that adds a second category and
 * department given by the caller. Create copies all five fields of a SituacionLaboral into a new
 * model and sets the two extra fields from its arguments, so the source item is left unchanged.
 */
namespace BolsaSanidadCValenciana.Entity
{
    public class SituacionLaboral
    {
        public string Puesto { get; set; }

        public string Nombre { get; set; }

        public string Situacion { get; set; }

        public string Categoria { get; set; }

        public string Departamento { get; set; }
    }

    public class SituacionLaboralModel
    {
        public string Puesto { get; set; }

        public string Nombre { get; set; }

        public string Situacion { get; set; }

        public string Categoria { get; set; }

        public string Departamento { get; set; }

        public string CategoriaFicha { get; set; }

        public string DepartamentoFicha { get; set; }

        /// <summary>
        /// item must not be null, because its properties are read directly; the two string
        /// arguments are stored as given, null included.
        /// </summary>
        public static SituacionLaboralModel Create(SituacionLaboral item, string categoriaFicha, string departamentoFicha)
        {
            return new SituacionLaboralModel
            {
                Puesto = item.Puesto,
                Nombre = item.Nombre,
                Situacion = item.Situacion,
                Categoria = item.Categoria,
                Departamento = item.Departamento,
                CategoriaFicha = categoriaFicha,
                DepartamentoFicha = departamentoFicha
            };
        }
    }
}
