/*
 * Plain record keyed by an integer CODIGO, with six string codes and seven double values; doubles
 * carry binary rounding, so values read into them may need rounding before being formatted.
 */
namespace DBNfce
{
    public class TSLC003
    {
        public  int    CODIGO        { get; set; }               
        public  string CODBAR        { get; set; }             
        public  string CEST          { get; set; }
        public double FRETE { get; set; }
        public string CODIF { get; set; }
        public string DESCANP { get; set; }
        public double PGLP { get; set; }
        public double PGNN { get; set; }
        public double PGNI { get; set; }
        public double VPART { get; set; }
        public string CODANP { get; set; }
        public double ALICIDE { get; set; }
        public double BCCIDE { get; set; }
        public string CBENEF { get; set; }
    }
}
