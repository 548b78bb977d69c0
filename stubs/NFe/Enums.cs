// Stand-in for the enums of the NFe/NFC-e library (layout 4.00 codes), written from the callers
// in 002_PelmeNo. UFBrasil, OrigemMercadoria, CRT and MeioPagamento are cast from stored numbers,
// so they hold every code of the layout; the others hold the members the callers name.
using System.Xml.Serialization;

namespace Unimake.Business.DFe.Servicos
{
    public enum TipoDFe { NFe, NFCe }

    public enum UFBrasil
    {
        [XmlEnum("11")] RO = 11, [XmlEnum("12")] AC = 12, [XmlEnum("13")] AM = 13, [XmlEnum("14")] RR = 14,
        [XmlEnum("15")] PA = 15, [XmlEnum("16")] AP = 16, [XmlEnum("17")] TO = 17, [XmlEnum("21")] MA = 21,
        [XmlEnum("22")] PI = 22, [XmlEnum("23")] CE = 23, [XmlEnum("24")] RN = 24, [XmlEnum("25")] PB = 25,
        [XmlEnum("26")] PE = 26, [XmlEnum("27")] AL = 27, [XmlEnum("28")] SE = 28, [XmlEnum("29")] BA = 29,
        [XmlEnum("31")] MG = 31, [XmlEnum("32")] ES = 32, [XmlEnum("33")] RJ = 33, [XmlEnum("35")] SP = 35,
        [XmlEnum("41")] PR = 41, [XmlEnum("42")] SC = 42, [XmlEnum("43")] RS = 43, [XmlEnum("50")] MS = 50,
        [XmlEnum("51")] MT = 51, [XmlEnum("52")] GO = 52, [XmlEnum("53")] DF = 53, [XmlEnum("91")] AN = 91,
        [XmlEnum("99")] EX = 99
    }

    public enum OrigemMercadoria
    {
        [XmlEnum("0")] Nacional = 0, [XmlEnum("1")] EstrangeiraImportacaoDireta = 1,
        [XmlEnum("2")] EstrangeiraMercadoInterno = 2, [XmlEnum("3")] NacionalConteudoImportacao40a70 = 3,
        [XmlEnum("4")] NacionalProcessosBasicos = 4, [XmlEnum("5")] NacionalConteudoImportacaoAte40 = 5,
        [XmlEnum("6")] EstrangeiraImportacaoDiretaSemSimilar = 6, [XmlEnum("7")] EstrangeiraMercadoInternoSemSimilar = 7,
        [XmlEnum("8")] NacionalConteudoImportacaoAcima70 = 8
    }

    public enum CRT
    {
        [XmlEnum("1")] SimplesNacional = 1, [XmlEnum("2")] SimplesNacionalExcessoSublimite = 2,
        [XmlEnum("3")] RegimeNormal = 3, [XmlEnum("4")] SimplesNacionalMEI = 4
    }

    public enum MeioPagamento
    {
        [XmlEnum("01")] Dinheiro = 1, [XmlEnum("02")] Cheque = 2, [XmlEnum("03")] CartaoCredito = 3,
        [XmlEnum("04")] CartaoDebito = 4, [XmlEnum("05")] CreditoLoja = 5, [XmlEnum("10")] ValeAlimentacao = 10,
        [XmlEnum("11")] ValeRefeicao = 11, [XmlEnum("12")] ValePresente = 12, [XmlEnum("13")] ValeCombustivel = 13,
        [XmlEnum("14")] DuplicataMercantil = 14, [XmlEnum("15")] BoletoBancario = 15, [XmlEnum("16")] DepositoBancario = 16,
        [XmlEnum("17")] PixDinamico = 17, [XmlEnum("18")] TransferenciaCarteiraDigital = 18,
        [XmlEnum("19")] ProgramaFidelidade = 19, [XmlEnum("20")] PixEstatico = 20, [XmlEnum("21")] CreditoEmLoja = 21,
        [XmlEnum("22")] PagamentoEletronicoNaoInformado = 22, [XmlEnum("90")] SemPagamento = 90, [XmlEnum("99")] Outros = 99
    }

    public enum ModeloDFe { [XmlEnum("55")] NFe = 55, [XmlEnum("65")] NFCe = 65 }

    public enum SimNao { [XmlEnum("0")] Nao = 0, [XmlEnum("1")] Sim = 1 }

    public enum TipoOperacao { [XmlEnum("1")] Saida = 1 }

    public enum DestinoOperacao { [XmlEnum("1")] OperacaoInterna = 1 }

    public enum FormatoImpressaoDANFE { [XmlEnum("4")] NFCe = 4 }

    /// <summary>
    /// Only normal issuing exists in this stub; the library's TipoEmissao also has the layout's
    /// contingency modes, such as 9 for offline NFC-e contingency.
    /// </summary>
    public enum TipoEmissao { [XmlEnum("1")] Normal = 1 }

    /// <summary>
    /// Only production can be chosen in this stub; the library's TipoAmbiente also has Homologacao
    /// (2), the layout's test environment.
    /// </summary>
    public enum TipoAmbiente { [XmlEnum("1")] Producao = 1 }

    public enum FinalidadeNFe { [XmlEnum("1")] Normal = 1 }

    public enum IndicadorPresenca { [XmlEnum("1")] OperacaoPresencial = 1 }

    public enum ProcessoEmissao { [XmlEnum("0")] AplicativoContribuinte = 0 }

    public enum IndicadorIEDestinatario { [XmlEnum("9")] NaoContribuinte = 9 }

    public enum ModalidadeFrete { [XmlEnum("9")] SemOcorrenciaTransporte = 9 }

    public enum IndicadorPagamento { [XmlEnum("0")] PagamentoAVista = 0, [XmlEnum("1")] PagamentoAPrazo = 1 }

    public enum ModalidadeBaseCalculoICMS { [XmlEnum("3")] ValorOperacao = 3 }

    public enum TipoEventoNFe { [XmlEnum("110111")] Cancelamento = 110111 }
}
