/*
 * Tests the data commands for NFC-e counters and sale rows against a database that Limpar empties
 * and Configurar sets up for the active company, printer and numbering flags. Each test builds
 * rows with Exec, Inserir and Venda, calls one group of commands, and reads the results back
 * through Valor or Linha. Calls within a test depend on the rows that earlier steps wrote. The
 * tests cover the EMPRESA column added to older tables, per-company counters, how the sale queries
 * filter, tax fields that change with the system version, and what the authorization, cancellation
 * and disablement writes store.
 */
using DBNfce;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Tests.Ambiente;

namespace Tests
{
    public class DBNfceTests
    {
        [Fact]
        public void ContadoresNnfceENnfce2()
        {
            // Limpar runs first so that rows from other tests cannot affect the single-row reads
            // and counts below.
            Limpar();
            // Company 7 is active when the EMPRESA column is added, and the old nnfce row is
            // expected to take that code.
            Configurar(empresa: 7);
            // Tables from before the EMPRESA column, with one row each.
            Exec("CREATE TABLE nnfce (SEQ INT NOT NULL AUTO_INCREMENT PRIMARY KEY, CODIMP INT, NUMERO INT)");
            // The old row holds counter 40 for printer 1. Once the column is added it becomes
            // company 7's counter, which AumentaCupom later raises to 41.
            Exec("INSERT INTO nnfce (CODIMP, NUMERO) VALUES (@0, @1)", 1, 40);
            CMD_NNFCE2.CreateTable();
            // nnfce2 is created before its EMPRESA check, so this row also has no company when the
            // column is added.
            Exec("INSERT INTO nnfce2 (NUMERO, CHAVE, SERIE, IMP, SEQ_VENDA) VALUES (@0, @1, @2, @3, @4)", 3, "antiga", 1, 1, 1);

            // CreateTable on a table that already exists must keep the old row, because the
            // counter reads below still start from 40.
            CMD_NNFCE.CreateTable();
            // The check is called twice to show that adding the column can be repeated: the second
            // call must not fail or change the value 7.
            CMD_NNFCE.CheckAndCreateFieldEmpresa();
            CMD_NNFCE.CheckAndCreateFieldEmpresa();
            // Unlike nnfce, the existing nnfce2 row is expected to get EMPRESA 1 rather than the
            // configured company 7, as the next two asserts show.
            CMD_NNFCE2.CheckAndCreateFieldEmpresa();
            Assert.Equal(7, Valor<int>("SELECT EMPRESA FROM nnfce"));
            Assert.Equal(1, Valor<int>("SELECT EMPRESA FROM nnfce2"));

            // VerificaRegistro reports whether the current company has a counter row. AumentaCupom
            // adds one, so 40 becomes 41.
            Assert.True(CMD_NNFCE.VerificaRegistro());
            CMD_NNFCE.AumentaCupom();
            Assert.Equal(41, CMD_NNFCE.BuscaCupom());
            // AtualizaRegistro replaces the counter instead of adding to it, so exactly 60 is read
            // back.
            CMD_NNFCE.AtualizaRegistro(60);
            Assert.Equal(60, CMD_NNFCE.BuscaCupom());

            // Another company has no counter until one is created, and its own is kept apart.
            Configurar(empresa: 1);
            // Company 1 has no nnfce row yet, so VerificaRegistro is false and BuscaCupom returns
            // 0 instead of failing.
            Assert.False(CMD_NNFCE.VerificaRegistro());
            Assert.Equal(0, CMD_NNFCE.BuscaCupom());
            // CriarRegistro(5) plus one increment gives 6, while company 7's row still holds 60.
            CMD_NNFCE.CriarRegistro(5);
            CMD_NNFCE.AumentaCupom();
            Assert.Equal(6, CMD_NNFCE.BuscaCupom());
            Assert.Equal(60, Valor<int>("SELECT NUMERO FROM nnfce WHERE EMPRESA = 7"));

            // With no authorized sale yet, BuscaMaxCupom is expected to return 1.
            Assert.Equal(1, CMD_NNFCE.BuscaMaxCupom());
            Venda("000012", autorizado: 1);
            Venda("000009", autorizado: 1);
            Venda("000030");
            // The largest authorized CUPOM is read as a number: 000012 beats 000009, and 000030
            // does not count because it is still pending.
            Assert.Equal(12, CMD_NNFCE.BuscaMaxCupom());

            // InserirNumero stores the number, key and sale SEQ. SERIE and IMP come back as 1, and
            // EMPRESA is 1, the company configured at this point.
            CMD_NNFCE2.InserirNumero(12, "chave12", 99);
            NNFCE2 achado = CMD_NNFCE2.BuscarChave("chave12");
            Assert.Equal(new[] { 12, 1, 1, 99 }, new[] { achado.NUMERO, achado.SERIE, achado.IMP, achado.SEQ_VENDA });
            Assert.Equal(1, Valor<int>("SELECT EMPRESA FROM nnfce2 WHERE CHAVE = 'chave12'"));
            // A key with no row gives null, not an empty object.
            Assert.Null(CMD_NNFCE2.BuscarChave("outra"));
        }

