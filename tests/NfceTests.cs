/*
 * Builds NFC-e documents with Nfce.GeraNfce from hand-made sale, item and payment objects plus the
 * company row read from the database, and checks the resulting InfNFe. The tests cover how sale
 * discounts and surcharges are spread over the items, the ICMS, PIS/COFINS and IBS/CBS groups, the
 * fuel group, the recipient and the payments. Item and Cupom supply small defaults, and Gerar
 * wraps the constructor and returns the first document's InfNFe. The last test checks
 * ChaveUtils.GerarChaveNFe on its own.
 */
using DBNfce;
using PelmeNo;
using System;
using System.Collections.Generic;
using System.Linq;
using Unimake.Business.DFe.Servicos;
using Unimake.Business.DFe.Xml.NFe;
using Xunit;
using static Tests.Ambiente;

namespace Tests
{
    /// <summary>The rules that Nfce builds the NFC-e by, and the access key.</summary>
    public class NfceTests
    {
        /// <summary>
        /// TOTAL is quantity × unit price rounded to 2 places, e.g. 30 × 5.00 = 150.00. The
        /// defaults are ICMS CST 000, PIS/COFINS 01 and CBS CST 000.
        /// </summary>
        private static TSLV011 Item(double unit, string cst = "000", double quant = 1)
        {
            return new TSLV011
            {
                CODPROD = 10, DESCRICAO = "Item", CST = cst, CSTPIS = "01", CSTCOF = "01", QUANT = quant, UNIT = unit,
                TOTAL = Math.Round(quant * unit, 2), CST_CBS = "000", CCLASSTRIB = "000001"
            };
        }

        private static TSLV010 Cupom(double liquido)
        {
            // Client 1 with an empty CPF produces no recipient, as the recipient test shows.
            return new TSLV010 { CUPOM = "000001", CPF = "", LIQUIDO = liquido, CODFORM = 1, CODCLI = 1 };
        }

        private static InfNFe Gerar(TSLV010 cupom, params TSLV011[] itens)
        {
            return Gerar(cupom, new List<TSLV010B>(), itens);
        }

        private static InfNFe Gerar(TSLV010 cupom, List<TSLV010B> pagamentos, params TSLV011[] itens)
        {
            // The company row comes from CMD_TSC008A, so the database must have been prepared by
            // Limpar first.
            return new Nfce(cupom, itens.ToList(), pagamentos, CMD_TSC008A.BuscaEmpresa(), 1, 1).GeraNfce().NFe[0].InfNFeField;
        }

        [Fact]
        public void DescontoRateadoComRestoNoUltimoItemEReordenacao()
        {
            Limpar();
            // A 10% discount of 1.00 on 3.33, 3.33 and 3.34 gives 0.333, rounded to 0.33, for the
            // first two items. The last takes the rest: 1.00 − 0.66 = 0.34.
            TSLV010 cupom = Cupom(9.0);
            cupom.PORDES = 10;
            cupom.DESCONTO = 1.0;
            TSLV011[] itens = { Item(3.33), Item(3.33), Item(3.34) };
            foreach (TSLV011 item in itens) { item.ALIICMS = 18; }
            InfNFe inf = Gerar(cupom, itens);
            Assert.Equal(new[] { 0.33, 0.33, 0.34 }, inf.Det.Select(d => d.Prod.VDesc));
            Assert.Equal(1.0, inf.Total.ICMSTot.VDesc, 2);
            // The base of the last item leaves out the remainder that it took too.
            Assert.Equal(9.0, inf.Total.ICMSTot.VBC, 2);

            // 0.05 cannot take the remainder as last item: the 10.00 item moves to the end.
            cupom.DESCONTO = 1.05;
            // 10% of 10.00 is 1.00, leaving 0.05 for the last item, which would be its whole
            // value. So the 0.05 item moves first and takes 0.01, the 10.00 item takes 1.05 − 0.01
            // = 1.04, and NItem is renumbered 1, 2.
            inf = Gerar(cupom, Item(10.0), Item(0.05));
            Assert.Equal(new[] { 0.05, 10.0 }, inf.Det.Select(d => d.Prod.VProd));
            Assert.Equal(new[] { 0.01, 1.04 }, inf.Det.Select(d => d.Prod.VDesc));
            Assert.Equal(new[] { 1, 2 }, inf.Det.Select(d => d.NItem));

            // The item's own 1.00 discount counts once on the new pass.
            TSLV011 cafe = Item(10.0);
            // On the new pass VDesc is 1.04 from the sale plus the item's own 1.00, giving 2.04.
            cafe.TOTAL = 9.0;
            cafe.DESCONTO = 1.0;
            inf = Gerar(cupom, cafe, Item(0.05));
            Assert.Equal(new[] { 0.01, 2.04 }, inf.Det.Select(d => d.Prod.VDesc));

            // A value discount that no single item can take is spread over them.
            cupom.PORDES = 0;
            cupom.DESCONTO = 4.0;
            inf = Gerar(cupom, Item(3.0), Item(3.0));
            // 4.00 over two 3.00 items gives 2.99 and 1.01, which leaves each item 0.01 and 1.99.
            Assert.Equal(new[] { 2.99, 1.01 }, inf.Det.Select(d => d.Prod.VDesc));
        }

