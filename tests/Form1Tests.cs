/*
 * Runs the tray program's jobs through Form1 as the program does: Iniciar creates the form and
 * runs its Load handler, and Chamar calls the private job methods by reflection. Results are read
 * back from the database, the monthly xmls folder and log.txt. Settings are applied through
 * Configurar before Iniciar, because Load reads them when it runs. The tests cover start-up
 * set-up, authorization with and without automatic numbering, cancellation, disablement and the
 * update check.
 */
using PelmeNo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;
using static Tests.Ambiente;

namespace Tests
{
    /// <summary>The jobs of the tray program, through Form1 against MariaDB and the stand-ins.</summary>
    public class Form1Tests
    {
        /// <summary>A Form1 after its Load-time set-up, as the program starts it.</summary>
        private static Form1 Iniciar()
        {
            var form = new Form1();
            // Form1_Load is private, so it is reached through Chamar with the sender and EventArgs
            // that the handler takes.
            Chamar(form, "Form1_Load", null, EventArgs.Empty);
            return form;
        }

        private static void Chamar(Form1 form, string metodo, params object[] argumentos)
        {
            // With these flags GetMethod finds only private or protected instance methods; a wrong
            // name returns null and fails here. Exceptions thrown inside the method arrive wrapped
            // in TargetInvocationException.
            typeof(Form1).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, argumentos);
        }

        private static Dictionary<string, object> VendaGravada(int seq)
        {
            return Linha("SELECT * FROM tslv010 WHERE SEQ = @0", seq);
        }

        private static string Xmls(string arquivo)
        {
            // Saved XMLs go to a folder named by the current month and year (MMyyyy), so the path
            // must be built at the time of the check.
            return Path.Combine(Pasta, "xmls", DateTime.Now.ToString("MMyyyy"), arquivo);
        }

        private static string LogGravado()
        {
            return File.ReadAllText(Path.Combine(Pasta, "log.txt"));
        }

        [Fact]
        public void InicioCriaTabelasColunasEContador()
        {
            Limpar();
            // With automatic numbering on and start number 50, start-up creates printer 1's
            // counter for company 1 and sets tsl3.NNFCE to 1.
            Configurar(cpAut: "S", nCupom: 50);
            Iniciar().Dispose();
            Assert.Equal(50, Valor<int>("SELECT NUMERO FROM nnfce WHERE CODIMP = 1 AND EMPRESA = 1"));
            Assert.Equal(1, Valor<int>("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = 'nfce' AND table_name = 'nnfce2' AND column_name = 'EMPRESA'"));
            Assert.Equal(2, Valor<int>("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = 'nfce' AND table_name = 'tslv010' AND column_name IN ('NFCEID', 'NNFCE')"));
            Assert.Equal(1, Valor<int>("SELECT NNFCE FROM tsl3"));

            // A second start with other settings keeps the one existing counter at 50. With
            // automatic numbering off, tsl3.NNFCE goes back to 0.
            Configurar(cpAut: "N", nCupom: 99);
            Iniciar().Dispose();
            Assert.Equal("50", Valor<string>("SELECT GROUP_CONCAT(NUMERO) FROM nnfce"));
            Assert.Equal(0, Valor<int>("SELECT NNFCE FROM tsl3"));
        }

