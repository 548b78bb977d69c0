/*
 * Plain settable record with four integer fields and sixteen string fields, and no behavior or
 * validation.
 */
namespace DBNfce
{
    public class TSC008A
    {
        public int EMPCOD { get; set; }
        public string EMPNOM { get; set; }
        public string EMPNUM { get; set; }
        public string EMPCNPJ { get; set; }
        public int NRO_NF { get; set; }
        public int SEQTS { get; set; }
        /// <summary>
        /// SERIENF is a string here, while NNFCE2.SERIE is an int, so callers comparing series
        /// values across the two must convert one side.
        /// </summary>
        public string SERIENF { get; set; }
        public int AMBNFE { get; set; }
        public string TPEMIS { get; set; }
        public string CODUF { get; set; }
        public string EMPCEP { get; set; }
        public string EMPEST { get; set; }
        public string EMPBAI { get; set; }
        public string EMPEND { get; set; }
        public string EMPIE { get; set; }
        public string CODMUN { get; set; }
        public string EMPCIDAD { get; set; }
        public string CNAE { get; set; }
        public string CRT { get; set; }
        public string CPFCONT { get; set; }
    }
}
