/*
 * Plain record with five integers, a DateTime, eight strings and twelve double amounts and
 * percentages. Nothing here links the amounts, so LIQUIDO is stored as given rather than computed
 * from BRUTO, DESCONTO or ACRESCIM.
 */
using System;

namespace DBNfce
{
    public class TSLV010
    {
        public  int      SEQ        { get; set; }
        public  string   CUPOM      { get; set; }
        /// <summary>
        /// DATA holds the date as a DateTime, while the start and end times are separate strings in
        /// HORAINI and HORAFIM, so a caller must combine them to get a full timestamp.
        /// </summary>
        public System.DateTime DATA { get; set; }
        public  string   HORAINI    { get; set; }
        public  string   HORAFIM    { get; set; }
        public  double   BRUTO      { get; set; }
        public  string   CPF        { get; set; }
        public  double   VICMS      { get; set; }
        public  double   PORDES     { get; set; }
        public  double   DESCONTO   { get; set; }
        public  double   VIPI       { get; set; }
        public  double   VPIS       { get; set; }
        public  double   VCOFINS    { get; set; }
        public  double   VIBPT      { get; set; }
        public  double   VOUTRO     { get; set; }
        public  double   LIQUIDO    { get; set; }
        public  double   ACRESCIM   { get; set; }
        public  double   PORACRE    { get; set; }
        public  string   SERIENFCE  { get; set; }
        public  int      CODFORM    { get; set; }
        public  int      CONTRI     { get; set; }
        public string CHAVE { get; set; }
        public string PROTNFCE { get; set; }
        public string NFCEID { get; set; }
        /// <summary>
        /// NNFCE is an int and SERIENFCE a string, so pairing this row with NNFCE2 needs a
        /// conversion on the series but not on the number.
        /// </summary>
        public int NNFCE { get; set; }
        public int CODCLI { get; set; }
    }
}