        [Fact]
        public void ConsultasFiltramEmpresaImpressoraCpAutEExclusao()
        {
            Limpar();
            // These add the NFCEID and NNFCE columns to tslv010, so the table has them before the
            // sale queries run.
            CMD_TSLV.VerificaNfceId();
            CMD_TSLV.VerificaNNfce();
            // Venda returns the new sale's SEQ. This sale is moved to printer 2, and the next one
            // to company 2.
            int outraImpressora = Venda("000005");
            Exec("UPDATE tslv010 SET CODIMP = 2 WHERE SEQ = @0", outraImpressora);
            Exec("UPDATE tslv010 SET EMPRESA = 2 WHERE SEQ = @0", Venda("000006"));

            // With imp "S" only the configured printer's sales are listed, so the printer-2 sale
            // drops out. The company-2 sale is left out in both modes.
            Configurar(imp: "S");
            Assert.Empty(CMD_TSLV.BuscaCupons());
            Configurar(imp: "N");
            Assert.Equal(outraImpressora, CMD_TSLV.BuscaCupons().Single().SEQ);

            // With automatic numbering off, neither 000001 sale is added to the list, which still
            // has one entry. With it on, only the first 000001 sale is returned under either
            // printer setting.
            int automatica = Venda("000001");
            Venda("000001");
            Assert.Single(CMD_TSLV.BuscaCupons());
            Configurar(imp: "N", cpAut: "S");
            Assert.Equal(automatica, CMD_TSLV.BuscaCupons().Single().SEQ);
            Configurar(imp: "S", cpAut: "S");
            Assert.Equal(automatica, CMD_TSLV.BuscaCupons().Single().SEQ);
            // Once EXCLUI is 'S', the 000001 sales are no longer returned.
            Exec("UPDATE tslv010 SET EXCLUI = 'S' WHERE CUPOM = '000001'");
            Assert.Empty(CMD_TSLV.BuscaCupons());

            // Three cancelled, authorized sales are set up: a normal one, one already excluded,
            // and one on printer 2. With imp "S" only the first is returned, with the CHAVE and
            // PROTNFCE that the cancellation needs.
            int cancelar = Venda("000020", autorizado: 1);
            Exec("UPDATE tslv010 SET CANC = 'S', CHAVE = 'c', PROTNFCE = 'p' WHERE SEQ = @0", cancelar);
            Exec("UPDATE tslv010 SET CANC = 'S', EXCLUI = 'S' WHERE SEQ = @0", Venda("000021", autorizado: 1));
            Exec("UPDATE tslv010 SET CANC = 'S', CODIMP = 2 WHERE SEQ = @0", Venda("000022", autorizado: 1));
            TSLV010 cancelamento = CMD_TSLV.BuscaCancelamentos().Single();
            Assert.Equal(new[] { "c", "p" }, new[] { cancelamento.CHAVE, cancelamento.PROTNFCE });
            Configurar(imp: "N");
            // With imp "N" the printer-2 sale is added, giving 2, while the excluded one still
            // stays out.
            Assert.Equal(2, CMD_TSLV.BuscaCancelamentos().Count);

            // AUTORIZADO 4 marks a sale for disablement. A sale whose INU is already 1 is not
            // returned again.
            int inutilizar = Venda("000030", autorizado: 4);
            Exec("UPDATE tslv010 SET INU = 1 WHERE SEQ = @0", Venda("000031", autorizado: 4));
            Assert.Equal(inutilizar, CMD_TSLV.BuscarInutilizacao().Single().SEQ);
        }