        [Fact]
        public void AcrescimoRateadoSomaOValorDaVenda()
        {
            Limpar();
            // The surcharge is split like the discount: 0.33, 0.33, and the last item takes 1.00 −
            // 0.66 = 0.34.
            TSLV010 cupom = Cupom(11.0);
            cupom.PORACRE = 10;
            cupom.ACRESCIM = 1.0;
            InfNFe inf = Gerar(cupom, Item(3.33), Item(3.33), Item(3.34));
            Assert.Equal(new[] { 0.33, 0.33, 0.34 }, inf.Det.Select(d => Math.Round(d.Prod.VOutro, 2)));
            Assert.Equal(1.0, inf.Total.ICMSTot.VOutro, 2);

            // With a discount that reorders the items, the new pass spreads the whole surcharge again.
            cupom.PORDES = 10;
            cupom.DESCONTO = 1.05;
            inf = Gerar(cupom, Item(10.0), Item(0.05));
            // After the reordering the total VOutro is still 1.00, not the surcharge counted
            // twice.
            Assert.Equal(1.0, inf.Total.ICMSTot.VOutro, 2);
        }

        [Fact]
        public void IcmsComReducaoEPisCofinsSemOIcms()
        {
            Limpar();
            // CST 020 reduces the base by 20%: 100 → 80.00, and 18% ICMS gives 14.40. PIS and
            // COFINS use 100 − 14.40 = 85.60: 1.65% gives 1.41 and 7.6% gives 6.51.
            TSLV011 reduzido = Item(100.0, "020");
            reduzido.ALIICMS = 18;
            reduzido.REDUCAO = 20;
            reduzido.PPIS = 1.65;
            reduzido.PCOF = 7.6;
            // CST 0102 produces the CSOSN 102 group. PIS/COFINS CST 06 produces the PISNT group
            // with no value, so the tax totals come only from the first item.
            TSLV011 simples = Item(50.0, "0102");
            simples.CSTPIS = simples.CSTCOF = "06";
            simples.PPIS = 1.65;
            simples.PCOF = 7.6;
            InfNFe inf = Gerar(Cupom(150.0), reduzido, simples);

            ICMS20 icms = inf.Det[0].Imposto.ICMS.ICMS20;
            Assert.Equal(new[] { 80.0, 14.4, 20.0 }, new[] { icms.VBC, icms.VICMS, icms.PRedBC });
            PISAliq pis = inf.Det[0].Imposto.PIS.PISAliq;
            Assert.Equal(new[] { 85.6, 1.41 }, new[] { pis.VBC, pis.VPIS });
            Assert.Equal(6.51, inf.Det[0].Imposto.COFINS.COFINSAliq.VCOFINS);
            Assert.Equal("102", inf.Det[1].Imposto.ICMS.ICMSSN102.CSOSN);
            Assert.Equal("06", inf.Det[1].Imposto.PIS.PISNT.CST);
            ICMSTot total = inf.Total.ICMSTot;
            Assert.Equal(new[] { 80.0, 14.4, 1.41, 6.51, 150.0 }, new[] { total.VBC, total.VICMS, total.VPIS, total.VCOFINS, total.VProd });

            // CST 061 produces ICMS61 with QBCMonoRet taken from the item as a decimal.
            TSLV011 diesel = Item(6.0, "061", 2);
            diesel.QBCMONORET = 2;
            Assert.Equal(2m, Gerar(Cupom(12.0), diesel).Det[0].Imposto.ICMS.ICMS61.QBCMonoRet);
        }

