/*
 * Plain record holding CODPROD, DESCRICAO, UNIT, QUANT and TOTAL, followed by tax values, rates,
 * bases and classification codes as doubles and strings. Nothing here computes or checks TOTAL
 * against UNIT, QUANT, DESCONTO or VOUTROS, so every stored value is used exactly as assigned.
 */
namespace DBNfce
{
    public class TSLV011
    {
        /// <summary>
        /// TOTAL is independent of the other fields. For example, UNIT 2.5 and QUANT 3 do not set
        /// it to 7.5, and it stays whatever was assigned.
        /// </summary>
        public  double   TOTAL       { get; set; }
        public  int      SEQ         { get; set; }
        public  int      CODPROD     { get; set; }
        public  string   DESCRICAO       { get; set; }
        public  double     UNIT     { get; set; }
        public  double   QUANT       { get; set; }
        public  double VICMS { get; set; }
        public  double   VIPI        { get; set; }
        public  double   VPIS        { get; set; }
        public  double   VCOFINS     { get; set; }
        public  double   VCIDE       { get; set; }
        public  double   VIBPT       { get; set; }
        public  string   CODBARRAS       { get; set; }
        public  string   NCM       { get; set; }
        public  string   CFOP       { get; set; }
        /// <summary>
        /// CST, CSTPIS and CSTCOF are strings, so codes with leading zeros keep them.
        /// </summary>
        public  string   CST       { get; set; }
        public  double ALIICMS { get; set; }
        public  string   CSTPIS       { get; set; }
        public  string   UNIDADE      { get; set; }
        public  double   DESCONTO    { get; set; }
        public  double   VOUTROS     { get; set; }
        public  string   CSTCOF       { get; set; }
        public  double   PCOF        { get; set; }
        public  double   PPIS        { get; set; }
        public  double   BPIS        { get; set; }
        public  double   BCOF        { get; set; }
        public  double   QBCPIS      { get; set; }
        public  double   QBCCOF      { get; set; }
        public  string   CODANP      { get; set; }
        public  double   QBCMONORET  { get; set; }
        public  double   ADREMICMSRET{ get; set; }
        public  double   VICMSMONORET{ get; set; }
        public  double   REDUCAO     { get; set; }
        public  string   CCLASSTRIB  { get; set; }
        public  double   ALI_CBS    { get; set; }
        public  double   ALI_IBS    { get; set; }
        public  double   IBS_UF    { get; set; }
        public  double   IBS_MUN    { get; set; }
        public  string   CST_CBS    { get; set; }

        /// <summary>
        /// These four reduction values are plain doubles next to REDUCAO. This class never applies
        /// them to ALI_CBS, ALI_IBS or any base.
        /// </summary>
        public  double REDALI_CBS { get; set; }
        public  double REDBC_CBS { get; set; }
        public  double REDBC_IBS { get; set; }
        public  double REDALI_IBS { get; set; }
    }
}
