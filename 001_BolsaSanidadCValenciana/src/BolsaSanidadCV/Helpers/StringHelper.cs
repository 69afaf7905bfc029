/*
 * Strips accents by splitting each character into a base letter plus combining marks (Unicode form
 * D) and then dropping the marks.
 */
using System;
using System.Text;

namespace BolsaSanidadCV.Helpers
{
    public static class StringHelper
    {
        public static string RemoveDiacritics(this String s)
        {
            //Remueve los diacriticos
            String normalizedString = s.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                Char c = normalizedString[i];
                // For example "à" decomposes into "a" plus a combining grave accent, a
                // NonSpacingMark, so only "a" is kept; the result stays in form D.
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) !=
                    System.Globalization.UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(c);
            }

            return stringBuilder.ToString();
        }
    }
}