        [Fact]
        public void IbsCbsComReducaoEGruposPorCst()
        {
            Limpar();
            // CBS 0.9% and state IBS 0.1% on 100.00 give 0.90 and 0.10 with no GRed group.
            TSLV011 normal = Item(100.0);
            normal.ALI_CBS = 0.9;
            normal.IBS_UF = 0.1;
            // A 60% reduction gives an effective CBS of 0.9 × 0.4 = 0.36, and IBS 0.1 × 0.4 =
            // 0.04.
            TSLV011 reducao = Item(100.0);
            reducao.CST_CBS = "200";
            reducao.ALI_CBS = 0.9;
            reducao.IBS_UF = 0.1;
            reducao.REDALI_CBS = reducao.REDALI_IBS = 60;
            // CBS CST 620 produces only the single-phase group, with quantity 30 from QUANT. CST
            // 410 produces neither group.
            TSLV011 combustivel = Item(5.0, quant: 30);
            combustivel.CST_CBS = "620";
            TSLV011 isento = Item(5.0);
            isento.CST_CBS = "410";
            InfNFe inf = Gerar(Cupom(350.0), normal, reducao, combustivel, isento);

            GIBSCBS grupo = inf.Det[0].Imposto.IBSCBS.GIBSCBS;
            Assert.Equal(new[] { 100.0, 0.9, 0.1 }, new[] { grupo.VBC, grupo.GCBS.VCBS, grupo.GIBSUF.VIBSUF });
            Assert.Null(grupo.GCBS.GRed);
            grupo = inf.Det[1].Imposto.IBSCBS.GIBSCBS;
            Assert.Equal(new[] { 0.9, 0.36, 0.04 }, new[] { grupo.GCBS.PCBS, grupo.GCBS.VCBS, grupo.GIBSUF.VIBSUF });
            Assert.Equal(new[] { 60.0, 0.36 }, new[] { grupo.GCBS.GRed.PRedAliq, Math.Round(grupo.GCBS.GRed.PAliqEfet, 4) });
            Assert.Null(inf.Det[2].Imposto.IBSCBS.GIBSCBS);
            Assert.Equal(30.0, inf.Det[2].Imposto.IBSCBS.GIBSCBSMono.GMonoRet.QBCMonoRet);
            Assert.Null(inf.Det[3].Imposto.IBSCBS.GIBSCBS);
            Assert.Null(inf.Det[3].Imposto.IBSCBS.GIBSCBSMono);
            IBSCBSTot total = inf.Total.IBSCBSTot;
            // The base of 200 comes only from the two regular items. CBS 0.90 + 0.36 = 1.26, and
            // IBS 0.10 + 0.04 = 0.14.
            Assert.Equal(new[] { 200.0, 1.26, 0.14 }, new[] { total.VBCIBSCBS, Math.Round(total.GCBS.VCBS, 2), total.GIBS.VIBS });
        }

        [Fact]
        public void GrupoDeCombustivel()
        {
            Limpar();
            // This row makes product 20 a fuel item. Its group takes the ANP code, CODIF and
            // consumer state SP, and CIDE comes to 10% of 50.00 = 5.00.
            Inserir("tslc003", new { CODIGO = 20, CODANP = "210203001", CODIF = "123", ALICIDE = 10.0, BCCIDE = 50.0 });
            TSLV011 glp = Item(100.0);
            glp.CODPROD = 20;
            InfNFe inf = Gerar(Cupom(110.0), glp, Item(10.0));

            Comb comb = inf.Det[0].Prod.Comb.Single();
            Assert.Equal(new object[] { "210203001", "GLP", 100.0, "123", UFBrasil.SP }, new object[] { comb.CProdANP, comb.DescANP, comb.PGLP, comb.CODIF, comb.UFCons });
            Assert.Equal(5.0, comb.CIDE.VCIDE, 2);
            Assert.Empty(inf.Det[1].Prod.Comb);
        }

