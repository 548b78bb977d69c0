/*
 * Plain record: two integer keys, a double VALOR, an integer PRAZO and a text description.
 */
namespace DBNfce
{
    public class TSLV010B
    {
        public int SEQ010B { get; set; }
        public int CODIGO { get; set; }
        public double VALOR { get; set; }
        public int PRAZO { get; set; }
        public string DESCRICAO { get; set; }
    }
}