        [Fact]
        public void AutorizaComONumeroDaVendaEGuardaARejeicao()
        {
            Limpar();
            int seq = Venda("000123", 25.0);
            using (Form1 form = Iniciar())
            {
                Chamar(form, "AutorizacaoCupom");
                Dictionary<string, object> venda = VendaGravada(seq);
                string chave = (string)venda["CHAVE"];
                Assert.Equal(1, venda["AUTORIZADO"]);
                // The key is made of state 35, year and month, the CNPJ, model 65, series 001 and
                // number 000000123 from the sale's CUPOM, with 44 digits in all.
                Assert.StartsWith("35" + DateTime.Now.ToString("yyMM") + Cnpj + "65001000000123", chave);
                Assert.Equal(44, chave.Length);
                Assert.Matches("^135[0-9]{12}$", (string)venda["PROTNFCE"]);
                Assert.StartsWith("https://www.nfce.fazenda.sp.gov.br/NFCeConsultaPublica/Paginas/ConsultaQRCode.aspx?p=" + chave + "|2|1|1|", (string)venda["QRCODE"]);
                Assert.Contains("<cStat>100</cStat>", (string)venda["ARQXML"]);
                Assert.Contains("<vNF>25.00</vNF>", (string)venda["ARQXML"]);
                Assert.Equal("1", venda["SERIENFCE"]);
                // The processed XML is saved as key-procnfe.xml, and nnfce2 links the key to the
                // sale's SEQ.
                Assert.True(File.Exists(Xmls(chave + "-procnfe.xml")));
                Assert.Equal(seq, Valor<int>("SELECT SEQ_VENDA FROM nnfce2 WHERE CHAVE = @0", chave));

                // The same number again, under another key: refused, and the reason stored.
                int repetida = Venda("000123", 25.0);
                Chamar(form, "AutorizacaoCupom");
                venda = VendaGravada(repetida);
                // The repeated number ends with status 2, and RETSAT holds the rejection text that
                // names the earlier key.
                Assert.Equal(2, venda["AUTORIZADO"]);
                Assert.Equal("Rejeição: Duplicidade de NF-e, com diferença na Chave de Acesso [chNFe:" + chave + "]", venda["RETSAT"]);
            }
        }

        [Fact]
        public void NumeracaoAutomaticaERecuperacaoDa539()
        {
            Limpar();
            // With automatic numbering from 7, the sale's 000001 is replaced by 000007, NFCE
            // becomes 1 and the counter moves to 8.
            Configurar(cpAut: "S", nCupom: 7);
            int seq = Venda("000001");
            using (Form1 form = Iniciar())
            {
                Chamar(form, "AutorizacaoCupom");
                Dictionary<string, object> venda = VendaGravada(seq);
                Assert.Equal(new object[] { 1, "000007", 1 }, new[] { venda["AUTORIZADO"], venda["CUPOM"], venda["NFCE"] });
                Assert.Equal(8, Valor<int>("SELECT NUMERO FROM nnfce"));
                string chave = (string)venda["CHAVE"];

                // The answer was lost: the sale is pending again and the counter did not move.
                Exec("UPDATE tslv010 SET AUTORIZADO = 0, CUPOM = '000001', CHAVE = '' WHERE SEQ = @0", seq);
                Exec("UPDATE nnfce SET NUMERO = 7");
                // On the second try the sale is authorized again as 000007 with the first key. The
                // counter, reset to 7, again ends at 8.
                Chamar(form, "AutorizacaoCupom");
                venda = VendaGravada(seq);
                Assert.Equal(new object[] { 1, "000007", chave }, new[] { venda["AUTORIZADO"], venda["CUPOM"], venda["CHAVE"] });
                Assert.Equal(8, Valor<int>("SELECT NUMERO FROM nnfce"));
            }
        }

        [Fact]
        public void CancelaEGuardaARecusa()
        {
            Limpar();
            int seq = Venda("000010");
            int recusada = Venda("000011");
            int pagamento = Inserir("tslv010b", new { SEQ010 = seq, CODIGO = 1, VALOR = 10.0 });
            Inserir("tslv010b", new { SEQ010 = recusada, CODIGO = 1, VALOR = 10.0 });
            Inserir("tsm002a", new { SEQLANC = pagamento, TPLAN = "C" });
            using (Form1 form = Iniciar())
            {
                Chamar(form, "AutorizacaoCupom");
                // Called twice so that both sales are authorized before they are marked cancelled.
                Chamar(form, "AutorizacaoCupom");
                Exec("UPDATE tslv010 SET CANC = 'S'");
                // This sale's protocol is overwritten with one that does not match, so its
                // cancellation is refused.
                Exec("UPDATE tslv010 SET PROTNFCE = '135000000000000' WHERE SEQ = @0", recusada);
                Chamar(form, "CancelamentoCupom");
            }
            Dictionary<string, object> venda = VendaGravada(seq);
            Assert.Equal(new object[] { "S", "S", 1 }, new[] { venda["EXCLUI"], venda["CANC"], venda["SATCAN"] });
            Assert.Matches("^135[0-9]{12}$", (string)venda["CHAVECANC"]);
            Assert.Contains("<cStat>135</cStat>", (string)venda["ARQXMLCANC"]);
            // The accepted cancellation deletes its payment and the linked ledger entry. The
            // refused sale keeps its payment, as checked below.
            Assert.Equal(0, Valor<int>("SELECT COUNT(*) FROM tslv010b WHERE SEQ010 = @0", seq));
            Assert.Equal(0, Valor<int>("SELECT COUNT(*) FROM tsm002a"));
            // The cancellation event XML is saved under the key with the _110111_01 suffix.
            Assert.True(File.Exists(Xmls(venda["CHAVE"] + "_110111_01-proceventonfe.xml")));

            venda = VendaGravada(recusada);
            Assert.Equal(new object[] { "", "", "Rejeição: Protocolo de Autorização de Uso difere do cadastrado" }, new[] { venda["EXCLUI"], venda["CANC"], venda["RETSATCANC"] });
            Assert.Equal(1, Valor<int>("SELECT COUNT(*) FROM tslv010b WHERE SEQ010 = @0", recusada));
        }

