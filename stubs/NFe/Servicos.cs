// Stand-in for the NFe/NFC-e library's NFC-e services, written from what 002_PelmeNo's Form1.cs
// calls. Executar signs the request with the configured certificate and hands it to SefazStandIn,
// the in-process stand-in for the tax authority's web service; GravarXmlDistribuicao writes the
// distribution XML (nfeProc, procEventoNFe, procInutNFe) into the given folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Unimake.Business.DFe.Security;
using Unimake.Business.DFe.Xml;
using Unimake.Business.DFe.Xml.NFe;

namespace Unimake.Business.DFe.Servicos
{
    public class Configuracao
    {
        public TipoDFe TipoDFe { get; set; }
        public X509Certificate2 CertificadoDigital { get; set; }
        /// <summary>The CSC (taxpayer's security code) and its id, for the NFC-e QR code.</summary>
        public string CSC { get; set; }
        public int CSCIDToken { get; set; }
    }
}

namespace Unimake.Business.DFe.Servicos.NFCe
{
    public class Autorizacao
    {
        /// <summary>The issuing state's QR code query page and key query page.</summary>
        private static readonly Dictionary<UFBrasil, string[]> enderecos = new Dictionary<UFBrasil, string[]>
        {
            [UFBrasil.SP] = new[] { "https://www.nfce.fazenda.sp.gov.br/NFCeConsultaPublica/Paginas/ConsultaQRCode.aspx", "https://www.nfce.fazenda.sp.gov.br/consulta" },
        };

        private readonly EnviNFe enviNFe;
        private readonly Configuracao configuracao;
        private XmlDocument enviado;

        public Autorizacao(EnviNFe enviNFe, Configuracao configuracao)
        {
            this.enviNFe = enviNFe;
            this.configuracao = configuracao;
        }

        public RetEnviNFe Result { get; private set; }

        /// <summary>The NFe as it was sent, signed and with its QR code, with its protocol.</summary>
        public NfeProc NfeProcResult => new NfeProc { Versao = "4.00", NFe = XmlHelper.Deserialize<EnviNFe>(enviado).NFe[0], ProtNFe = Result.ProtNFe };

        public void Executar()
        {
            foreach (NFe nfe in enviNFe.NFe)
            {
                nfe.InfNFeSupl = GerarQrCode(nfe.InfNFeField);
            }
            enviado = Assinatura.Assinar(enviNFe.GerarXML(), "infNFe", configuracao.CertificadoDigital);
            Result = XmlHelper.Deserialize<RetEnviNFe>(SefazStandIn.Autorizar(enviado));
        }

        /// <summary>QR code version 2: key|2|tpAmb|CSC id|SHA-1 in hex of that text followed by the CSC.</summary>
        private InfNFeSupl GerarQrCode(InfNFe infNFe)
        {
            if (!enderecos.TryGetValue(infNFe.Ide.CUF, out string[] endereco))
            {
                throw new NotSupportedException("Sem endereço de consulta do QR Code para a UF " + infNFe.Ide.CUF);
            }
            string dados = infNFe.Id.Substring(3) + "|2|" + (int)infNFe.Ide.TpAmb + "|" + configuracao.CSCIDToken;
            using (var sha1 = SHA1.Create())
            {
                string hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(dados + configuracao.CSC))).Replace("-", "");
                return new InfNFeSupl { QrCode = endereco[0] + "?p=" + dados + "|" + hash, UrlChave = endereco[1] };
            }
        }

        public void GravarXmlDistribuicao(string pasta)
        {
            NfeProcResult.GerarXML().Save(Path.Combine(pasta, Result.ProtNFe.InfProt.ChNFe + "-procnfe.xml"));
        }
    }

    public class RecepcaoEvento
    {
        private readonly EnvEvento envEvento;
        private readonly Configuracao configuracao;
        private XmlDocument enviado;

        public RecepcaoEvento(EnvEvento envEvento, Configuracao configuracao)
        {
            this.envEvento = envEvento;
            this.configuracao = configuracao;
        }

        public RetEnvEvento Result { get; private set; }

        public void Executar()
        {
            enviado = Assinatura.Assinar(envEvento.GerarXML(), "infEvento", configuracao.CertificadoDigital);
            Result = XmlHelper.Deserialize<RetEnvEvento>(SefazStandIn.RecepcaoEvento(enviado));
        }

        /// <summary>Writes one procEventoNFe for each event that was registered.</summary>
        public void GravarXmlDistribuicao(string pasta)
        {
            XmlNodeList eventos = enviado.GetElementsByTagName("evento", XMLBase.Namespace);
            for (int i = 0; i < Result.RetEvento.Count; i++)
            {
                RetEventoInfEvento inf = Result.RetEvento[i].InfEvento;
                if (inf.CStat == 135 || inf.CStat == 155)
                {
                    Assinatura.Proc("procEventoNFe", "1.00", eventos[i], Result.RetEvento[i].GerarXML())
                        .Save(Path.Combine(pasta, inf.ChNFe + "_" + (int)inf.TpEvento + "_" + inf.NSeqEvento.ToString("00") + "-proceventonfe.xml"));
                }
            }
        }
    }

    public class Inutilizacao
    {
        private readonly InutNFe inutNFe;
        private readonly Configuracao configuracao;
        private XmlDocument enviado;

        public Inutilizacao(InutNFe inutNFe, Configuracao configuracao)
        {
            this.inutNFe = inutNFe;
            this.configuracao = configuracao;
        }

        public RetInutNFe Result { get; private set; }

        public void Executar()
        {
            enviado = Assinatura.Assinar(inutNFe.GerarXML(), "infInut", configuracao.CertificadoDigital);
            Result = XmlHelper.Deserialize<RetInutNFe>(SefazStandIn.Inutilizar(enviado));
        }

        public void GravarXmlDistribuicao(string pasta)
        {
            if (Result.InfInut.CStat == 102)
            {
                Assinatura.Proc("procInutNFe", "4.00", enviado.DocumentElement, Result.GerarXML())
                    .Save(Path.Combine(pasta, inutNFe.InfInut.Id.Substring(2) + "-procinutnfe.xml"));
            }
        }
    }
}