        [Fact]
        public void ItensAntesDa2_8_812TemCbsIbsFixos()
        {
            Limpar();
            int seq = Venda();
            // The first item's CBS and IBS columns get non-default values, so the version rule
            // below can be seen.
            Exec("UPDATE tslv011 SET ALI_CBS = 8.8, IBS_UF = 1.7, IBS_MUN = 0.5, CCLASSTRIB = '200001', CST_CBS = '200', REDALI_CBS = 60 WHERE CUPOM = @0", seq);
            // An item marked EXCLUI 'S' must not be returned, so BuscaProdutosCupom yields a
            // single item.
            Inserir("tslv011", new { CUPOM = seq, CODPROD = 10, EXCLUI = "S" });

            // Below version 2.8.812 the stored tax fields are ignored, and fixed values come back:
            // CBS 0.9, state IBS 0.1, city IBS 0, class 000001, CST 000 and no reduction.
            Exec("UPDATE tsl SET VERSAO = '2.8.811'");
            TSLV011 item = CMD_TSLV.BuscaProdutosCupom(seq).Single();
            Assert.Equal(new object[] { 0.9, 0.1, 0.0, "000001", "000", 0.0 }, new object[] { item.ALI_CBS, item.IBS_UF, item.IBS_MUN, item.CCLASSTRIB, item.CST_CBS, item.REDALI_CBS });

            // From 2.8.812 on, the stored values are returned unchanged.
            Exec("UPDATE tsl SET VERSAO = '2.8.812'");
            item = CMD_TSLV.BuscaProdutosCupom(seq).Single();
            Assert.Equal(new object[] { 8.8, 1.7, 0.5, "200001", "200", 60.0 }, new object[] { item.ALI_CBS, item.IBS_UF, item.IBS_MUN, item.CCLASSTRIB, item.CST_CBS, item.REDALI_CBS });
        }

        [Fact]
        public void GravacoesDaAutorizacao()
        {
            Limpar();
            int seq = Venda("000001");
            // AutorizaCupomAut stores status, QR code, key, XML, protocol and series, and writes
            // the given number 000077 into CUPOM in place of the sale's own number.
            CMD_TSLV.AutorizaCupomAut(seq, 1, "qr", "chave", "<xml/>", "prot", "", 0, "000077", 1, "1");
            Dictionary<string, object> linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { 1, "000077", "qr", "chave", "<xml/>", "prot", "1" },
                new[] { linha["AUTORIZADO"], linha["CUPOM"], linha["QRCODE"], linha["CHAVE"], linha["ARQXML"], linha["PROTNFCE"], linha["SERIENFCE"] });
            // VerificaCupomAutorizado looks up by CUPOM, so it finds the new number.
            Assert.True(CMD_TSLV.VerificaCupomAutorizado("000077"));

            // The refusal keeps ARQXML, clears CHAVE, sets NFCE to 0 and stores RETSAT. CUPOM
            // reads 000001 again, so 000077 is no longer found as authorized.
            CMD_TSLV.AutorizaCupomAutConsu(seq, 2, retsat: "recusa", nfce: 0);
            linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { 2, 0, "000001", "", "<xml/>", "recusa" },
                new[] { linha["AUTORIZADO"], linha["NFCE"], linha["CUPOM"], linha["CHAVE"], linha["ARQXML"], linha["RETSAT"] });
            Assert.False(CMD_TSLV.VerificaCupomAutorizado("000077"));

