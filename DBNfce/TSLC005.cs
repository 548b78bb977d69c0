/*
 * Plain record: two integers and two strings, with no behavior.
 */
namespace DBNfce
{
    public class TSLC005
    {
        public int CODIGO { get; set; }
        public string DESCRICAO { get; set; }
        public int NDIA1 { get; set; }
        public string FSAT { get; set; }
    }
}