        [Fact]
        public void InutilizaERecusaNumeroUsado()
        {
            Limpar();
            int livre = Venda("000020", autorizado: 4);
            int usada = Venda("000021");
            using (Form1 form = Iniciar())
            {
                Chamar(form, "AutorizacaoCupom");
                // This sale already has an authorized number when it is marked for disablement, so
                // that request is refused.
                Exec("UPDATE tslv010 SET AUTORIZADO = 4 WHERE SEQ = @0", usada);
                Chamar(form, "Inutilizacao");
            }
            Dictionary<string, object> venda = VendaGravada(livre);
            Assert.Equal(new object[] { 1, 4 }, new[] { venda["INU"], venda["AUTORIZADO"] });
            Assert.Matches("^135[0-9]{12}$", (string)venda["INUPROT"]);
            // The file name holds state, two-digit year, CNPJ, model 65, series 001, and the start
            // and end of the range, both 000000020.
            Assert.True(File.Exists(Xmls("35" + DateTime.Now.ToString("yy") + Cnpj + "65001000000020000000020-procinutnfe.xml")));

            venda = VendaGravada(usada);
            // The refusal stores INU 0, status 5 and an empty protocol, and writes the error to
            // the log with the sale's SEQ.
            Assert.Equal(new object[] { 0, 5, "" }, new[] { venda["INU"], venda["AUTORIZADO"], venda["INUPROT"] });
            Assert.Contains("Erro ao inutilizar cupom " + usada + ": Rejeição: Um número da faixa já foi utilizado", LogGravado());
        }

        [Fact]
        public void VerificaAtualizacaoNoServidor()
        {
            Limpar();
            // A unique temporary folder holds versao.json, which a local python3 HTTP server on
            // port 8766 serves.
            string publicado = Path.Combine(Path.GetTempPath(), "pelmeno-update-" + Guid.NewGuid());
            Directory.CreateDirectory(publicado);
            // This publishes the program's own version, so start-up must not write update.bat.
            File.WriteAllText(Path.Combine(publicado, "versao.json"), "{ \"Versao\": \"" + Versao.VersionCode + "\", \"Link\": \"http://127.0.0.1:8766/pelmeno.zip\" }");
            Process servidor = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 8766 --directory " + publicado) { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                // Waits up to 50 × 100 ms, about 5 s, for the port to accept connections, because
                // the server process starts in the background.
                for (int i = 0; i < 50 && !Escutando(8766); i++)
                {
                    Thread.Sleep(100);
                }
                Iniciar().Dispose();
                Assert.False(File.Exists(Path.Combine(Pasta, "update.bat")));

                // A different version, 9.9, makes start-up write update.bat to download from
                // URL_ATUALIZACAO and log an update error.
                File.WriteAllText(Path.Combine(publicado, "versao.json"), "{ \"Versao\": \"9.9\", \"Link\": \"http://127.0.0.1:8766/pelmeno.zip\" }");
                Iniciar().Dispose();
                Assert.Contains("Invoke-WebRequest -Uri $env:URL_ATUALIZACAO", File.ReadAllText(Path.Combine(Pasta, "update.bat")));
                Assert.Contains("Erro ao atualizar", LogGravado());
            }
            finally
            {
                // The finally block stops the server and removes the folder even when an assert
                // fails.
                servidor.Kill();
                Directory.Delete(publicado, true);
            }
        }

        private static bool Escutando(int porta)
        {
            try
            {
                // A connection that succeeds means the server is listening, and it is closed at
                // once. A refused one throws SocketException and gives false.
                new TcpClient("127.0.0.1", porta).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