            CMD_TSLV.AutorizaCupom(seq, 1, "qr2", "chave2", "<x2/>", "prot2");
            // AutorizaCupomConsu replaces QR code, key and protocol but leaves the XML from
            // AutorizaCupom and the CUPOM number as they were.
            CMD_TSLV.AutorizaCupomConsu(seq, 1, "qr3", "chave3", "prot3");
            linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { "qr3", "chave3", "<x2/>", "000001" }, new[] { linha["QRCODE"], linha["CHAVE"], linha["ARQXML"], linha["CUPOM"] });

            // HORAFIM stores the time string as given. DATA drops the time part, so it reads back
            // as midnight of the same day.
            CMD_TSLV.AtualizaHorarioCupom(seq, "12:34:56", new DateTime(2026, 1, 2, 23, 59, 0));
            linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { "12:34:56", new DateTime(2026, 1, 2) }, new[] { linha["HORAFIM"], linha["DATA"] });

            // Each check runs twice to show the columns can be added again without error. Existing
            // rows get an empty NFCEID and NNFCE 0.
            CMD_TSLV.VerificaNfceId();
            CMD_TSLV.VerificaNfceId();
            CMD_TSLV.VerificaNNfce();
            CMD_TSLV.VerificaNNfce();
            Assert.Equal(new object[] { "", 0 }, new[] { Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq)["NFCEID"], Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq)["NNFCE"] });
            // AtualizaNfceId writes both columns in one call.
            CMD_TSLV.AtualizaNfceId(seq, "id-1", 9);
            linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { "id-1", 9 }, new[] { linha["NFCEID"], linha["NNFCE"] });
        }

        [Fact]
        public void GravacoesDoCancelamentoEDaInutilizacao()
        {
            Limpar();
            int seq = Venda();
            int outra = Venda();
            // Inserir returns the new row's id. The sale gets two payments and the other sale gets
            // one, and the tsm002a rows link ledger entries to payments through SEQLANC.
            int pag1 = Inserir("tslv010b", new { SEQ010 = seq, CODIGO = 1, VALOR = 4.0 });
            int pag2 = Inserir("tslv010b", new { SEQ010 = seq, CODIGO = 1, VALOR = 6.0 });
            int pag3 = Inserir("tslv010b", new { SEQ010 = outra, CODIGO = 1, VALOR = 10.0 });
            Inserir("tsm002a", new { SEQLANC = pag1, TPLAN = "C" });
            Inserir("tsm002a", new { SEQLANC = pag1, TPLAN = "D" });
            Inserir("tsm002a", new { SEQLANC = pag2, TPLAN = "C" });
            Inserir("tsm002a", new { SEQLANC = pag3, TPLAN = "C" });

            // BuscaPagamentosCanc returns only this sale's payments, in the order they were
            // inserted.
            List<TSLV010B> pagamentos = CMD_TSLV.BuscaPagamentosCanc(seq);
            Assert.Equal(new[] { 4.0, 6.0 }, pagamentos.Select(p => p.VALOR));
            // DeletaCancelamento removes the sale's payments and only the 'C' entries linked to
            // them. pag1's 'D' entry and the other sale's entry are kept.
            CMD_TSLV.DeletaCancelamento(new TSLV010 { SEQ = seq }, pagamentos);
            Assert.Equal(0, Valor<int>("SELECT COUNT(*) FROM tslv010b WHERE SEQ010 = @0", seq));
            Assert.Equal(1, Valor<int>("SELECT COUNT(*) FROM tslv010b WHERE SEQ010 = @0", outra));
            Assert.Equal(pag1 + "D " + pag3 + "C", Valor<string>("SELECT GROUP_CONCAT(CONCAT(SEQLANC, TPLAN) ORDER BY SEQLANC SEPARATOR ' ') FROM tsm002a"));

            // An accepted cancellation writes EXCLUI, the event XML, the protocol into CHAVECANC,
            // SATCAN and CANC.
            CMD_TSLV.AutorizaCupomCanc(seq, "S", "<ret/>", "protcanc", "", 1, "S");
            Dictionary<string, object> linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { "S", "<ret/>", "protcanc", 1, "S" }, new[] { linha["EXCLUI"], linha["ARQXMLCANC"], linha["CHAVECANC"], linha["SATCAN"], linha["CANC"] });
            // When only retsatcanc is given, the default values clear EXCLUI and CANC and store
            // the refusal text, undoing the acceptance above.
            CMD_TSLV.AutorizaCupomCanc(seq, retsatcanc: "recusa");
            linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { "", "", "recusa" }, new[] { linha["EXCLUI"], linha["CANC"], linha["RETSATCANC"] });

            // An accepted disablement stores INU 1, status 4 and the protocol.
            CMD_TSLV.AutorizarInutilizacao(seq, 1, 4, "protinu");
            linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { 1, 4, "protinu" }, new[] { linha["INU"], linha["AUTORIZADO"], linha["INUPROT"] });
            // With defaults, a refusal stores INU 0, status 5 and an empty protocol.
            CMD_TSLV.AutorizarInutilizacao(seq, 0, 5);
            linha = Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
            Assert.Equal(new object[] { 0, 5, "" }, new[] { linha["INU"], linha["AUTORIZADO"], linha["INUPROT"] });
        }
    }
}
