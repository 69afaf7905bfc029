/*
 * Holds one merit-points line with its text, value and category, plus a shortened text for
 * display.
 */
namespace BolsaSanidadCValenciana.Entity
{
    public class Baremacion
    {
        public string Texto { get; set; }

        public string Valor { get; set; }

        public string TextoDisplay
        {
            get
            {
                // Texts of up to 25 characters are returned whole; longer ones keep the first 25
                // plus "..", so a 30-character text becomes 27.
                if (this.Texto.Length <= 25)
                {
                    return this.Texto;
                }

                return this.Texto.Substring(0, 25) + "..";
            }
        }

        public string Categoria { get; set; }
    }
}
