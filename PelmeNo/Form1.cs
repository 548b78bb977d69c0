/*
 * Runs as a tray-resident Windows Forms service that, once per second, reads pending NFC-e
 * coupons, cancellations and number voidings from the database, sends them to the tax authority
 * web services through the Unimake library, and writes each outcome back. Load does one-time
 * set-up in a fixed order: it hides the window, registers autostart, checks for an update, loads
 * the config and certificate, prepares the tables and then starts the timer. Each tick disables
 * the timer and runs authorization, cancellation and voiding, in that order, on a worker thread,
 * then re-enables the timer. The executando and fechar flags let a close request wait until the
 * running pass ends. Program.config and the selected certificate are shared by every pass.
 */
using DBNfce;
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Drawing;
using Unimake.Business.Security;
using Unimake.Business.DFe.Xml.NFe;
using Unimake.Business.DFe.Servicos;
using Unimake.Business.DFe.Servicos.NFCe;
using IWshRuntimeLibrary;
using Newtonsoft.Json;
using PelmeNo.API;
using System.Diagnostics;
using System.IO;
using Unimake.Business.DFe.Xml;
using System.Text.RegularExpressions;
using Unimake.Business.DFe.Security;

namespace PelmeNo
{
    /// <summary>
    /// The window stays hidden after Load, and the tray icon's menu and double-click are the way
    /// back to it.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Hidden in FecharAplicacao and in FormClosing so the icon does not linger in the
        /// notification area after exit.
        /// </summary>
        NotifyIcon notifyIcon;
        /// <summary>
        /// Stays null until Load finishes its set-up steps. Form1_Load uses it to run set-up only
        /// once, and FormClosing uses it to decide whether there is a service to stop.
        /// </summary>
        Timer t1;
        /// <summary>
        /// Set by CarregaCertificado and placed in every Configuracao built for authorization,
        /// cancellation and voiding.
        /// </summary>
        X509Certificate2 CertificadoSelecionado;

        /// <summary>
        /// True while a tick's pass is running. FormClosing refuses to close while it is set.
        /// </summary>
        bool executando = false;
        /// <summary>
        /// Set when a close was refused during a pass. The tick then calls Close itself instead of
        /// restarting the timer.
        /// </summary>
        private bool fechar = false;

        /// <summary>
        /// Disposed in Dispose, but InitializeComponent never assigns it, so it stays null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label label1;

        public Form1()
        {
            InitializeComponent();

            // Must come after InitializeComponent, because the tray icon copies this.Icon, which
            // is loaded from resources there.
            InicializarNotifyIcon();
        }

        private void InicializarNotifyIcon()
        {
            // Inicializa o NotifyIcon e o configura para aparecer apenas na área de notificação
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = this.Icon; // Icone mostrado na área de notificação
            notifyIcon.Text = "PelmeNo"; // Texto no ícone da área de notificação
            notifyIcon.Visible = true; // Torna o ícone visível na área de notificação

            // Adiciona opções ao NotifyIcon (Clicar com o botão direito para exibir um menu)
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            // The Abrir item and the icon's double-click share one handler. Sair goes through
            // Close, so the FormClosing check on a running pass still applies.
            contextMenuStrip.Items.Add("Abrir", null, MostrarFormulario);
            contextMenuStrip.Items.Add("Sair", null, FecharAplicacao);

            notifyIcon.ContextMenuStrip = contextMenuStrip;
            notifyIcon.DoubleClick += MostrarFormulario; // Evento para abrir o formulário quando o usuário clicar duas vezes no ícone
        }

        private void MostrarFormulario(object sender, EventArgs e)
        {
            // Exibe o formulário e coloca na frente
            this.Show();
            // Show alone would leave a minimized window minimized, so the state is restored as
            // well.
            WindowState = FormWindowState.Normal; // Restaura o formulário para o estado normal
            ShowInTaskbar = true; // Exibe o icone na barra de tefa
        }

        private void FecharAplicacao(object sender, EventArgs e)
        {
            // Fecha a aplicação completamente
            notifyIcon.Visible = false;
            // Close raises FormClosing. If a pass is running, the close is deferred and T1_Tick
            // finishes it.
            this.Close();
        }

