/*
 * Builds a 44-digit key by zero-padding each numeric field to a fixed width, joining the fields
 * with the CNPJ digits into 43 digits, and appending a modulus-11 check digit computed over them.
 */
using System;
using System.Linq;
using System.Text;

namespace PelmeNo
{
    public static class ChaveUtils
    {
        public static string GerarChaveNFe(int cUF, DateTime data, string cnpjEmitente, int modelo, int serie, int numero, int tpEmis, int cNF)
        {
            if (cnpjEmitente == null)
            {
                throw new ArgumentNullException(nameof(cnpjEmitente));
            }

            // Keeps only the digits, so input with punctuation still yields the required 14.
            var cnpjDigits = new string(cnpjEmitente.Where(char.IsDigit).ToArray());
            if (cnpjDigits.Length != 14)
            {
                throw new ArgumentException("CNPJ deve ter 14 dígitos numéricos.");
            }

            // Padding only sets a minimum width; an oversized value widens its field and fails the
            // 43-digit check below.
            string cUFStr = cUF.ToString("00");
            string AAMM = data.ToString("yyMM");
            string modeloStr = modelo.ToString("00");
            string serieStr = serie.ToString("000");
            string numeroStr = numero.ToString("000000000");
            // This field is not padded, so tpEmis must be a single digit: 2+4+14+2+3+9+1+8 = 43.
            string tpEmisStr = tpEmis.ToString();
            string cNFStr = cNF.ToString("00000000");

            var sb = new StringBuilder();
            sb.Append(cUFStr)
              .Append(AAMM)
              .Append(cnpjDigits)
              .Append(modeloStr)
              .Append(serieStr)
              .Append(numeroStr)
              .Append(tpEmisStr)
              .Append(cNFStr);

            if (sb.Length != 43)
            {
                throw new InvalidOperationException("A sequência sem DV deve ter exatamente 43 dígitos.");
            }

            int soma = 0;
            int peso = 2;
            // Weights run from 2 to 9 starting at the rightmost digit, then restart at 2.
            for (int i = sb.Length - 1; i >= 0; i--)
            {
                int digit = sb[i] - '0';
                soma += digit * peso;
                peso++;
                if (peso > 9) peso = 2;
            }

            int resto = soma % 11;
            int dv;
            // For example, a remainder of 3 gives 8, and remainders 0 and 1 give 0.
            if (resto == 0 || resto == 1) dv = 0;
            else dv = 11 - resto;

            string chave = sb.ToString() + dv.ToString();
            return chave;
        }
    }
}
