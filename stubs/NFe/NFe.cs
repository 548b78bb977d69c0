// Stand-in for the NFe/NFC-e library's model of the authorization request (enviNFe, layout 4.00),
// written from what 002_PelmeNo's Nfce.cs and Form1.cs set and read. Element names follow the
// layout; null members are left out of the XML.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Unimake.Business.DFe.Servicos;

namespace Unimake.Business.DFe.Xml.NFe
{
    [XmlRoot("enviNFe")]
    public class EnviNFe : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("idLote")] public string IdLote { get; set; }
        [XmlElement("indSinc")] public SimNao IndSinc { get; set; }
        [XmlElement("NFe")] public List<NFe> NFe { get; set; }
    }

    public class NFe
    {
        [XmlElement("infNFe")] public InfNFe InfNFeField { get; set; }
        [XmlElement("infNFeSupl")] public InfNFeSupl InfNFeSupl { get; set; }
        /// <summary>The XML-DSig Signature element that Executar adds.</summary>
        [XmlAnyElement] public XmlElement Signature { get; set; }
    }

    public class InfNFe
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        /// <summary>
        /// In this stub the Id is written exactly as assigned. The library builds it as "NFe"
        /// followed by the access key, which it derives from the ide and emit fields along with the
        /// key's check digit.
        /// </summary>
        [XmlAttribute("Id")] public string Id { get; set; }
        [XmlElement("ide")] public Ide Ide { get; set; }
        [XmlElement("emit")] public Emit Emit { get; set; }
        [XmlElement("dest")] public Dest Dest { get; set; }
        [XmlElement("det")] public List<Det> Det { get; set; }
        [XmlElement("total")] public Total Total { get; set; }
        [XmlElement("transp")] public Transp Transp { get; set; }
        [XmlElement("pag")] public Pag Pag { get; set; }
    }

    public class Ide
    {
        [XmlElement("cUF")] public UFBrasil CUF { get; set; }
        [XmlElement("cNF")] public string CNF { get; set; }
        [XmlElement("natOp")] public string NatOp { get; set; }
        [XmlElement("mod")] public ModeloDFe Mod { get; set; }
        [XmlElement("serie")] public int Serie { get; set; }
        [XmlElement("nNF")] public int NNF { get; set; }
        /// <summary>
        /// Here a DateTime is written the way XmlSerializer writes one: with the offset, and with
        /// fractional seconds whenever the value has them. The library writes dhEmi and dhSaiEnt as
        /// yyyy-MM-ddTHH:mm:sszzz.
        /// </summary>
        [XmlElement("dhEmi")] public DateTime DhEmi { get; set; }
        /// <summary>
        /// Because this is a plain DateTime, it is written even when never set, as
        /// 0001-01-01T00:00:00. The library leaves dhSaiEnt out when it is not set.
        /// </summary>
        [XmlElement("dhSaiEnt")] public DateTime DhSaiEnt { get; set; }
        [XmlElement("tpNF")] public TipoOperacao TpNF { get; set; }
        [XmlElement("idDest")] public DestinoOperacao IdDest { get; set; }
        [XmlElement("cMunFG")] public int CMunFG { get; set; }
        [XmlElement("tpImp")] public FormatoImpressaoDANFE TpImp { get; set; }
        [XmlElement("tpEmis")] public TipoEmissao TpEmis { get; set; }
        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("finNFe")] public FinalidadeNFe FinNFe { get; set; }
        [XmlElement("indFinal")] public SimNao IndFinal { get; set; }
        [XmlElement("indPres")] public IndicadorPresenca IndPres { get; set; }
        [XmlElement("procEmi")] public ProcessoEmissao ProcEmi { get; set; }
        [XmlElement("verProc")] public string VerProc { get; set; }
    }

    public class Emit
    {
        [XmlElement("CNPJ")] public string CNPJ { get; set; }
        [XmlElement("xNome")] public string XNome { get; set; }
        [XmlElement("xFant")] public string XFant { get; set; }
        [XmlElement("enderEmit")] public EnderEmit EnderEmit { get; set; }
        [XmlElement("IE")] public string IE { get; set; }
        [XmlElement("IM")] public string IM { get; set; }
        [XmlElement("CNAE")] public string CNAE { get; set; }
        [XmlElement("CRT")] public CRT CRT { get; set; }
    }

    public class EnderDest
    {
        [XmlElement("xLgr")] public string XLgr { get; set; }
        [XmlElement("nro")] public string Nro { get; set; }
        [XmlElement("xBairro")] public string XBairro { get; set; }
        [XmlElement("cMun")] public int CMun { get; set; }
        [XmlElement("xMun")] public string XMun { get; set; }
        /// <summary>The layout writes the state's letters here, not its code.</summary>
        [XmlIgnore] public UFBrasil UF { get; set; }
        [XmlElement("UF")] public string UFField { get => UF.ToString(); set => UF = (UFBrasil)Enum.Parse(typeof(UFBrasil), value); }
        [XmlElement("CEP")] public string CEP { get; set; }
    }

    public class EnderEmit : EnderDest
    {
        [XmlElement("fone")] public string Fone { get; set; }
    }

    public class Dest
    {
        [XmlElement("CNPJ")] public string CNPJ { get; set; }
        [XmlElement("CPF")] public string CPF { get; set; }
        [XmlElement("xNome")] public string XNome { get; set; }
        [XmlElement("enderDest")] public EnderDest EnderDest { get; set; }
        [XmlElement("indIEDest")] public IndicadorIEDestinatario IndIEDest { get; set; }
    }

    public class Det
    {
        [XmlAttribute("nItem")] public int NItem { get; set; }
        [XmlElement("prod")] public Prod Prod { get; set; }
        [XmlElement("imposto")] public Imposto Imposto { get; set; }
    }

    public class Prod
    {
        [XmlElement("cProd")] public string CProd { get; set; }
        [XmlElement("cEAN")] public string CEAN { get; set; }
        [XmlElement("xProd")] public string XProd { get; set; }
        [XmlElement("NCM")] public string NCM { get; set; }
        [XmlElement("cBenef")] public string CBenef { get; set; }
        [XmlElement("CFOP")] public string CFOP { get; set; }
        [XmlElement("uCom")] public string UCom { get; set; }
        /// <summary>
        /// A decimal is written with the scale it carries, so 1m becomes "1" and 1.5000m becomes
        /// "1.5000". The library formats qCom, vUnCom, qTrib and vUnTrib to a fixed number of
        /// decimals.
        /// </summary>
        [XmlElement("qCom")] public decimal QCom { get; set; }
        [XmlElement("vUnCom")] public decimal VUnCom { get; set; }
        /// <summary>
        /// Every double in this stub is written as XmlSerializer writes it: as shortest round-trip
        /// text (10.5 as "10.5", 0 as "0") and even when zero. The library writes amounts with two
        /// decimals ("10.50") and leaves out optional values at zero, such as vDesc, vOutro and
        /// vTroco.
        /// </summary>
        [XmlElement("vProd")] public double VProd { get; set; }
        [XmlElement("cEANTrib")] public string CEANTrib { get; set; }
        [XmlElement("uTrib")] public string UTrib { get; set; }
        [XmlElement("qTrib")] public decimal QTrib { get; set; }
        [XmlElement("vUnTrib")] public decimal VUnTrib { get; set; }
        [XmlElement("vDesc")] public double VDesc { get; set; }
        [XmlElement("vOutro")] public double VOutro { get; set; }
        [XmlElement("indTot")] public SimNao IndTot { get; set; }
        [XmlElement("xPed")] public string XPed { get; set; }
        [XmlElement("nItemPed")] public string NItemPed { get; set; }
        [XmlElement("comb")] public List<Comb> Comb { get; set; }
    }

    public class Comb
    {
        [XmlElement("cProdANP")] public string CProdANP { get; set; }
        [XmlElement("descANP")] public string DescANP { get; set; }
        [XmlElement("pGLP")] public double PGLP { get; set; }
        [XmlElement("pGNn")] public double PGNn { get; set; }
        [XmlElement("pGNi")] public double PGNi { get; set; }
        [XmlElement("vPart")] public double VPart { get; set; }
        [XmlElement("CODIF")] public string CODIF { get; set; }
        [XmlIgnore] public UFBrasil UFCons { get; set; }
        [XmlElement("UFCons")] public string UFConsField { get => UFCons.ToString(); set => UFCons = (UFBrasil)Enum.Parse(typeof(UFBrasil), value); }
        [XmlElement("CIDE")] public CIDE CIDE { get; set; }
    }

    public class CIDE
    {
        [XmlElement("qBCProd")] public double QBCProd { get; set; }
        [XmlElement("vAliqProd")] public double VAliqProd { get; set; }
        [XmlElement("vCIDE")] public double VCIDE { get; set; }
    }

    public class Imposto
    {
        [XmlElement("vTotTrib")] public double VTotTrib { get; set; }
        [XmlElement("ICMS")] public ICMS ICMS { get; set; }
        [XmlElement("PIS")] public PIS PIS { get; set; }
        [XmlElement("COFINS")] public COFINS COFINS { get; set; }
        [XmlElement("IBSCBS")] public IBSCBS IBSCBS { get; set; }
    }

    public class ICMS
    {
        public ICMS00 ICMS00 { get; set; }
        public ICMS02 ICMS02 { get; set; }
        public ICMS10 ICMS10 { get; set; }
        public ICMS15 ICMS15 { get; set; }
        public ICMS20 ICMS20 { get; set; }
        public ICMS30 ICMS30 { get; set; }
        public ICMS40 ICMS40 { get; set; }
        public ICMS51 ICMS51 { get; set; }
        public ICMS53 ICMS53 { get; set; }
        public ICMS60 ICMS60 { get; set; }
        public ICMS61 ICMS61 { get; set; }
        public ICMS70 ICMS70 { get; set; }
        public ICMS90 ICMS90 { get; set; }
        public ICMSSN101 ICMSSN101 { get; set; }
        public ICMSSN102 ICMSSN102 { get; set; }
        public ICMSSN201 ICMSSN201 { get; set; }
        public ICMSSN202 ICMSSN202 { get; set; }
        public ICMSSN500 ICMSSN500 { get; set; }
        public ICMSSN900 ICMSSN900 { get; set; }
    }

    /// <summary>The groups that carry only the origin and the CST.</summary>
    public class ICMSCST
    {
        [XmlElement("orig")] public OrigemMercadoria Orig { get; set; }
        [XmlElement("CST")] public string CST { get; set; }
    }

    /// <summary>The groups that also carry the ICMS of the operation; pRedBC only where set.</summary>
    public class ICMSProprio : ICMSCST
    {
        [XmlElement("modBC")] public ModalidadeBaseCalculoICMS ModBC { get; set; }
        [XmlElement("pRedBC")] public double PRedBC { get; set; }
        [XmlElement("vBC")] public double VBC { get; set; }
        [XmlElement("pICMS")] public double PICMS { get; set; }
        [XmlElement("vICMS")] public double VICMS { get; set; }
        public bool ShouldSerializePRedBC() => PRedBC != 0;
    }

    public class ICMS00 : ICMSProprio { }
    public class ICMS02 : ICMSCST { }
    public class ICMS10 : ICMSProprio { }
    public class ICMS15 : ICMSCST { }
    public class ICMS20 : ICMSProprio { }
    public class ICMS30 : ICMSCST { }
    public class ICMS40 : ICMSCST { }
    public class ICMS51 : ICMSProprio { }
    public class ICMS53 : ICMSCST { }
    public class ICMS60 : ICMSCST { }
    public class ICMS61 : ICMSCST
    {
        [XmlElement("qBCMonoRet")] public decimal QBCMonoRet { get; set; }
    }
    public class ICMS70 : ICMSProprio { }
    public class ICMS90 : ICMSProprio { }

    /// <summary>The Simples Nacional groups: origin and CSOSN.</summary>
    public class ICMSSN
    {
        [XmlElement("orig")] public OrigemMercadoria Orig { get; set; }
        [XmlElement("CSOSN")] public string CSOSN { get; set; }
    }

    public class ICMSSN101 : ICMSSN { }
    public class ICMSSN102 : ICMSSN { }
    public class ICMSSN201 : ICMSSN { }
    public class ICMSSN202 : ICMSSN { }
    public class ICMSSN500 : ICMSSN { }
    public class ICMSSN900 : ICMSSN
    {
        /// <summary>
        /// The library's ICMSSN900 follows the layout, which has vBC between modBC and pRedBC; this
        /// one has no vBC. Here pRedBC is also written even at 0, since this class has no
        /// ShouldSerialize method like the one ICMSProprio has.
        /// </summary>
        [XmlElement("modBC")] public ModalidadeBaseCalculoICMS ModBC { get; set; }
        [XmlElement("pRedBC")] public double PRedBC { get; set; }
        [XmlElement("pICMS")] public double PICMS { get; set; }
        [XmlElement("vICMS")] public double VICMS { get; set; }
    }

    public class PIS
    {
        public PISAliq PISAliq { get; set; }
        public PISNT PISNT { get; set; }
        public PISOutr PISOutr { get; set; }
    }

    public class PISNT
    {
        [XmlElement("CST")] public string CST { get; set; }
    }

    public class PISAliq : PISNT
    {
        [XmlElement("vBC")] public double VBC { get; set; }
        [XmlElement("pPIS")] public double PPIS { get; set; }
        [XmlElement("vPIS")] public double VPIS { get; set; }
    }

    public class PISOutr : PISAliq { }

    public class COFINS
    {
        public COFINSAliq COFINSAliq { get; set; }
        public COFINSNT COFINSNT { get; set; }
        public COFINSOutr COFINSOutr { get; set; }
    }

    public class COFINSNT
    {
        [XmlElement("CST")] public string CST { get; set; }
    }

    public class COFINSAliq : COFINSNT
    {
        [XmlElement("vBC")] public double VBC { get; set; }
        [XmlElement("pCOFINS")] public double PCOFINS { get; set; }
        [XmlElement("vCOFINS")] public double VCOFINS { get; set; }
    }

    public class COFINSOutr : COFINSAliq { }

    public class IBSCBS
    {
        [XmlElement("CST")] public string CST { get; set; }
        [XmlElement("cClassTrib")] public string CClassTrib { get; set; }
        [XmlElement("gIBSCBS")] public GIBSCBS GIBSCBS { get; set; }
        [XmlElement("gIBSCBSMono")] public GIBSCBSMono GIBSCBSMono { get; set; }
    }

    public class GIBSCBS
    {
        [XmlElement("vBC")] public double VBC { get; set; }
        [XmlElement("gIBSUF")] public GIBSUF GIBSUF { get; set; }
        [XmlElement("gIBSMun")] public GIBSMun GIBSMun { get; set; }
        [XmlElement("vIBS")] public double VIBS { get; set; }
        [XmlElement("gCBS")] public GCBS GCBS { get; set; }
    }

    public class GIBSUF
    {
        [XmlElement("pIBSUF")] public double PIBSUF { get; set; }
        [XmlElement("gRed")] public GRed GRed { get; set; }
        [XmlElement("vIBSUF")] public double VIBSUF { get; set; }
    }

    public class GIBSMun
    {
        [XmlElement("pIBSMun")] public double PIBSMun { get; set; }
        [XmlElement("gRed")] public GRed GRed { get; set; }
        [XmlElement("vIBSMun")] public double VIBSMun { get; set; }
    }

    public class GCBS
    {
        [XmlElement("pCBS")] public double PCBS { get; set; }
        [XmlElement("gRed")] public GRed GRed { get; set; }
        [XmlElement("vCBS")] public double VCBS { get; set; }
    }

    public class GRed
    {
        [XmlElement("pRedAliq")] public double PRedAliq { get; set; }
        [XmlElement("pAliqEfet")] public double PAliqEfet { get; set; }
    }

    public class GIBSCBSMono
    {
        [XmlElement("gMonoRet")] public GMonoRet GMonoRet { get; set; }
        [XmlElement("vTotIBSMonoItem")] public double VTotIBSMonoItem { get; set; }
        [XmlElement("vTotCBSMonoItem")] public double VTotCBSMonoItem { get; set; }
    }

    public class GMonoRet
    {
        [XmlElement("qBCMonoRet")] public double QBCMonoRet { get; set; }
        [XmlElement("adRemIBSRet")] public double AdRemIBSRet { get; set; }
        [XmlElement("vIBSMonoRet")] public double VIBSMonoRet { get; set; }
        [XmlElement("adRemCBSRet")] public double AdRemCBSRet { get; set; }
        [XmlElement("vCBSMonoRet")] public double VCBSMonoRet { get; set; }
    }

    public class Total
    {
        [XmlElement("ICMSTot")] public ICMSTot ICMSTot { get; set; }
        [XmlElement("IBSCBSTot")] public IBSCBSTot IBSCBSTot { get; set; }
    }

    public class ICMSTot
    {
        [XmlElement("vBC")] public double VBC { get; set; }
        [XmlElement("vICMS")] public double VICMS { get; set; }
        [XmlElement("vICMSDeson")] public double VICMSDeson { get; set; }
        [XmlElement("vFCP")] public double VFCP { get; set; }
        [XmlElement("vBCST")] public double VBCST { get; set; }
        [XmlElement("vST")] public double VST { get; set; }
        [XmlElement("vFCPST")] public double VFCPST { get; set; }
        [XmlElement("vFCPSTRet")] public double VFCPSTRet { get; set; }
        [XmlElement("qBCMonoRet")] public double QBCMonoRet { get; set; }
        [XmlElement("vICMSMonoRet")] public double VICMSMonoRet { get; set; }
        [XmlElement("vProd")] public double VProd { get; set; }
        [XmlElement("vFrete")] public double VFrete { get; set; }
        [XmlElement("vSeg")] public double VSeg { get; set; }
        [XmlElement("vDesc")] public double VDesc { get; set; }
        [XmlElement("vII")] public double VII { get; set; }
        [XmlElement("vIPI")] public double VIPI { get; set; }
        [XmlElement("vIPIDevol")] public double VIPIDevol { get; set; }
        [XmlElement("vPIS")] public double VPIS { get; set; }
        [XmlElement("vCOFINS")] public double VCOFINS { get; set; }
        [XmlElement("vOutro")] public double VOutro { get; set; }
        [XmlElement("vNF")] public double VNF { get; set; }
        [XmlElement("vTotTrib")] public double VTotTrib { get; set; }
    }

    public class IBSCBSTot
    {
        [XmlElement("vBCIBSCBS")] public double VBCIBSCBS { get; set; }
        [XmlElement("gIBS")] public GIBSTot GIBS { get; set; }
        [XmlElement("gCBS")] public GCBSTot GCBS { get; set; }
    }

    public class GIBSTot
    {
        [XmlElement("gIBSUF")] public GIBSUFTot GIBSUF { get; set; }
        [XmlElement("gIBSMun")] public GIBSMunTot GIBSMun { get; set; }
        [XmlElement("vIBS")] public double VIBS { get; set; }
    }

    public class GIBSUFTot
    {
        [XmlElement("vIBSUF")] public double VIBSUF { get; set; }
    }

    public class GIBSMunTot
    {
        [XmlElement("vIBSMun")] public double VIBSMun { get; set; }
    }

    public class GCBSTot
    {
        [XmlElement("vCBS")] public double VCBS { get; set; }
    }

    public class Transp
    {
        [XmlElement("modFrete")] public ModalidadeFrete ModFrete { get; set; }
    }

    public class Pag
    {
        [XmlElement("detPag")] public List<DetPag> DetPag { get; set; }
        [XmlElement("vTroco")] public double VTroco { get; set; }
    }

    public class DetPag
    {
        [XmlElement("indPag")] public IndicadorPagamento IndPag { get; set; }
        [XmlElement("tPag")] public MeioPagamento TPag { get; set; }
        [XmlElement("xPag")] public string XPag { get; set; }
        [XmlElement("vPag")] public double VPag { get; set; }
    }

    public class InfNFeSupl
    {
        [XmlElement("qrCode")] public string QrCode { get; set; }
        [XmlElement("urlChave")] public string UrlChave { get; set; }
    }
}
