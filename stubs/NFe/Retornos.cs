// Stand-in for the NFe/NFC-e library's model of the answers, events and voiding (layout 4.00 and
// event layout 1.00), written from what 002_PelmeNo's Form1.cs sets and reads.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Unimake.Business.DFe.Servicos;

namespace Unimake.Business.DFe.Xml.NFe
{
    [XmlRoot("nfeProc")]
    public class NfeProc : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("NFe")] public NFe NFe { get; set; }
        [XmlElement("protNFe")] public ProtNFe ProtNFe { get; set; }
    }

    public class ProtNFe
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("infProt")] public InfProt InfProt { get; set; }
    }

    public class InfProt
    {
        /// <summary>
        /// An answer carrying tpAmb 2 (the test environment) cannot be deserialized with this stub,
        /// here or in the other answers, because its TipoAmbiente has no member for code 2.
        /// XmlSerializer throws on the unknown value, while the library's enum reads it as
        /// Homologacao.
        /// </summary>
        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("verAplic")] public string VerAplic { get; set; }
        [XmlElement("chNFe")] public string ChNFe { get; set; }
        [XmlElement("dhRecbto")] public DateTime DhRecbto { get; set; }
        [XmlElement("nProt")] public string NProt { get; set; }
        [XmlElement("digVal")] public string DigVal { get; set; }
        [XmlElement("cStat")] public int CStat { get; set; }
        [XmlElement("xMotivo")] public string XMotivo { get; set; }
    }

    [XmlRoot("retEnviNFe")]
    public class RetEnviNFe : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("verAplic")] public string VerAplic { get; set; }
        [XmlElement("cStat")] public int CStat { get; set; }
        [XmlElement("xMotivo")] public string XMotivo { get; set; }
        [XmlElement("cUF")] public UFBrasil CUF { get; set; }
        [XmlElement("dhRecbto")] public DateTime DhRecbto { get; set; }
        [XmlElement("protNFe")] public ProtNFe ProtNFe { get; set; }
    }

    [XmlRoot("envEvento")]
    public class EnvEvento : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("idLote")] public string IdLote { get; set; }
        [XmlElement("evento")] public List<Evento> Evento { get; set; }
    }

    public class Evento
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("infEvento")] public InfEvento InfEvento { get; set; }
        [XmlAnyElement] public XmlElement Signature { get; set; }
    }

    public class InfEvento
    {
        public InfEvento() { }

        public InfEvento(DetEventoCanc detEvento)
        {
            DetEvento = detEvento;
        }

        /// <summary>"ID" + event type + key + sequence, as the layout builds it.</summary>
        [XmlAttribute("Id")]
        public string Id
        {
            get => "ID" + (int)TpEvento + ChNFe + NSeqEvento.ToString("00");
            set { }
        }

        [XmlElement("cOrgao")] public UFBrasil COrgao { get; set; }
        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("CNPJ")] public string CNPJ { get; set; }
        [XmlElement("chNFe")] public string ChNFe { get; set; }
        [XmlElement("dhEvento")] public DateTime DhEvento { get; set; }
        [XmlElement("tpEvento")] public TipoEventoNFe TpEvento { get; set; }
        [XmlElement("nSeqEvento")] public int NSeqEvento { get; set; }
        [XmlElement("verEvento")] public string VerEvento { get; set; }
        [XmlElement("detEvento")] public DetEventoCanc DetEvento { get; set; }
    }

    public class DetEventoCanc
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("descEvento")] public string DescEvento { get => "Cancelamento"; set { } }
        [XmlElement("nProt")] public string NProt { get; set; }
        [XmlElement("xJust")] public string XJust { get; set; }
    }

    [XmlRoot("retEnvEvento")]
    public class RetEnvEvento : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("idLote")] public string IdLote { get; set; }
        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("verAplic")] public string VerAplic { get; set; }
        [XmlElement("cOrgao")] public UFBrasil COrgao { get; set; }
        [XmlElement("cStat")] public int CStat { get; set; }
        [XmlElement("xMotivo")] public string XMotivo { get; set; }
        [XmlElement("retEvento")] public List<RetEvento> RetEvento { get; set; }
    }

    [XmlRoot("retEvento")]
    public class RetEvento : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("infEvento")] public RetEventoInfEvento InfEvento { get; set; }
    }

    public class RetEventoInfEvento
    {
        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("verAplic")] public string VerAplic { get; set; }
        [XmlElement("cOrgao")] public UFBrasil COrgao { get; set; }
        [XmlElement("cStat")] public int CStat { get; set; }
        [XmlElement("xMotivo")] public string XMotivo { get; set; }
        [XmlElement("chNFe")] public string ChNFe { get; set; }
        /// <summary>
        /// In the same way, a retEvento for any event type other than 110111 fails to deserialize
        /// here. The library's TipoEventoNFe holds the other NFe event types as well.
        /// </summary>
        [XmlElement("tpEvento")] public TipoEventoNFe TpEvento { get; set; }
        [XmlElement("nSeqEvento")] public int NSeqEvento { get; set; }
        [XmlElement("dhRegEvento")] public DateTime DhRegEvento { get; set; }
        [XmlElement("nProt")] public string NProt { get; set; }
    }

    [XmlRoot("inutNFe")]
    public class InutNFe : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("infInut")] public InutNFeInfInut InfInut { get; set; }
        [XmlAnyElement] public XmlElement Signature { get; set; }
    }

    public class InutNFeInfInut
    {
        /// <summary>"ID" + state + year + CNPJ + model + series + first and last number.</summary>
        [XmlAttribute("Id")]
        public string Id
        {
            get => "ID" + (int)CUF + Ano + CNPJ + (int)Mod + Serie.ToString("000") + NNFIni.ToString("000000000") + NNFFin.ToString("000000000");
            set { }
        }

        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("xServ")] public string XServ { get => "INUTILIZAR"; set { } }
        [XmlElement("cUF")] public UFBrasil CUF { get; set; }
        [XmlElement("ano")] public string Ano { get; set; }
        [XmlElement("CNPJ")] public string CNPJ { get; set; }
        [XmlElement("mod")] public ModeloDFe Mod { get; set; }
        [XmlElement("serie")] public int Serie { get; set; }
        [XmlElement("nNFIni")] public int NNFIni { get; set; }
        [XmlElement("nNFFin")] public int NNFFin { get; set; }
        [XmlElement("xJust")] public string XJust { get; set; }
    }

    [XmlRoot("retInutNFe")]
    public class RetInutNFe : XMLBase
    {
        [XmlAttribute("versao")] public string Versao { get; set; }
        [XmlElement("infInut")] public RetInutNFeInfInut InfInut { get; set; }
    }

    public class RetInutNFeInfInut
    {
        [XmlElement("tpAmb")] public TipoAmbiente TpAmb { get; set; }
        [XmlElement("verAplic")] public string VerAplic { get; set; }
        [XmlElement("cStat")] public int CStat { get; set; }
        [XmlElement("xMotivo")] public string XMotivo { get; set; }
        [XmlElement("cUF")] public UFBrasil CUF { get; set; }
        [XmlElement("dhRecbto")] public DateTime DhRecbto { get; set; }
        [XmlElement("nProt")] public string NProt { get; set; }
    }
}
