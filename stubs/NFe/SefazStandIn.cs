// Stand-in for the tax authority's NFC-e web service (authorization, event reception and voiding),
// in process: it takes the signed request as the service would, checks it and answers with the
// layout's codes, computed from the request and from what it has already authorized, cancelled and
// voided. That record is kept in sefaz-standin.json beside the program, so that its answers hold
// across restarts.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Unimake.Business.DFe.Security;
using Unimake.Business.DFe.Xml;
using Unimake.Business.DFe.Xml.NFe;

namespace Unimake.Business.DFe.Servicos
{
    /// <summary>
    /// Answers authorization, event and voiding requests in process, from the signed request and a
    /// record of authorized, cancelled and voided numbers kept in sefaz-standin.json beside the
    /// program. It checks only the signature, the key and duplicate or voided numbers, while the
    /// real service also validates the schema, the certificate and the issuer's registration. Every
    /// answer names the production environment, whatever tpAmb the request carries.
    /// </summary>
    internal static class SefazStandIn
    {
        private const string VerAplic = "STANDIN-1.0";

        private class Registro
        {
            public long UltimoProtocolo;
            /// <summary>Authorized keys with their protocol, and the cancellation's protocol once cancelled.</summary>
            public List<Nota> Notas = new List<Nota>();
            public List<InutNFeInfInut> Inutilizacoes = new List<InutNFeInfInut>();
        }

        private class Nota
        {
            public string Chave;
            public string Protocolo;
            public string ProtocoloCancelamento;
        }

        private static string Arquivo => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sefaz-standin.json");

        private static Registro Carregar()
        {
            return File.Exists(Arquivo) ? JsonConvert.DeserializeObject<Registro>(File.ReadAllText(Arquivo)) : new Registro();
        }

        private static void Gravar(Registro registro)
        {
            File.WriteAllText(Arquivo, JsonConvert.SerializeObject(registro));
        }

        private static string NovoProtocolo(Registro registro, UFBrasil uf)
        {
            return "1" + ((int)uf).ToString("00") + DateTime.Now.ToString("yy") + (++registro.UltimoProtocolo).ToString("0000000000");
        }

        /// <summary>CNPJ, model, series and number, as they stand in a key.</summary>
        private static string Numeracao(string chave)
        {
            return chave.Substring(6, 28);
        }

        private static XmlDocument Receber(XmlDocument pedido)
        {
            var recebido = new XmlDocument();
            recebido.LoadXml(pedido.OuterXml);
            return recebido;
        }

