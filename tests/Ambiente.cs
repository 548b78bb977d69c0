using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The MariaDB database that .ci/run creates (README), the settings file beside the tests and
    /// the test certificate in the Mono store; every test starts from Limpar().
    /// </summary>
    static class Ambiente
    {
        public static readonly string Pasta = AppDomain.CurrentDomain.BaseDirectory;
        public const string Cnpj = "11222333000181";

        public static void Configurar(string imp = "S", string cpAut = "N", int nCupom = 1, int empresa = 1)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // First throws InvalidOperationException when no certificate in the current user's My
            // store has PELMENO TESTE in its subject. The SerialNumber kept here is one of the two
            // forms that BuscarCertificadoDigital accepts.
            string serial = store.Certificates.Cast<X509Certificate2>().First(c => c.Subject.Contains("PELMENO TESTE")).SerialNumber;
            store.Close();
            File.WriteAllText(Path.Combine(Pasta, "config.json"), JsonConvert.SerializeObject(new
            {
                dbHost = "127.0.0.1", dbPort = 3306, dbDatabase = "nfce", dbUser = "nfce", dbPwd = "nfce",
                empresa, codImp = 1, serie = 1, nCupom, imp, cpAut,
                certSerial = serial, a3Pin = "", codSeg = "CSC-TESTE-0001", idCodSeg = 1, lote = 1
            }));
            DBNfce.Config.config = null;
        }

        public static void Limpar()
        {
            // Default settings are written first, so values one test passed to Configurar do not
            // reach the next test.
            Configurar();
            // TRUNCATE also resets each table's AUTO_INCREMENT counter, so the first Venda after
            // Limpar gets id 1.
            foreach (string tabela in new[] { "tslv010", "tslv011", "tslv010b", "tsm002a", "tsc008a", "tslc001", "tsmun", "tslc003", "tslc005", "tsl", "tsl3" })
            {
                Exec("TRUNCATE TABLE " + tabela);
            }
            Exec("DROP TABLE IF EXISTS nnfce, nnfce2");
            // DROP COLUMN IF EXISTS is MariaDB syntax; with DROP TABLE IF EXISTS it lets Limpar
            // run whether or not these were left behind.
            Exec("ALTER TABLE tslv010 DROP COLUMN IF EXISTS NFCEID, DROP COLUMN IF EXISTS NNFCE");
            Inserir("tsc008a", new
            {
                EMPCOD = 1, EMPNOM = "Padaria São João\r\nLtda", EMPCNPJ = Cnpj, EMPIE = "111.222.333.444", EMPEND = "Rua  Direita",
                EMPNUM = "10", EMPBAI = "Sé", EMPCIDAD = "São Paulo", EMPEST = "SP", EMPCEP = "01002000", CODMUN = "3550308",
                CODUF = "35", CRT = "3"
            });
            Inserir("tsl", new { CONSUM = 1, VERSAO = "2.8.812" });
            Inserir("tsl3", new { NNFCE = 0 });
            Inserir("tslc005", new { CODIGO = 1, DESCRICAO = "DINHEIRO", FSAT = "01", NDIA1 = 0 });
            Inserir("tslc005", new { CODIGO = 2, DESCRICAO = "CREDIARIO", FSAT = "", NDIA1 = 30 });
            Inserir("tslc005", new { CODIGO = 3, DESCRICAO = "VALE DA CASA", FSAT = "99", NDIA1 = 0 });
            Inserir("tslc003", new { CODIGO = 10 });
            foreach (string arquivo in new[] { "sefaz-standin.json", "log.txt", "update.bat" })
            {
                File.Delete(Path.Combine(Pasta, arquivo));
            }
            if (Directory.Exists(Path.Combine(Pasta, "xmls")))
            {
                Directory.Delete(Path.Combine(Pasta, "xmls"), true);
            }
        }

        private static MySqlConnection Conexao()
        {
            var conexao = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=nfce;Uid=nfce;Pwd=nfce;");
            conexao.Open();
            return conexao;
        }

        private static MySqlCommand Comando(MySqlConnection conexao, string sql, object[] valores)
        {
            var cmd = new MySqlCommand(sql, conexao);
            for (int i = 0; i < valores.Length; i++)
            {
                // The nth value answers @n in the SQL, and AddWithValue takes its type from the
                // value.
                cmd.Parameters.AddWithValue("@" + i, valores[i]);
            }
            return cmd;
        }

        /// <summary>Runs sql with its values as @0, @1, …</summary>
        public static void Exec(string sql, params object[] valores)
        {
            using (MySqlConnection conexao = Conexao())
            {
                Comando(conexao, sql, valores).ExecuteNonQuery();
            }
        }

        public static T Valor<T>(string sql, params object[] valores)
        {
            using (MySqlConnection conexao = Conexao())
            {
                // ChangeType turns, for example, the long of a COUNT(*) into an int, but a query
                // with no row gives null, which cannot become a value type.
                return (T)Convert.ChangeType(Comando(conexao, sql, valores).ExecuteScalar(), typeof(T));
            }
        }

        /// <summary>The first row of the query, by column name.</summary>
        public static Dictionary<string, object> Linha(string sql, params object[] valores)
        {
            using (MySqlConnection conexao = Conexao())
            using (MySqlDataReader leitor = Comando(conexao, sql, valores).ExecuteReader())
            {
                // With no row, Read returns false and GetValue throws, so the query must match
                // one; NULL columns come back as DBNull.Value.
                leitor.Read();
                return Enumerable.Range(0, leitor.FieldCount).ToDictionary(leitor.GetName, leitor.GetValue);
            }
        }

        /// <summary>Inserts one row whose columns are the object's properties; returns its id.</summary>
        public static int Inserir(string tabela, object linha)
        {
            PropertyInfo[] colunas = linha.GetType().GetProperties();
            using (MySqlConnection conexao = Conexao())
            {
                // The same property array gives names and values in one order: for new { CONSUM =
                // 1, VERSAO = "2.8.812" } on tsl the SQL is INSERT INTO tsl (CONSUM,VERSAO) VALUES
                // (@0,@1).
                string sql = "INSERT INTO " + tabela + " (" + string.Join(",", colunas.Select(c => c.Name)) + ") VALUES ("
                    + string.Join(",", colunas.Select((c, i) => "@" + i)) + ")";
                Comando(conexao, sql, colunas.Select(c => c.GetValue(linha)).ToArray()).ExecuteNonQuery();
                // LAST_INSERT_ID is kept per connection, so it has to run on this one; on a table
                // without AUTO_INCREMENT it gives 0.
                return Convert.ToInt32(new MySqlCommand("SELECT LAST_INSERT_ID()", conexao).ExecuteScalar());
            }
        }

        /// <summary>A pending NFC-e sale of company 1, printer 1, with one item of product 10.</summary>
        public static int Venda(string cupom = "000001", double valor = 10.0, int autorizado = 0)
        {
            int seq = Inserir("tslv010", new
            {
                CUPOM = cupom, DATA = DateTime.Today, BRUTO = valor, LIQUIDO = valor, CODFORM = 1, CODCLI = 1,
                EMPRESA = 1, CODIMP = 1, NFCE = 1, SAT = 1, AUTORIZADO = autorizado
            });
            // The item's CUPOM is the sale's generated id, not the cupom text, and with quantity 1
            // its UNIT and TOTAL both equal valor.
            Inserir("tslv011", new
            {
                CUPOM = seq, CODPROD = 10, DESCRICAO = "Pão francês", UNIDADE = "KG", NCM = "19059090", CFOP = "5102",
                CST = "000", CSTPIS = "01", CSTCOF = "01", QUANT = 1.0, UNIT = valor, TOTAL = valor, ALIICMS = 18.0,
                CST_CBS = "000", CCLASSTRIB = "000001", ALI_CBS = 0.9, IBS_UF = 0.1
            });
            return seq;
        }
    }
}
