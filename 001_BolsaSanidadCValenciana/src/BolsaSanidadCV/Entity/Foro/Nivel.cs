/*
 * Maps forum experience points to a level from 0 to 10.
 */
namespace BolsaSanidadCV.Entity.Foro
{
    public static class Nivel
    {
        /// <summary>
        /// The ranges do not overlap, so at most one branch sets the level: 0 or less stays 0, 25
        /// gives 2, 250 gives 4, 650 gives 6, and 1000 or more gives 10. Levels widen up to 4, and
        /// from 500 on each level spans 100 points.
        /// </summary>
        public static int GetNivelByExperiencia(long experiencia) {

            var nivel = 0;

            if (experiencia >= 1 && experiencia <= 24)
                nivel = 1;

            if (experiencia >= 25 && experiencia <= 99)
                nivel = 2;

            if (experiencia >= 100 && experiencia <= 249)
                nivel = 3;

            if (experiencia >= 250 && experiencia <= 499)
                nivel = 4;

            if (experiencia >= 500 && experiencia <= 599)
                nivel = 5;

            if (experiencia >= 600 && experiencia <= 699)
                nivel = 6;

            if (experiencia >= 700 && experiencia <= 799)
                nivel = 7;

            if (experiencia >= 800 && experiencia <= 899)
                nivel = 8;

            if (experiencia >= 900 && experiencia <= 999)
                nivel = 9;

            if (experiencia >= 1000)
                nivel = 10;

            return nivel;
        }
}
}