        private static int DigitoVerificador(string chave43)
        {
            int soma = 0;
            for (int i = chave43.Length - 1, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
            {
                soma += (chave43[i] - '0') * peso;
            }
            return soma % 11 < 2 ? 0 : 11 - soma % 11;
        }

        internal static XmlDocument Autorizar(XmlDocument pedido)
        {
            XmlDocument recebido = Receber(pedido);
            EnviNFe envi = XmlHelper.Deserialize<EnviNFe>(recebido);
            var retorno = new RetEnviNFe { Versao = "4.00", TpAmb = TipoAmbiente.Producao, VerAplic = VerAplic, DhRecbto = DateTime.Now };
            if (envi.NFe.Count != 1)
            {
                retorno.CStat = 452;
                retorno.XMotivo = "Rejeição: Solicitada resposta síncrona para Lote com mais de uma NF-e (indSinc=1)";
                return retorno.GerarXML();
            }

            Registro registro = Carregar();
            InfNFe inf = envi.NFe[0].InfNFeField;
            var elemento = (XmlElement)recebido.GetElementsByTagName("infNFe", XMLBase.Namespace)[0];
            string chave = inf.Id.Substring(3);
            string campos = ((int)inf.Ide.CUF).ToString("00") + inf.Ide.DhEmi.ToString("yyMM") + inf.Emit.CNPJ + (int)inf.Ide.Mod
                + inf.Ide.Serie.ToString("000") + inf.Ide.NNF.ToString("000000000") + (int)inf.Ide.TpEmis + inf.Ide.CNF;
            Nota mesmoNumero = registro.Notas.FirstOrDefault(n => Numeracao(n.Chave) == Numeracao(chave));
            var prot = new InfProt { TpAmb = TipoAmbiente.Producao, VerAplic = VerAplic, ChNFe = chave, DhRecbto = DateTime.Now };
            retorno.CStat = 104;
            retorno.XMotivo = "Lote processado";
            retorno.CUF = inf.Ide.CUF;
            retorno.ProtNFe = new ProtNFe { Versao = "4.00", InfProt = prot };

            if (!Assinatura.Valida(elemento))
            {
                prot.CStat = 297;
                prot.XMotivo = "Rejeição: Assinatura difere do calculado";
            }
            else if (chave.Length != 44 || !chave.All(char.IsDigit) || DigitoVerificador(chave.Substring(0, 43)) != chave[43] - '0')
            {
                prot.CStat = 253;
                prot.XMotivo = "Rejeição: Digito Verificador da chave de acesso composta invalida";
            }
            else if (chave.Substring(0, 43) != campos)
            {
                prot.CStat = 502;
                prot.XMotivo = "Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes";
            }
            else if (mesmoNumero != null && mesmoNumero.Chave == chave)
            {
                prot.CStat = 204;
                prot.XMotivo = "Rejeição: Duplicidade de NF-e [nProt:" + mesmoNumero.Protocolo + "]";
            }
            else if (mesmoNumero != null)
            {
                prot.CStat = 539;
                prot.XMotivo = "Rejeição: Duplicidade de NF-e, com diferença na Chave de Acesso [chNFe:" + mesmoNumero.Chave + "]";
            }
            else if (registro.Inutilizacoes.Any(i => i.CNPJ == inf.Emit.CNPJ && i.Mod == inf.Ide.Mod && i.Serie == inf.Ide.Serie && i.NNFIni <= inf.Ide.NNF && inf.Ide.NNF <= i.NNFFin))
            {
                prot.CStat = 206;
                prot.XMotivo = "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ";
            }
            else
            {
                prot.CStat = 100;
                prot.XMotivo = "Autorizado o uso da NF-e";
                prot.NProt = NovoProtocolo(registro, inf.Ide.CUF);
                prot.DigVal = Assinatura.BuscarAssinatura(elemento).GetElementsByTagName("DigestValue", Assinatura.NamespaceDSig)[0].InnerText;
                registro.Notas.Add(new Nota { Chave = chave, Protocolo = prot.NProt });
                Gravar(registro);
            }
            return retorno.GerarXML();
        }

        /// <summary>
        /// Every event is handled as a cancellation: when nProt matches, the note is marked
        /// cancelled whatever tpEvento says, and no deadline is checked. The real service applies
        /// each event type's own rules and rejects NFC-e cancellations made too late.
        /// </summary>
        internal static XmlDocument RecepcaoEvento(XmlDocument pedido)
        {
            XmlDocument recebido = Receber(pedido);
            EnvEvento env = XmlHelper.Deserialize<EnvEvento>(recebido);
            XmlNodeList elementos = recebido.GetElementsByTagName("infEvento", XMLBase.Namespace);
            Registro registro = Carregar();
            var retorno = new RetEnvEvento
            {
                Versao = "1.00", IdLote = env.IdLote, TpAmb = TipoAmbiente.Producao, VerAplic = VerAplic, COrgao = env.Evento[0].InfEvento.COrgao,
                CStat = 128, XMotivo = "Lote de Evento Processado", RetEvento = new List<RetEvento>()
            };

            for (int i = 0; i < env.Evento.Count; i++)
            {
                InfEvento evento = env.Evento[i].InfEvento;
                Nota nota = registro.Notas.FirstOrDefault(n => n.Chave == evento.ChNFe);
                var inf = new RetEventoInfEvento
                {
                    TpAmb = TipoAmbiente.Producao, VerAplic = VerAplic, COrgao = evento.COrgao, ChNFe = evento.ChNFe,
                    TpEvento = evento.TpEvento, NSeqEvento = evento.NSeqEvento, DhRegEvento = DateTime.Now
                };

                if (!Assinatura.Valida((XmlElement)elementos[i]))
                {
                    inf.CStat = 297;
                    inf.XMotivo = "Rejeição: Assinatura difere do calculado";
                }
                else if (nota == null)
                {
                    inf.CStat = 217;
                    inf.XMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ";
                }
                else if (nota.ProtocoloCancelamento != null)
                {
                    inf.CStat = 218;
                    inf.XMotivo = "Rejeição: NF-e já está cancelada na base de dados da SEFAZ [nProt:" + nota.ProtocoloCancelamento + "]";
                }
                else if (nota.Protocolo != evento.DetEvento.NProt)
                {
                    inf.CStat = 222;
                    inf.XMotivo = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado";
                }
                else
                {
                    inf.CStat = 135;
                    inf.XMotivo = "Evento registrado e vinculado a NF-e";
                    inf.NProt = nota.ProtocoloCancelamento = NovoProtocolo(registro, evento.COrgao);
                }
                retorno.RetEvento.Add(new RetEvento { Versao = "1.00", InfEvento = inf });
            }
            Gravar(registro);
            return retorno.GerarXML();
        }

        internal static XmlDocument Inutilizar(XmlDocument pedido)
        {
            XmlDocument recebido = Receber(pedido);
            InutNFeInfInut inut = XmlHelper.Deserialize<InutNFe>(recebido).InfInut;
            Registro registro = Carregar();
            var inf = new RetInutNFeInfInut { TpAmb = TipoAmbiente.Producao, VerAplic = VerAplic, CUF = inut.CUF, DhRecbto = DateTime.Now };

            if (!Assinatura.Valida((XmlElement)recebido.GetElementsByTagName("infInut", XMLBase.Namespace)[0]))
            {
                inf.CStat = 297;
                inf.XMotivo = "Rejeição: Assinatura difere do calculado";
            }
            else if (registro.Notas.Any(n => n.Chave.Substring(6, 19) == inut.CNPJ + (int)inut.Mod + inut.Serie.ToString("000")
                && int.Parse(n.Chave.Substring(25, 9)) >= inut.NNFIni && int.Parse(n.Chave.Substring(25, 9)) <= inut.NNFFin))
            {
                inf.CStat = 241;
                inf.XMotivo = "Rejeição: Um número da faixa já foi utilizado";
            }
            else if (registro.Inutilizacoes.Any(i => i.CNPJ == inut.CNPJ && i.Mod == inut.Mod && i.Serie == inut.Serie && i.NNFIni <= inut.NNFFin && inut.NNFIni <= i.NNFFin))
            {
                inf.CStat = 256;
                inf.XMotivo = "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ";
            }
            else
            {
                inf.CStat = 102;
                inf.XMotivo = "Inutilização de número homologado";
                inf.NProt = NovoProtocolo(registro, inut.CUF);
                registro.Inutilizacoes.Add(inut);
                Gravar(registro);
            }
            return new RetInutNFe { Versao = "4.00", InfInut = inf }.GerarXML();
        }
    }
}
