/*
 * Plain record with one string and six integer properties and no behavior.
 */
namespace DBNfce
{
    public class NNFCE2
    {
        public int CODIGO { get; set; }
        public int NUMERO { get; set; }
        public string CHAVE { get; set; }
        public int SERIE { get; set; }
        public int IMP { get; set; }
        public int VERIFICADO { get; set; }
        public int SEQ_VENDA { get; set; }

    }
}