        protected override void OnResize(EventArgs e)
        {
            // Minimizing is turned into hide-to-tray, so the window never stays minimized on the
            // taskbar.
            base.OnResize(e);

            // Verifica se a janela foi minimizada
            if (WindowState == FormWindowState.Minimized)
            {
                EsconderFormulario();
            }
        }

        /// <summary>
        /// Used both at Load and on minimize. The tray icon is the only way to show the window
        /// again.
        /// </summary>
        private void EsconderFormulario()
        {
            // Oculta o formulário e remove o ícone da barra de tarefas
            this.Hide();
            ShowInTaskbar = false;
        }

        // INICIA FORM
        private string servicePath = AppContext.BaseDirectory + "\\PelmeNo.exe"; // Caminho da aplicação

        private void Form1_Load(object sender, EventArgs e)
        {
            // Mono raises Load again when hiding the form recreates its handle: the set-up, and
            // its timer, must run only once.
            if (t1 != null) return;

            // An exception from any step below is logged and ends the application. For example,
            // CarregaConfig throws when no certificate serial is configured.
            try
            {

                // Hiding first keeps the window from ever appearing, so only the tray icon shows.
                EsconderFormulario();

                // Método para criar o atalho
                CriarAtalhoNoInicializar(servicePath, "PelmeNo");
                // Both the Startup-folder shortcut and a logon task point at the same executable
                // path.
                AdicionarTarefaInicializar(servicePath, "PelmeNo");

                // Runs before the config is loaded. When the published version code differs, it
                // starts the updater and requests an exit.
                BuscaAtualizacao();
                // Must precede the table steps and the timer, since they all read Program.config
                // and each pass signs with the certificate loaded here.
                CarregaConfig();
                IniciaTabelaCupom();

                //Verificação e criação das tabela e campos para cpAut
                VerificacaoTabelas();

                // Replaces the fixed title set by InitializeComponent with the running version.
                this.Text = "Autorizador NFCE V:" + Versao.Version;

                // Ticks every second. T1_Tick disables the timer while it works, so passes never
                // overlap and the next one starts about a second after the previous one ends.
                t1 = new Timer();
                t1.Tick += T1_Tick;
                t1.Interval = 1000;
                t1.Enabled = true;

                Log.Gravar("Iniciando Serviço NFCE");
            }
            catch (Exception ex)
            {
                Log.Gravar(ex.Message);
                Log.Gravar(ex.StackTrace);
                Application.Exit();
            }
        }

        private void IniciaTabelaCupom()
        {
            // Failures here are only logged, so Load goes on to VerificacaoTabelas and the timer
            // even if table creation fails.
            try
            {
                Log.Gravar("Verificando criação tabela");
                // Mode cpAut "S" requires imp "S". Otherwise the user is told and an exit is
                // requested.
                if (Program.config.cpAut == "S" && Program.config.imp != "S")
                {
                    Log.Gravar("Exibindo msg usuario");
                    MessageBox.Show("Não foi possivel iniciar o Autorizado NFCE pois Código IMP não foi informado", "NFCE");
                    Application.Exit();
                }
                // Both tables are created and given the empresa column before any read or insert
                // below.
                CMD_NNFCE.CreateTable();
                CMD_NNFCE2.CreateTable();
                //Adiciona coluna empresa
                CMD_NNFCE.CheckAndCreateFieldEmpresa();
                CMD_NNFCE2.CheckAndCreateFieldEmpresa();

                // Seeds the counter row once with the configured starting number nCupom. An
                // existing row is left untouched, so a later change to nCupom does not move the
                // counter.
                if (!CMD_NNFCE.VerificaRegistro())
                {
                    CMD_NNFCE.CriarRegistro(Program.config.nCupom);
                }
            }
            catch (Exception ex)
            {
                Log.Gravar(ex.Message);
                Log.Gravar(ex.StackTrace);
            }
        }

