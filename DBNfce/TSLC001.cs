/*
 * Plain record with an integer code and eleven string fields, so numeric-looking values such as
 * CLICEP and NUMERO stay as text and keep any leading zeros.
 */
namespace DBNfce
{
    public class TSLC001
    {
        public int CLICOD { get; set; }
        public string CLINOM { get; set; }
        public string CLIEND { get; set; }
        public string CLIBAI { get; set; }
        public string CLICID { get; set; }
        public string CLIEST { get; set; }
        public string CLICEP { get; set; }
        public string PESSOA { get; set; }
        public string CLICPF { get; set; }
        public string CLICGC { get; set; }
        public string NUMERO { get; set; }
        public string SEQMUN { get; set; }
    }
}
