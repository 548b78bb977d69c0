using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PelmeNo
{
    public static class TextoFiscal
    {
        /// <summary>
        /// A text as an NFe field takes it: no diacritics, no line breaks or control characters,
        /// single spaces, trimmed. null gives "".
        /// </summary>
        public static string LimparParaNFe(string texto)
        {
            if (texto == null)
            {
                return "";
            }
            string semAcento = new string(texto.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .Select(c => char.IsControl(c) ? ' ' : c).ToArray()).Normalize(NormalizationForm.FormC);
            return Regex.Replace(semAcento, @"\s+", " ").Trim();
        }
    }
}