        //Verificação e criação das tabela e campos para cpAut
        public void VerificacaoTabelas()
        {
            // Passes 1 to AtualizaCupomAut when cpAut is "S" and 0 for any other value. Failures
            // are only logged.
            try
            {
                CMD_TSLV.VerificaNfceId();
                CMD_TSLV.VerificaNNfce();

                if (Program.config.cpAut == "S")
                {
                    CMD_TSL.AtualizaCupomAut(1);
                }
                else
                {
                    CMD_TSL.AtualizaCupomAut(0);
                }
            }
            catch (Exception ex)
            {
                Log.Gravar(ex.Message);
                Log.Gravar(ex.StackTrace);
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close during a pass is cancelled and remembered. T1_Tick calls Close again once
            // executando is false, and this check then lets the close through.
            if (executando)
            {
                e.Cancel = true;
                fechar = true;
                return;
            }

            // t1 is still null when the form closes before set-up finished, for example after an
            // expired certificate, so the stop block is skipped then.
            notifyIcon.Visible = false;
            if (t1 != null)
            {
                // The timer is stopped before Program.config is cleared, since every pass reads
                // the config.
                t1.Stop();
                Program.config = null;
                Log.Gravar("Parando Serviço NFCE");
            }
        }

        private void BuscaAtualizacao()
        {
            try
            {
                // Any status other than 200 is logged, and startup continues with the installed
                // version.
                var resultado = Api.GetUpdates();

                if (resultado.status == 200)
                {
                    // Any difference counts, not only a higher code, so whatever code is published
                    // triggers the updater.
                    if (resultado.Data.Versao != Versao.VersionCode)
                    {
                        string batchFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.bat");

                        // The script waits 2 seconds for this process to exit and downloads the
                        // zip from URL_ATUALIZACAO. It then extracts the zip over the application
                        // folder, deletes it, starts PelmeNo.exe, waits 5 seconds and deletes
                        // itself.
                        string batchContent = @"
@echo off
setlocal enabledelayedexpansion

set ZIPFILE=pelmeno.zip
set DESTINO=%~dp0

timeout /t 2 /nobreak > nul

echo Baixando atualizacao...
powershell -Command ""Invoke-WebRequest -Uri $env:URL_ATUALIZACAO -OutFile '!DESTINO!!ZIPFILE!'""

echo Extraindo atualizacao...
powershell -Command ""Expand-Archive -Path '!DESTINO!!ZIPFILE!' -DestinationPath '!DESTINO!' -Force""

echo Limpando arquivos temporarios...
del ""!DESTINO!!ZIPFILE!""

echo Iniciando o sistema...
start """" ""!DESTINO!PelmeNo.exe""

timeout /t 5 /nobreak > nul  :: Espera 5 segundos para garantir que o PelmeNo.exe seja iniciado

echo Removendo o atualizador...
del ""%~f0""

exit
";
                        System.IO.File.WriteAllText(batchFilePath, batchContent);

                        ProcessStartInfo psi = new ProcessStartInfo
                        {
                            FileName = batchFilePath,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            UseShellExecute = false
                        };
                        // The link reaches the script as an environment variable instead of being
                        // written into the script text. A null link becomes empty.
                        psi.EnvironmentVariables["URL_ATUALIZACAO"] = resultado.Data.Link ?? string.Empty;

                        // The exit follows the start at once, and the script's first wait gives
                        // this process time to release its files before they are overwritten.
                        Process.Start(psi);
                        Application.Exit();
                    }
                }
                else
                {
                    Log.Gravar("Erro ao atualizar: " + resultado.Message);
                }
            }
            catch (Exception exp)
            {
                Log.Gravar("Erro ao atualizar: " + exp.Message);
                Log.Gravar(exp.StackTrace);
            }
        }

        // Cria atalho para iniciar o autorizador
        private void CriarAtalhoNoInicializar(string caminhoArquivo, string nomeAtalho)
        {
            // Caminho para a pasta de Inicialização
            string caminhoAtalho = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), nomeAtalho + ".lnk");

            // An existing shortcut is kept as is, so moving the executable leaves it pointing at
            // the old path.
            if (System.IO.File.Exists(caminhoAtalho))
            {
                return;
            }

            // Criar o atalho usando o WScript.Shell (via COM)
            WshShell shell = new WshShell();
            IWshShortcut atalho = (IWshShortcut)shell.CreateShortcut(caminhoAtalho);
            atalho.TargetPath = caminhoArquivo; // Caminho do arquivo executável
            atalho.WorkingDirectory = System.IO.Path.GetDirectoryName(caminhoArquivo); // Diretório de trabalho
            atalho.Save(); // Salvar o atalho
        }

        private void AdicionarTarefaInicializar(string caminhoArquivo, string nomeAtalho)
        {
            // /sc ONLOGON runs the task at each user logon, /rl HIGHEST requests the highest run
            // level, and /f replaces a task with the same name. So the task is re-created on every
            // start.
            string arguments = $"/create /tn \"{nomeAtalho}\" /tr \"{caminhoArquivo}\" /sc ONLOGON /rl HIGHEST /f";

            // Shell execute with the runas verb shows an elevation prompt each time Load runs.
            ProcessStartInfo psi = new ProcessStartInfo("schtasks", arguments)
            {
                UseShellExecute = true,
                Verb = "runas" // Solicita elevação de privilégios
            };

            // A refused elevation prompt makes Process.Start throw. The exception is ignored so
            // startup continues without the task.
            try
            {
                Process.Start(psi);
            }
            catch (Exception)
            {
            }
        }

        private void CarregaConfig()
        {
            Program.config = ConfigUninfe.ConfigManager.getStorage();

            // The exception is caught by Form1_Load, which logs it and exits.
            if (Program.config.certSerial == string.Empty)
                throw new Exception("Certificado não informado");

            CarregaCertificado();
        }

        private void CarregaCertificado()
        {
            CertificadoDigital certificado = new CertificadoDigital();

            // Looks the certificate up by the serial stored in the config.
            CertificadoSelecionado = certificado.BuscarCertificadoDigital(Program.config.certSerial);

            // A3 certificates get the configured PIN set on their private key.
            if (CertificadoSelecionado.IsA3())
            {
                CertificadoSelecionado.SetPinPrivateKey(Program.config.a3Pin);
            }

            //### PROCESSO DE VERIFICAÇÃO SE O CERTIFICADO ESTÁ PROXIMO DE EXPIRAR
            //Faz a verificação da validade do certificado assim que é carregado.

            //Armazena a data de validade do certificado.
            var DataVencimento = CertificadoSelecionado.NotAfter.Date;

            //Data de hoje.
            var Hoje = DateTime.Now.Date;


            //Verifica se certificado esta vencido.
            if (DataVencimento < Hoje)
            {
                // Dates are compared without time of day. An expiry day before today counts as
                // expired, and the form is closed.
                MessageBox.Show("Certificado Expirado", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);

                this.Close();
                return;
            }
            else
            {
                //Verifica se o certificado esta proximo de expirar
                if (DataVencimento <= Hoje.AddDays(3))
                {
                    // Warns when expiry is at most three days away. With expiry 3 days ahead,
                    // today plus 3 equals it and the warning shows; at 4 days ahead it does not.
                    MessageBox.Show("Seu certificado está proximo de expirar: " + DataVencimento.ToString("dd/MM/yyyy"), "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
        }

        private async void T1_Tick(object sender, EventArgs e)
        {
            // Disabled first, so no other tick can start while this pass awaits.
            t1.Enabled = false;
            executando = true;

            try
            {
                // The three services run on a pool thread so the window stays responsive, and the
                // await resumes on the UI thread, where t1 and Close are used. Each service
                // catches its own errors, so the catch below only sees what escapes them.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    AutorizacaoCupom();
                    CancelamentoCupom();
                    Inutilizacao();
                });
            }
            catch (Exception exp)
            {
                Log.Gravar(exp.Message);
                Log.Gravar(exp.StackTrace);
            }

            // Cleared before fechar is checked, so the Close below gets past FormClosing.
            executando = false;

            if (fechar)
            {
                Close();
            }
            else
            {
                t1.Enabled = true;
            }
        }

        private string getPathXml()
        {
            // One folder per month under xmls, named with the month and then the four-digit year,
            // created when missing.
            string pathXml = Path.Combine(AppContext.BaseDirectory, "xmls", DateTime.Now.ToString("MMyyyy"));

            if (!Directory.Exists(pathXml))
            {
                Directory.CreateDirectory(pathXml);
            }

            return pathXml;
        }

        private string getPathXmlErro(int seq, string chave)
        {
            // Same monthly layout under xmls_manual. The file name joins sequence and key, so seq
            // 12 with key "ABC" gives "12-ABC.xml".
            string pathXml = Path.Combine(AppContext.BaseDirectory, "xmls_manual", DateTime.Now.ToString("MMyyyy"));

            if (!Directory.Exists(pathXml))
            {
                Directory.CreateDirectory(pathXml);
            }

            return Path.Combine(pathXml, string.Format("{0}-{1}.xml", seq, chave));
        }

        //### INICIO AUTORIZAÇÃO
        private void AutorizacaoCupom()
        {
            // Declared outside the loop so the outer catch can mark the coupon that was in
            // progress.
            TSLV010 Cupom = null;
            try
            {
                int serie = Program.config.serie;

                TSC008A Empresa = CMD_TSC008A.BuscaEmpresa();
                List<TSLV010> Cupons = CMD_TSLV.BuscaCupons();

                foreach (TSLV010 item in Cupons)
                {
                    Cupom = item;

                    // The batch number is read fresh for each coupon and is only advanced when a
                    // protocol comes back.
                    int lote = ConfigUninfe.ConfigManager.getLote();
                    List<TSLV011> Itens = CMD_TSLV.BuscaProdutosCupom(item.SEQ);
                    List<TSLV010B> Pg = CMD_TSLV.BuscaPagamentos(item.SEQ);

                    DateTime Hoje = DateTime.Now;
                    string atualizaHorario = Hoje.ToString("HH:mm:ss");

                    // In cpAut mode the number from CMD_NNFCE replaces item.CUPOM, padded to six
                    // digits, so 42 becomes "000042". AumentaCupom is only called after case 100
                    // or 150, or after a matched 539.
                    int NCupom = CMD_NNFCE.BuscaCupom();

                    if (Program.config.cpAut == "S")
                    {
                        item.CUPOM = NCupom.ToString().PadLeft(6, '0');
                    }

                    Nfce nfce = new Nfce(item, Itens, Pg, Empresa, lote, serie);

                    // Only authorization sets CSC and its id. The cancellation and voiding configs
                    // carry just the type and certificate.
                    Configuracao config = new Configuracao
                    {
                        TipoDFe = TipoDFe.NFCe,
                        CertificadoDigital = CertificadoSelecionado,
                        CSC = Program.config.codSeg,
                        CSCIDToken = Program.config.idCodSeg,
                    };

                    EnviNFe xml = nfce.GeraNfce();


                    var xmlDocument = xml.GerarXML();


                    var chaveElement = xmlDocument.GetElementsByTagName("infNFe")[0];
                    // The access key is the Id attribute without its first three characters. For
                    // example, Id "NFe123" gives "123".
                    var chave = chaveElement.Attributes["Id"].Value.Substring(3);

                    System.IO.File.WriteAllText("debug.txt", xmlDocument.OuterXml);
                    Log.Gravar("Gravando XML debug");

                    Autorizacao autorizacao = new Autorizacao(xml, config);

                    try
                    {
                        // Stores number, key and sale sequence before sending, so a later reply
                        // that cites this key in case 539 can be traced back to its sale.
                        CMD_NNFCE2.InserirNumero(NCupom, chave, item.SEQ);
                        autorizacao.Executar();

                        // A reply without a protocol goes to the else branch and is recorded with
                        // status 2 and the batch-level motive.
                        if (autorizacao.Result?.ProtNFe != null)
                        {
                            // The batch counter advances whenever a protocol came back, whatever
                            // its status.
                            ConfigUninfe.ConfigManager.addLote();

                            // Every listed status saves the distribution XML. Only 100 and 150
                            // then record the coupon as authorized and continue; the rest break to
                            // the status 2 record below.
                            switch (autorizacao.Result.ProtNFe.InfProt.CStat)
                            {
                                case 100:
                                case 110:
                                case 150:
                                case 205:
                                case 301:
                                case 302:
                                case 303:
                                    try
                                    {
                                        string pathXml = getPathXml();
                                        autorizacao.GravarXmlDistribuicao(pathXml);
                                    }
                                    catch (Exception exp)
                                    {
                                        Log.Gravar("Erro ao gerar xml do cupom " + item.CUPOM + ": " + exp.Message);
                                    }

                                    if (autorizacao.Result.ProtNFe.InfProt.CStat == 100 || autorizacao.Result.ProtNFe.InfProt.CStat == 150)
                                    {
                                        // Builds the processed XML and deserializes it to read the
                                        // QR code from InfNFeSupl. Its InnerXml is also stored.
                                        var xmlReturnDocument = autorizacao.NfeProcResult.GerarXML();
                                        var xmlReturn = System.Xml.XmlHelper.Deserialize<NfeProc>(xmlReturnDocument);

                                        if (Program.config.cpAut == "S")
                                        {
                                            CMD_NNFCE.AumentaCupom();

                                            CMD_TSLV.AutorizaCupomAut(item.SEQ, 1, xmlReturn.NFe.InfNFeSupl.QrCode, autorizacao.Result.ProtNFe.InfProt.ChNFe, xmlReturnDocument.InnerXml, autorizacao.Result.ProtNFe.InfProt.NProt, ""
                                                                        , 0, item.CUPOM, 1, serie.ToString());
                                        }
                                        else
                                        {
                                            CMD_TSLV.AutorizaCupom(item.SEQ, 1, xmlReturn.NFe.InfNFeSupl.QrCode, autorizacao.Result.ProtNFe.InfProt.ChNFe, xmlReturnDocument.InnerXml, autorizacao.Result.ProtNFe.InfProt.NProt, ""
                                                                        , 0, serie.ToString());
                                        }

                                        // Stores the time captured before sending, not the time of
                                        // the reply.
                                        CMD_TSLV.AtualizaHorarioCupom(item.SEQ, atualizaHorario, Hoje);

                                        // continue skips the failure record after the switch.
                                        continue;
                                    }
                                    break;
                                case 539:
                                    if (Program.config.cpAut == "S")
                                    {
                                        // Extracts the key from the motive text, so
                                        // "...[chNFe:123]" yields "123".
                                        Match match = Regex.Match(autorizacao.Result.ProtNFe.InfProt.XMotivo, @"\[chNFe:(\d+)\]");

                                        if (match.Success)
                                        {
                                            string chaveEncontrada = match.Groups[1].Value.Trim();
                                            // Finds the sale stored for that key by InserirNumero.
                                            // That sale is marked authorized with the current
                                            // number, the counter advances, and the return ends
                                            // this pass, leaving the remaining coupons for the
                                            // next tick.
                                            var buscaCupom = CMD_NNFCE2.BuscarChave(chaveEncontrada);

                                            if (buscaCupom != null)
                                            {
                                                CMD_TSLV.AutorizaCupomAut(buscaCupom.SEQ_VENDA, 1, "", chaveEncontrada, "", "", ""
                                                                            , 0, NCupom.ToString().PadLeft(6, '0'), 1, serie.ToString());

                                                CMD_NNFCE.AumentaCupom();
                                                return;
                                            }
                                        }
                                    }
                                    break;
                            }

                            // Reached by unlisted statuses, by listed ones other than 100 and 150,
                            // and by a 539 with no matching key. The coupon gets status 2 and the
                            // motive.
                            if (Program.config.cpAut == "S")
                            {
                                CMD_TSLV.AutorizaCupomAut(item.SEQ, 2, "", "", "", "", autorizacao.Result.ProtNFe.InfProt.XMotivo
                                                            , item.CONTRI, "000001", 0, "");
                            }
                            else
                            {
                                CMD_TSLV.AutorizaCupom(item.SEQ, 2, "", "", "", "", autorizacao.Result.ProtNFe.InfProt.XMotivo
                                                        , item.CONTRI, "");
                            }
                        }
                        else
                        {
                            if (Program.config.cpAut == "S")
                            {
                                CMD_TSLV.AutorizaCupomAut(item.SEQ, 2, "", "", "", "", autorizacao.Result.XMotivo
                                                        , item.CONTRI, "000001", 0, "");
                            }
                            else
                            {
                                CMD_TSLV.AutorizaCupom(item.SEQ, 2, "", "", "", "", autorizacao.Result.XMotivo
                                                        , item.CONTRI, "");
                            }
                        }

                        continue;

                    }
                    catch (Exception exp1)
                    {
                        // An exception while sending or recording marks only this coupon with
                        // status 2 and the message, then moves on to the next coupon.
                        if (Program.config.cpAut == "S")
                        {
                            CMD_TSLV.AutorizaCupomAut(item.SEQ, 2, "", "", "", "", "Exceção 1: " + exp1.Message + "\n\n" + exp1.StackTrace
                                                    , item.CONTRI, "000001", 0, "");
                        }
                        else
                        {
                            CMD_TSLV.AutorizaCupom(item.SEQ, 2, "", "", "", "", "Exceção 1: " + exp1.Message
                                                    , item.CONTRI, "");
                        }
                        continue;
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors outside the per-coupon try, such as while loading items or building the
                // XML, end the whole pass. The coupon in progress, if any, gets status 2.
                if (Cupom != null)
                {
                    CMD_TSLV.AutorizaCupom(Cupom.SEQ, 2, "", "", "", "", "Exceção 2: " + exp.Message + "\n\n" + exp.StackTrace
                                            , 0, "");
                }
                Log.Gravar(exp.Message);
                Log.Gravar(exp.StackTrace);
            }
        }
        //### FIM AUTORIZAÇÃO

        //### INICIO CANCELAMENTO
        private void CancelamentoCupom()
        {
            try
            {
                // Read once per pass. CODUF is parsed as a number into the state code, and a
                // non-numeric value throws into the catch, ending the pass.
                TSC008A Empresa = CMD_TSC008A.BuscaEmpresa();
                List<TSLV010> Cupons = CMD_TSLV.BuscaCancelamentos();

                foreach (TSLV010 item in Cupons)
                {
                    // These payment rows are passed to DeletaCancelamento after a successful
                    // cancellation.
                    List<TSLV010B> Pg = CMD_TSLV.BuscaPagamentosCanc(item.SEQ);
                    int lote = ConfigUninfe.ConfigManager.getLote();

                    //Cria xml de cancelamento
                    DateTime hoje = DateTime.Now;
                    // Each request carries one event with sequence 1, a fixed justification and
                    // the production environment. Protocol and key come from the coupon row.
                    var cancelar = new EnvEvento
                    {
                        Versao = "1.00",
                        IdLote = lote.ToString(),
                        Evento = new List<Evento>
                        {
                            new Evento
                            {
                                Versao = "1.00",
                                InfEvento= new InfEvento(new DetEventoCanc
                                {
                                    Versao = "1.00",
                                    NProt = item.PROTNFCE,
                                    XJust = "ERRO DE DIGITACAO DA NFC-E"
                                })
                                {
                                    COrgao= (UFBrasil)int.Parse(Empresa.CODUF),
                                    ChNFe = item.CHAVE,
                                    CNPJ = Empresa.EMPCNPJ,
                                    DhEvento = hoje,
                                    TpEvento = TipoEventoNFe.Cancelamento,
                                    NSeqEvento = 1,
                                    VerEvento = "1.00",
                                    TpAmb = TipoAmbiente.Producao
                                }
                            }
                        }
                    };

                    Configuracao config = new Configuracao
                    {
                        TipoDFe = TipoDFe.NFCe,
                        CertificadoDigital = CertificadoSelecionado
                    };

                    //cria classe de serviço que ira enviar o cancelamento
                    var CancelamentoNfce = new RecepcaoEvento(cancelar, config);
                    CancelamentoNfce.Executar();

                    //Verifica se o lote do evento foi processado
                    if (CancelamentoNfce.Result.CStat == 128)
                    {
                        // Only a processed batch advances the batch counter. The status of the
                        // first returned event then decides the outcome.
                        ConfigUninfe.ConfigManager.addLote();

                        //Verifica se o cancelamento foi realizado com sucesso
                        switch (CancelamentoNfce.Result.RetEvento[0].InfEvento.CStat)
                        {
                            // Both statuses save the XML and record the event protocol with "S"
                            // before DeletaCancelamento runs. Any other status stores only the
                            // motive.
                            case 135:
                            case 155:
                                string pathXml = getPathXml();
                                CancelamentoNfce.GravarXmlDistribuicao(pathXml);

                                var xmlCancelamento = CancelamentoNfce.Result.RetEvento[0].GerarXML();

                                CMD_TSLV.AutorizaCupomCanc(item.SEQ, "S", xmlCancelamento.InnerXml, CancelamentoNfce.Result.RetEvento[0].InfEvento.NProt, ""
                                                            , 1, "S");

                                CMD_TSLV.DeletaCancelamento(item, Pg);
                                break;
                            default:
                                CMD_TSLV.AutorizaCupomCanc(item.SEQ, "", "", "", CancelamentoNfce.Result.RetEvento[0].InfEvento.XMotivo, 0, "");
                                break;
                        }
                    }
                    else
                    {
                        // When the batch itself was not processed, the batch-level motive is
                        // stored for this coupon.
                        CMD_TSLV.AutorizaCupomCanc(item.SEQ, "", "", "", CancelamentoNfce.Result.XMotivo, 0, "");
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Gravar(exp.Message);
                Log.Gravar(exp.StackTrace);
            }
        }
        //### FIM CANCELAMENTO

        //### INICIO INUTILIZACAO
        private void Inutilizacao()
        {
            // Each pending row voids a single number: start and end are both the parsed coupon
            // number, so "000042" becomes 42. The year is the last two digits of the current year.
            try
            {
                TSC008A Empresa = CMD_TSC008A.BuscaEmpresa();
                List<TSLV010> Cupons = CMD_TSLV.BuscarInutilizacao();

                foreach (TSLV010 item in Cupons)
                {
                    DateTime hoje = DateTime.Now;

                    var inutilizar = new InutNFe
                    {
                        Versao = "4.00",
                        InfInut = new InutNFeInfInut
                        {
                            Ano = hoje.ToString("yy"),
                            CNPJ = Empresa.EMPCNPJ,
                            CUF = (UFBrasil)int.Parse(Empresa.CODUF),
                            Mod = ModeloDFe.NFCe,
                            NNFIni = int.Parse(item.CUPOM),
                            NNFFin = int.Parse(item.CUPOM),
                            Serie = Program.config.serie,
                            TpAmb = TipoAmbiente.Producao,
                            XJust = "Erro de digitacao"
                        }
                    };

                    Configuracao config = new Configuracao
                    {
                        TipoDFe = TipoDFe.NFCe,
                        CertificadoDigital = CertificadoSelecionado
                    };

                    var service = new Inutilizacao(inutilizar, config);
                    service.Executar();

                    // Status 102 saves the XML and records 1 and 4 with the protocol. Anything
                    // else records 0 and 5 and logs the motive, and the pass continues with the
                    // next row.
                    if (service.Result.InfInut.CStat == 102)
                    {
                        string pathXml = getPathXml();
                        service.GravarXmlDistribuicao(pathXml);

                        CMD_TSLV.AutorizarInutilizacao(item.SEQ, 1, 4, service.Result.InfInut.NProt);

                    }
                    else
                    {
                        CMD_TSLV.AutorizarInutilizacao(item.SEQ, 0, 5, "");

                        Log.Gravar(string.Format("Erro ao inutilizar cupom {0}: {1}", item.SEQ, service.Result.InfInut.XMotivo));
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Gravar(exp.Message);
                Log.Gravar(exp.StackTrace);
            }
        }
        //### FIM INUTILIZACAO

        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal. Since components stays null, only the base class does
            // work here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The title set here is replaced in Load, and the Load and FormClosing
        /// handlers are wired here, so renaming them means updating this wiring.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(410, 93);
            this.label1.TabIndex = 0;
            this.label1.Text = "Autorizador NFCE";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(9F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 111);
            this.Controls.Add(this.label1);
            this.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Autorizador NFCE V:1.2";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
    }
}