        [Fact]
        public void DestinatarioDoClienteOuDoCpf()
        {
            Limpar();
            // The municipality row gives code 3304557 and state 33, which appears as RJ in the
            // address.
            Inserir("tsmun", new { ID = "3304557", IDUF = "33" });
            // The tab and the accents in the street give "Rua Acai" in the document, and the name
            // of client 6 also loses its accents.
            Inserir("tslc001", new
            {
                CLICOD = 5, CLINOM = "Maria", PESSOA = "FÍSICA", CLICPF = "12345678909", CLIEND = "Rua\tAçaí", NUMERO = "7",
                CLIBAI = "Centro", CLICID = "Rio de Janeiro", CLICEP = "20000000", SEQMUN = "3304557"
            });
            // A company client is identified by CNPJ and gets no address.
            Inserir("tslc001", new { CLICOD = 6, CLINOM = "Mercado Ação", PESSOA = "JURÍDICA", CLICGC = "99888777000166" });
            TSLV010 cupom = Cupom(10.0);

            cupom.CODCLI = 5;
            InfNFe inf = Gerar(cupom, Item(10.0));
            Assert.Equal("Padaria Sao Joao Ltda", inf.Emit.XNome);
            Assert.Equal(new[] { "12345678909", "Maria" }, new[] { inf.Dest.CPF, inf.Dest.XNome });
            Assert.Equal(new object[] { "Rua Acai", 3304557, UFBrasil.RJ }, new object[] { inf.Dest.EnderDest.XLgr, inf.Dest.EnderDest.CMun, inf.Dest.EnderDest.UF });

            cupom.CODCLI = 6;
            inf = Gerar(cupom, Item(10.0));
            Assert.Equal(new[] { "99888777000166", "Mercado Acao" }, new[] { inf.Dest.CNPJ, inf.Dest.XNome });
            Assert.Null(inf.Dest.EnderDest);

            // A municipality without its state code fails that sale alone: the shared connection goes on.
            Exec("UPDATE tsmun SET IDUF = ''");
            cupom.CODCLI = 5;
            // An empty state code makes the address conversion throw FormatException from
            // GeraNfce.
            Assert.Throws<FormatException>(() => Gerar(cupom, Item(10.0)));

            // Client 1 with an empty CPF has no recipient. An 11-digit CPF on the sale fills
            // Dest.CPF, and a 14-digit one fills Dest.CNPJ.
            cupom.CODCLI = 1;
            Assert.Null(Gerar(cupom, Item(10.0)).Dest);
            cupom.CPF = "12345678909";
            Assert.Equal("12345678909", Gerar(cupom, Item(10.0)).Dest.CPF);
            cupom.CPF = "99888777000166";
            Assert.Equal("99888777000166", Gerar(cupom, Item(10.0)).Dest.CNPJ);
        }

        [Fact]
        public void PagamentoPadraoEDivididoComTroco()
        {
            Limpar();
            TSLV010 cupom = Cupom(25.0);
            // With no payment rows, a single entry for the whole LIQUIDO is built from CODFORM:
            // code 2 is cash with the term indicator, and the change is 0.
            cupom.CODFORM = 2;
            Pag pag = Gerar(cupom, Item(25.0)).Pag;
            DetPag unico = pag.DetPag.Single();
            Assert.Equal(new object[] { MeioPagamento.Dinheiro, IndicadorPagamento.PagamentoAPrazo, 25.0, null }, new object[] { unico.TPag, unico.IndPag, unico.VPag, unico.XPag });
            Assert.Equal(0.0, pag.VTroco);

            // Payments of 20 + 10 = 30 on a 25.00 sale give 5.00 change. Code 3 becomes Outros
            // with the text "VALE DA CASA".
            var pagamentos = new List<TSLV010B> { new TSLV010B { CODIGO = 1, VALOR = 20.0 }, new TSLV010B { CODIGO = 3, VALOR = 10.0 } };
            pag = Gerar(cupom, pagamentos, Item(25.0)).Pag;
            Assert.Equal(new[] { MeioPagamento.Dinheiro, MeioPagamento.Outros }, pag.DetPag.Select(p => p.TPag).ToArray());
            Assert.Equal(new[] { null, "VALE DA CASA" }, pag.DetPag.Select(p => p.XPag));
            Assert.Equal(5.0, pag.VTroco);
        }

        [Fact]
        public void ChaveDeAcessoComDigitoVerificadorERecusas()
        {
            var data = new DateTime(2026, 12, 1);
            // The key is state 35, year and month, the CNPJ with its punctuation removed, model
            // 65, series 001, number 000000123, emission type 1, code 12345678 and a check digit:
            // 44 digits.
            Assert.Equal("35261211222333000181650010000001231123456783", ChaveUtils.GerarChaveNFe(35, data, "11.222.333/0001-81", 65, 1, 123, 1, 12345678));
            // A null CNPJ throws ArgumentNullException, a 13-digit one throws ArgumentException,
            // and a number over nine digits throws InvalidOperationException.
            Assert.Throws<ArgumentNullException>(() => ChaveUtils.GerarChaveNFe(35, data, null, 65, 1, 123, 1, 1));
            Assert.Throws<ArgumentException>(() => ChaveUtils.GerarChaveNFe(35, data, "1122233300018", 65, 1, 123, 1, 1));
            Assert.Throws<InvalidOperationException>(() => ChaveUtils.GerarChaveNFe(35, data, Cnpj, 65, 1, 1000000000, 1, 1));

            // The key's state is the company's.
            Limpar();
            // Changing the company's CODUF to 41 makes the Id start with NFe41.
            Exec("UPDATE tsc008a SET CODUF = '41'");
            Assert.StartsWith("NFe41", Gerar(Cupom(10.0), Item(10.0)).Id);
        }
    }
}
