/*
 * Reads and updates the tslv010 sale headers, their tslv011 item lines and tslv010b payment lines
 * over one shared MySQL connection. Pending work is found by filtering tslv010 on status columns
 * (AUTORIZADO, CANC, INU), and the update methods write results back, changing those columns so a
 * handled row drops out of the next query. Every method checks the connection first: when it is
 * down, readers return an empty list, null or false, and writers do nothing. Config.config sets
 * the EMPRESA and CODIMP scope of the pending-row queries. VerificaNfceId and VerificaNNfce add
 * the NFCEID and NNFCE columns that BuscaCupons reads by name, so they need to run before it.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace DBNfce
{
    public static class CMD_TSLV
    {
        /// <summary>
        /// One connection object shared by every method here; all of them call IsConnect on it
        /// first and skip the work when it reports false.
        /// </summary>
        private static DBConnection db = DBConnection.Instance();

        #region AUTORIZAÇÃO

        /// <summary>
        /// Returns the next tslv010 row waiting for authorization (AUTORIZADO = 0, NFCE = 1, SAT =
        /// 1, not marked EXCLUI = 'S'). LIMIT 1 means the list has zero or one element. The
        /// AutorizaCupom family sets AUTORIZADO to a new status, which takes the row off this
        /// queue. If that status is 0 again, the same row is returned on the next call.
        /// </summary>
        public static List<TSLV010> BuscaCupons()
        {
            List<TSLV010> cupons = new List<TSLV010>();

            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();

                // Any imp value other than "N", including null, takes the else branch and also
                // filters by CODIMP.
                if (Config.config.imp == "N")
                {
                    cmd.CommandText = "SELECT * FROM tslv010 WHERE NFCE = 1 AND AUTORIZADO = 0 AND EXCLUI <> 'S' AND EMPRESA = ?empresa AND SAT = 1 LIMIT 1";

                    // When cpAut is "S" the text set just above is replaced, narrowing the match
                    // to CUPOM = '000001'. The parameters are added after the text is chosen, so
                    // both variants bind the same ?empresa value.
                    if (Config.config.cpAut == "S")
                    {
                        cmd.CommandText = "SELECT * FROM tslv010 WHERE NFCE = 1 AND AUTORIZADO = 0 AND EXCLUI <> 'S' AND CUPOM = '000001' AND EMPRESA = ?empresa AND SAT = 1 LIMIT 1";
                    }
                    cmd.Parameters.AddWithValue("?empresa", Config.config.empresa);
                }
                else
                {
                    // Same as the branch above plus a CODIMP filter. The cpAut override again adds
                    // CUPOM = '000001', the same value AutorizaCupomAut writes by default.
                    cmd.CommandText = "SELECT * FROM tslv010 WHERE NFCE = 1 AND AUTORIZADO = 0 AND EXCLUI <> 'S' " + "AND CODIMP = ?codimp AND EMPRESA = ?empresa AND SAT = 1 LIMIT 1";

                    if (Config.config.cpAut == "S")
                    {
                        cmd.CommandText = "SELECT * FROM tslv010 WHERE NFCE = 1 AND AUTORIZADO = 0 AND EXCLUI <> 'S' " + "AND CODIMP = ?codimp AND EMPRESA = ?empresa AND CUPOM = '000001' AND SAT = 1 LIMIT 1";
                    }
                    cmd.Parameters.AddWithValue("?codimp", Config.config.codImp);
                    cmd.Parameters.AddWithValue("?empresa", Config.config.empresa);
                }

                using MySqlDataReader rdr = cmd.ExecuteReader();
                // Each GetString or GetDouble call fails if its column is NULL or missing. NFCEID
                // and NNFCE are only present once VerificaNfceId and VerificaNNfce have run.
                while (rdr.Read())
                {
                    cupons.Add(new TSLV010
                    {
                        SEQ = rdr.GetInt32("SEQ"),
                        CUPOM = rdr.GetString("CUPOM"),
                        DATA = rdr.GetDateTime("DATA"),
                        HORAINI = rdr.GetString("HORAINI"),
                        HORAFIM = rdr.GetString("HORAFIM"),
                        BRUTO = rdr.GetDouble("BRUTO"),
                        CPF = rdr.GetString("CPF"),
                        VICMS = rdr.GetDouble("VICMS"),
                        PORDES = rdr.GetDouble("PORDES"),
                        DESCONTO = rdr.GetDouble("DESCONTO"),
                        VCOFINS = rdr.GetDouble("VCOFINS"),
                        VIBPT = rdr.GetDouble("VIBPT"),
                        VIPI = rdr.GetDouble("VIPI"),
                        VPIS = rdr.GetDouble("VPIS"),
                        VOUTRO = rdr.GetDouble("VOUTRO"),
                        LIQUIDO = rdr.GetDouble("LIQUIDO"),
                        ACRESCIM = rdr.GetDouble("ACRESCIM"),
                        SERIENFCE = rdr.GetString("SERIENFCE"),
                        CODFORM = rdr.GetInt32("CODFORM"),
                        CONTRI = rdr.GetInt32("CONTRI"),
                        PORACRE = rdr.GetDouble("PORACRE"),

                        NFCEID = rdr.GetString("NFCEID"),
                        NNFCE = rdr.GetInt32("NNFCE"),
                        CODCLI = rdr.GetInt32("CODCLI")
                    });
                }
                // Closing here frees the connection for the next command. The connector allows
                // only one open reader per connection.
                rdr.Close();
            }

            return cupons;
        }

        /// <summary>
        /// Loads a single header by SEQ for NFCE = 1 and SAT = 1. Unlike BuscaCupons it ignores
        /// AUTORIZADO, EXCLUI and EMPRESA. It returns null if no row matches or the connection is
        /// down.
        /// </summary>
        public static TSLV010 BuscaCupomsId(int id)
        {
            TSLV010 cupom = null;

            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();
                // The connector accepts both @ and ? as parameter prefixes, so @id binds the same
                // way as the ?name parameters elsewhere.
                cmd.CommandText = "SELECT * FROM tslv010 WHERE SEQ = @id AND NFCE = 1 AND SAT = 1";
                cmd.Parameters.Add("@id", MySqlDbType.Int32).Value = id;
                using MySqlDataReader rdr = cmd.ExecuteReader();
                // SEQ is expected to match one row. If several match, each pass overwrites cupom
                // and the last row read is returned.
                while (rdr.Read())
                {
                    cupom = new TSLV010
                    {
                        SEQ = rdr.GetInt32("SEQ"),
                        CUPOM = rdr.GetString("CUPOM"),
                        DATA = rdr.GetDateTime("DATA"),
                        HORAINI = rdr.GetString("HORAINI"),
                        HORAFIM = rdr.GetString("HORAFIM"),
                        BRUTO = rdr.GetDouble("BRUTO"),
                        CPF = rdr.GetString("CPF"),
                        VICMS = rdr.GetDouble("VICMS"),
                        PORDES = rdr.GetDouble("PORDES"),
                        DESCONTO = rdr.GetDouble("DESCONTO"),
                        VCOFINS = rdr.GetDouble("VCOFINS"),
                        VIBPT = rdr.GetDouble("VIBPT"),
                        VIPI = rdr.GetDouble("VIPI"),
                        VPIS = rdr.GetDouble("VPIS"),
                        VOUTRO = rdr.GetDouble("VOUTRO"),
                        LIQUIDO = rdr.GetDouble("LIQUIDO"),
                        ACRESCIM = rdr.GetDouble("ACRESCIM"),
                        SERIENFCE = rdr.GetString("SERIENFCE"),
                        CODFORM = rdr.GetInt32("CODFORM"),
                        CONTRI = rdr.GetInt32("CONTRI"),
                        PORACRE = rdr.GetDouble("PORACRE"),

                        CODCLI = rdr.GetInt32("CODCLI")
                    };
                }
                rdr.Close();
            }

            return cupom;
        }

        /// <summary>
        /// Loads the item lines of one sale, skipping lines marked EXCLUI = 'S'. The argument is a
        /// tslv010 SEQ and is matched against the CUPOM column of tslv011. Returns an empty list
        /// when there are no lines or no connection.
        /// </summary>
        public static List<TSLV011> BuscaProdutosCupom(int seq)
        {
            List<TSLV011> produtos = new List<TSLV011>();

            // new Version throws if BuscarVersaoTsl returns text that is not a dotted version, so
            // this can fail before any query runs.
            Version versaoSAT = new Version(CMD_TSL.BuscarVersaoTsl());
            Version vLimit = new Version("2.8.812");
            // Versions compare part by part as numbers. For example, "2.8.700" gives true and
            // "2.10.0" gives false, because 10 > 8. "2.8" also gives true, because its missing
            // build part counts as -1, which is below 812.
            bool zeroProd = (versaoSAT < vLimit);

            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();
                cmd.CommandText = "SELECT * FROM tslv011 WHERE CUPOM = ?cupom AND EXCLUI <> 'S'";
                cmd.Parameters.Add("?cupom", MySqlDbType.Int32).Value = seq;
                using MySqlDataReader rdr = cmd.ExecuteReader();
                // When zeroProd is true, the ten ALI_CBS through REDBC_IBS fields get the fixed
                // literals below instead of being read. Their columns are then never touched, so
                // the query still works on a table that lacks them.
                while (rdr.Read())
                {
                    produtos.Add(new TSLV011
                    {
                        SEQ = rdr.GetInt32("SEQ"),
                        CODPROD = rdr.GetInt32("CODPROD"),
                        DESCRICAO = rdr.GetString("DESCRICAO"),
                        CODBARRAS = rdr.GetString("CODBARRAS"),
                        ALIICMS = rdr.GetDouble("ALIICMS"),
                        CFOP = rdr.GetString("CFOP"),
                        CST = rdr.GetString("CST"),
                        CSTPIS = rdr.GetString("CSTPIS"),
                        NCM = rdr.GetString("NCM"),
                        QUANT = rdr.GetDouble("QUANT"),
                        UNIT = rdr.GetDouble("UNIT"),
                        VCIDE = rdr.GetDouble("VCIDE"),
                        VCOFINS = rdr.GetDouble("VCOFINS"),
                        VIBPT = rdr.GetDouble("VIBPT"),
                        VICMS = rdr.GetDouble("VICMS"),
                        VIPI = rdr.GetDouble("VIPI"),
                        VPIS = rdr.GetDouble("VPIS"),
                        UNIDADE = rdr.GetString("UNIDADE"),
                        DESCONTO = rdr.GetDouble("DESCONTO"),
                        VOUTROS = rdr.GetDouble("VOUTROS"),
                        CSTCOF = rdr.GetString("CSTCOF"),
                        PPIS = rdr.GetDouble("PPIS"),
                        PCOF = rdr.GetDouble("PCOF"),
                        BPIS = rdr.GetDouble("BPIS"),
                        BCOF = rdr.GetDouble("BCOF"),
                        QBCPIS = rdr.GetDouble("QBCPIS"),
                        QBCCOF = rdr.GetDouble("QBCCOF"),
                        TOTAL = rdr.GetDouble("TOTAL"),
                        CODANP = rdr.GetString("CODANP"),
                        ADREMICMSRET = rdr.GetDouble("ADREMICMSRET"),
                        QBCMONORET = rdr.GetDouble("QBCMONORET"),
                        VICMSMONORET = rdr.GetDouble("VICMSMONORET"),
                        REDUCAO = rdr.GetDouble("REDUCAO"),


                        ALI_CBS = zeroProd ? 0.9 : rdr.GetDouble("ALI_CBS"),
                        ALI_IBS = zeroProd ? 0.0 : rdr.GetDouble("ALI_IBS"),
                        CCLASSTRIB = zeroProd ? "000001" : rdr.GetString("CCLASSTRIB"),
                        CST_CBS = zeroProd ? "000" : rdr.GetString("CST_CBS"),
                        IBS_MUN = zeroProd ? 0.0 : rdr.GetDouble("IBS_MUN"),
                        IBS_UF = zeroProd ? 0.1 : rdr.GetDouble("IBS_UF"),
                        REDALI_CBS = zeroProd ? 0.0 : rdr.GetDouble("REDALI_CBS"),
                        REDALI_IBS = zeroProd ? 0.0 : rdr.GetDouble("REDALI_IBS"),
                        REDBC_CBS = zeroProd ? 0.0 : rdr.GetDouble("REDBC_CBS"),
                        REDBC_IBS = zeroProd ? 0.0 : rdr.GetDouble("REDBC_IBS")

                    });
                }
                // Closing the reader before returning lets the caller run the next command on the
                // shared connection.
                rdr.Close();
            }

            return produtos;
        }

        /// <summary>
        /// Lists headers that are authorized (AUTORIZADO = 1) and flagged CANC = 'S' but not yet
        /// EXCLUI = 'S'. There is no LIMIT, so all matches come back. AutorizaCupomCanc rewrites
        /// CANC and EXCLUI, so a row leaves this list once CANC is no longer 'S' or EXCLUI becomes
        /// 'S'.
        /// </summary>
        public static List<TSLV010> BuscaCancelamentos()
        {
            List<TSLV010> cupons = new List<TSLV010>();

            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();
                // Same EMPRESA/CODIMP scoping rule as BuscaCupons: any imp other than "N" adds the
                // CODIMP filter.
                if (Config.config.imp == "N")
                {
                    cmd.CommandText = "SELECT * FROM tslv010 WHERE CANC = 'S' AND EXCLUI <> 'S' AND NFCE = 1 AND AUTORIZADO = 1 AND EMPRESA = ?empresa";
                    cmd.Parameters.AddWithValue("?empresa", Config.config.empresa);
                }
                else
                {
                    cmd.CommandText = "SELECT * FROM tslv010 WHERE CANC = 'S' AND EXCLUI <> 'S' AND NFCE = 1 AND AUTORIZADO = 1 " + "AND CODIMP = ?codimp AND EMPRESA = ?empresa";
                    cmd.Parameters.AddWithValue("?codimp", Config.config.codImp);
                    cmd.Parameters.AddWithValue("?empresa", Config.config.empresa);
                }

                using MySqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    cupons.Add(new TSLV010
                    {
                        SEQ = rdr.GetInt32("SEQ"),
                        CUPOM = rdr.GetString("CUPOM"),
                        DATA = rdr.GetDateTime("DATA"),
                        HORAINI = rdr.GetString("HORAINI"),
                        HORAFIM = rdr.GetString("HORAFIM"),
                        BRUTO = rdr.GetDouble("BRUTO"),
                        CPF = rdr.GetString("CPF"),
                        VICMS = rdr.GetDouble("VICMS"),
                        DESCONTO = rdr.GetDouble("DESCONTO"),
                        VCOFINS = rdr.GetDouble("VCOFINS"),
                        VIBPT = rdr.GetDouble("VIBPT"),
                        VIPI = rdr.GetDouble("VIPI"),
                        VPIS = rdr.GetDouble("VPIS"),
                        VOUTRO = rdr.GetDouble("VOUTRO"),
                        LIQUIDO = rdr.GetDouble("LIQUIDO"),
                        ACRESCIM = rdr.GetDouble("ACRESCIM"),
                        SERIENFCE = rdr.GetString("SERIENFCE"),
                        CODFORM = rdr.GetInt32("CODFORM"),
                        CONTRI = rdr.GetInt32("CONTRI"),
                        CHAVE = rdr.GetString("CHAVE"),
                        PROTNFCE = rdr.GetString("PROTNFCE")
                    });
                }
                rdr.Close();
            }

            return cupons;
        }

        /// <summary>
        /// Same query and mapping as BuscaPagamentos. Its SEQ010B values are the keys
        /// DeletaCancelamento uses to remove tsm002a entries.
        /// </summary>
        public static List<TSLV010B> BuscaPagamentosCanc(int seq)
        {
            List<TSLV010B> pagamentos = new List<TSLV010B>();

            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();
                cmd.CommandText = "SELECT * FROM tslv010b WHERE SEQ010 = ?seq010";
                cmd.Parameters.Add("?seq010", MySqlDbType.Int32).Value = seq;
                using MySqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    pagamentos.Add(new TSLV010B
                    {
                        SEQ010B = rdr.GetInt32("SEQ010B"),
                        CODIGO = rdr.GetInt32("CODIGO"),
                        DESCRICAO = rdr.GetString("DESCRICAO"),
                        PRAZO = rdr.GetInt32("PRAZO"),
                        VALOR = rdr.GetDouble("VALOR")
                    });
                }
                rdr.Close();

            }

            return pagamentos;
        }

        /// <summary>
        /// Removes the tsm002a entries tied to each payment (TPLAN 'C'), then the cancelled sale's
        /// tslv010b payment rows. The caller has to fetch pagamentos before this runs, because the
        /// SEQ010B keys come from the rows being deleted. An empty list skips the first loop and
        /// only deletes tslv010b. The tslv010 header itself is left in place.
        /// </summary>
        public static void DeletaCancelamento(TSLV010 cupom, List<TSLV010B> pagamentos)
        {
            if (db.IsConnect())
            {
                // Each statement runs on its own, with no transaction. If one throws, the deletes
                // already run stay applied.
                foreach (var pag in pagamentos)
                {
                    MySqlCommand cmd = db.CreateCommand();
                    cmd.CommandText = "DELETE FROM tsm002a WHERE SEQLANC = ?seqlanc AND TPLAN = ?tplan";
                    cmd.Parameters.Add("?seqlanc", MySqlDbType.Int32).Value = pag.SEQ010B;
                    cmd.Parameters.Add("?tplan", MySqlDbType.VarChar).Value = "C";
                    cmd.ExecuteNonQuery();
                }

                // This delete runs after the loop, so every payment's SEQ010B is used while the
                // payment rows still exist.
                MySqlCommand cmd1 = db.CreateCommand();
                cmd1.CommandText = "DELETE FROM tslv010b WHERE SEQ010 = ?seq010";
                cmd1.Parameters.Add("?seq010", MySqlDbType.Int32).Value = cupom.SEQ;
                cmd1.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Lists headers with AUTORIZADO = 4 and INU = 0, scoped by EMPRESA and optionally CODIMP
        /// like the other queues. AutorizarInutilizacao rewrites both columns, so a row stays
        /// listed until INU becomes non-zero or AUTORIZADO leaves 4.
        /// </summary>
        public static List<TSLV010> BuscarInutilizacao()
        {
            List<TSLV010> cupons = new List<TSLV010>();
            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();
                // Any imp value other than "N" also filters by CODIMP.
                if (Config.config.imp == "N")
                {
                    cmd.CommandText = "SELECT * FROM tslv010 WHERE AUTORIZADO = 4 AND NFCE = 1 AND INU = 0 AND EMPRESA = ?empresa";
                    cmd.Parameters.AddWithValue("?empresa", Config.config.empresa);
                }
                else
                {
                    cmd.CommandText = "SELECT * FROM tslv010 WHERE AUTORIZADO = 4 AND NFCE = 1 AND INU = 0 " + "AND CODIMP = ?codimp AND EMPRESA = ?empresa";
                    cmd.Parameters.AddWithValue("?codimp", Config.config.codImp);
                    cmd.Parameters.AddWithValue("?empresa", Config.config.empresa);
                }

                using MySqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    cupons.Add(new TSLV010
                    {
                        SEQ = rdr.GetInt32("SEQ"),
                        CUPOM = rdr.GetString("CUPOM"),
                        DATA = rdr.GetDateTime("DATA"),
                        HORAINI = rdr.GetString("HORAINI"),
                        HORAFIM = rdr.GetString("HORAFIM"),
                        BRUTO = rdr.GetDouble("BRUTO"),
                        CPF = rdr.GetString("CPF"),
                        VICMS = rdr.GetDouble("VICMS"),
                        DESCONTO = rdr.GetDouble("DESCONTO"),
                        VCOFINS = rdr.GetDouble("VCOFINS"),
                        VIBPT = rdr.GetDouble("VIBPT"),
                        VIPI = rdr.GetDouble("VIPI"),
                        VPIS = rdr.GetDouble("VPIS"),
                        VOUTRO = rdr.GetDouble("VOUTRO"),
                        LIQUIDO = rdr.GetDouble("LIQUIDO"),
                        ACRESCIM = rdr.GetDouble("ACRESCIM"),
                        SERIENFCE = rdr.GetString("SERIENFCE"),
                        CODFORM = rdr.GetInt32("CODFORM"),
                        CONTRI = rdr.GetInt32("CONTRI"),
                        CHAVE = rdr.GetString("CHAVE"),
                    });
                }
                rdr.Close();
            }

            return cupons;
        }

        /// <summary>
        /// Records the outcome for the row with the given SEQ by setting INU, AUTORIZADO and
        /// INUPROT. The default prot of "" overwrites any earlier INUPROT with an empty string.
        /// </summary>
        public static void AutorizarInutilizacao(int seq, int status, int autorizado, string prot = "")
        {
            if (db.IsConnect())
            {
                // Built with new and given db.conn directly instead of through CreateCommand.
                // Either way it runs on the shared connection.
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                cmd.CommandText = "UPDATE tslv010 SET INU = ?inu, AUTORIZADO = ?autorizado, INUPROT = ?inuprot WHERE SEQ = ?seq";
                cmd.Parameters.Add("?inu", MySqlDbType.Int32).Value = status;
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.Parameters.Add("?autorizado", MySqlDbType.Int32).Value = autorizado;
                cmd.Parameters.Add("?inuprot", MySqlDbType.VarChar).Value = prot;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the tslv010b payment lines of one sale, matched by SEQ010. Returns an empty list
        /// when there are none or the connection is down.
        /// </summary>
        public static List<TSLV010B> BuscaPagamentos(int seq)
        {
            List<TSLV010B> pagamentos = new List<TSLV010B>();

            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();
                cmd.CommandText = "SELECT * FROM tslv010b WHERE SEQ010 = ?seq010";
                cmd.Parameters.Add("?seq010", MySqlDbType.Int32).Value = seq;
                using MySqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    pagamentos.Add(new TSLV010B
                    {
                        CODIGO = rdr.GetInt32("CODIGO"),
                        DESCRICAO = rdr.GetString("DESCRICAO"),
                        PRAZO = rdr.GetInt32("PRAZO"),
                        SEQ010B = rdr.GetInt32("SEQ010B"),
                        VALOR = rdr.GetDouble("VALOR")
                    });
                }
                rdr.Close();
            }

            return pagamentos;
        }

        /// <summary>
        /// Writes the result for one header: the new AUTORIZADO status plus key, QR data, XML,
        /// returned text, protocol, CONTRI and series. Any argument left at its default overwrites
        /// the stored column with "" or 0. Setting a status other than 0 removes the row from
        /// BuscaCupons.
        /// </summary>
        public static void AutorizaCupom(int seq, int status, string qrcode = "", string chave = "", string arqxml = "", string prot = "", string retsat = "", int contri = 0, string serienfce = "")
        {
            if (db.IsConnect())
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                // All parameters are named, so the order of the Add calls below does not have to
                // follow the order in the SQL text.
                cmd.CommandText = "UPDATE tslv010 SET AUTORIZADO = ?autorizado, CHAVE = ?chave, QRCODE = ?qrcode, ARQXML = ?arqxml, RETSAT = ?retsat, PROTNFCE = ?prot, CONTRI = ?contri, SERIENFCE = ?serienfce WHERE SEQ = ?seq";
                cmd.Parameters.Add("?autorizado", MySqlDbType.Int32).Value = status;
                cmd.Parameters.Add("?chave", MySqlDbType.VarChar).Value = chave;
                cmd.Parameters.Add("?qrcode", MySqlDbType.VarChar).Value = qrcode;
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.Parameters.Add("?arqxml", MySqlDbType.Text).Value = arqxml;
                cmd.Parameters.Add("?prot", MySqlDbType.VarChar).Value = prot;
                cmd.Parameters.Add("?retsat", MySqlDbType.Text).Value = retsat;
                cmd.Parameters.Add("?contri", MySqlDbType.Int32).Value = contri;
                cmd.Parameters.Add("?serienfce", MySqlDbType.VarChar).Value = serienfce;
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Same as AutorizaCupom except ARQXML is not in the SET list, so the stored XML is kept as
        /// it is.
        /// </summary>
        public static void AutorizaCupomConsu(int seq, int status, string qrcode = "", string chave = "", string prot = "", string retsat = "", int contri = 0, string serienfce = "")
        {
            if (db.IsConnect())
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                cmd.CommandText = "UPDATE tslv010 SET AUTORIZADO = ?autorizado, CHAVE = ?chave, QRCODE = ?qrcode, RETSAT = ?retsat, PROTNFCE = ?prot, CONTRI = ?contri, SERIENFCE = ?serienfce WHERE SEQ = ?seq";
                cmd.Parameters.Add("?autorizado", MySqlDbType.Int32).Value = status;
                cmd.Parameters.Add("?chave", MySqlDbType.VarChar).Value = chave;
                cmd.Parameters.Add("?qrcode", MySqlDbType.VarChar).Value = qrcode;
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.Parameters.Add("?prot", MySqlDbType.VarChar).Value = prot;
                cmd.Parameters.Add("?retsat", MySqlDbType.Text).Value = retsat;
                cmd.Parameters.Add("?contri", MySqlDbType.Int32).Value = contri;
                cmd.Parameters.Add("?serienfce", MySqlDbType.VarChar).Value = serienfce;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Like AutorizaCupom but also rewrites CUPOM and NFCE. With the defaults, CUPOM becomes
        /// '000001' and NFCE 1, which still match the cpAut filter in BuscaCupons. Passing nfce
        /// other than 1 removes the row from every query here that requires NFCE = 1.
        /// </summary>
        public static void AutorizaCupomAut(int seq, int status, string qrcode = "", string chave = "", string arqxml = "", string prot = "", string retsat = "", int contri = 0, string cupom = "000001", int nfce = 1, string serienfce = "")
        {
            if (db.IsConnect())
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                cmd.CommandText = "UPDATE tslv010 SET AUTORIZADO = ?autorizado, CHAVE = ?chave, QRCODE = ?qrcode, ARQXML = ?arqxml, RETSAT = ?retsat, PROTNFCE = ?prot, CONTRI = ?contri, CUPOM = ?cupom, NFCE = ?nfce, SERIENFCE = ?serienfce WHERE SEQ = ?seq";
                cmd.Parameters.Add("?autorizado", MySqlDbType.Int32).Value = status;
                cmd.Parameters.Add("?chave", MySqlDbType.VarChar).Value = chave;
                cmd.Parameters.Add("?qrcode", MySqlDbType.VarChar).Value = qrcode;
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.Parameters.Add("?arqxml", MySqlDbType.Text).Value = arqxml;
                cmd.Parameters.Add("?prot", MySqlDbType.VarChar).Value = prot;
                cmd.Parameters.Add("?retsat", MySqlDbType.Text).Value = retsat;
                cmd.Parameters.Add("?contri", MySqlDbType.Int32).Value = contri;
                // CUPOM is stored as text, so the leading zeros of '000001' are kept.
                cmd.Parameters.Add("?cupom", MySqlDbType.VarChar).Value = cupom;
                cmd.Parameters.Add("?nfce", MySqlDbType.Int32).Value = nfce;
                cmd.Parameters.Add("?serienfce", MySqlDbType.VarChar).Value = serienfce;
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Same as AutorizaCupomAut but without ARQXML, so the stored XML is not changed.
        /// </summary>
        public static void AutorizaCupomAutConsu(int seq, int status, string qrcode = "", string chave = "", string prot = "", string retsat = "", int contri = 0, string cupom = "000001", int nfce = 1, string serienfce = "")
        {
            if (db.IsConnect())
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                cmd.CommandText = "UPDATE tslv010 SET AUTORIZADO = ?autorizado, CHAVE = ?chave, QRCODE = ?qrcode, RETSAT = ?retsat, PROTNFCE = ?prot, CONTRI = ?contri, CUPOM = ?cupom, NFCE = ?nfce, SERIENFCE = ?serienfce WHERE SEQ = ?seq";
                cmd.Parameters.Add("?autorizado", MySqlDbType.Int32).Value = status;
                cmd.Parameters.Add("?chave", MySqlDbType.VarChar).Value = chave;
                cmd.Parameters.Add("?qrcode", MySqlDbType.VarChar).Value = qrcode;
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.Parameters.Add("?prot", MySqlDbType.VarChar).Value = prot;
                cmd.Parameters.Add("?retsat", MySqlDbType.Text).Value = retsat;
                cmd.Parameters.Add("?contri", MySqlDbType.Int32).Value = contri;
                cmd.Parameters.Add("?cupom", MySqlDbType.VarChar).Value = cupom;
                cmd.Parameters.Add("?nfce", MySqlDbType.Int32).Value = nfce;
                cmd.Parameters.Add("?serienfce", MySqlDbType.VarChar).Value = serienfce;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores the cancellation result and rewrites CANC and EXCLUI. With the defaults both
        /// become "". That alone takes the row out of BuscaCancelamentos, because CANC is no longer
        /// 'S'. Passing exclui "S" also hides it from BuscaCupons.
        /// </summary>
        public static void AutorizaCupomCanc(int seq, string exclui = "", string arqxmlcanc = "", string chavecanc = "", string retsatcanc = "", int satcan = 0, string canc = "")
        {
            if (db.IsConnect())
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                // RETSATCANC is bound as VarChar here, whereas RETSAT is bound as Text in the
                // authorization updates.
                cmd.CommandText = "UPDATE tslv010 SET EXCLUI = ?exclui, ARQXMLCANC = ?arqxmlcanc, CHAVECANC = ?chavecanc, RETSATCANC = ?retsatcanc, SATCAN = ?satcan, CANC = ?canc WHERE SEQ = ?seq";
                cmd.Parameters.Add("?exclui", MySqlDbType.VarChar).Value = exclui;
                cmd.Parameters.Add("?arqxmlcanc", MySqlDbType.Text).Value = arqxmlcanc;
                cmd.Parameters.Add("?chavecanc", MySqlDbType.VarChar).Value = chavecanc;
                cmd.Parameters.Add("?retsatcanc", MySqlDbType.VarChar).Value = retsatcanc;
                cmd.Parameters.Add("?satcan", MySqlDbType.Int32).Value = satcan;
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.Parameters.Add("?canc", MySqlDbType.VarChar).Value = canc;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Overwrites the end time and date of one header by SEQ. The time of day is kept as text
        /// in HORAFIM, and DATA receives a Date-typed value.
        /// </summary>
        public static void AtualizaHorarioCupom(int seq, string horario, DateTime data)
        {
            if (db.IsConnect())
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                cmd.CommandText = "UPDATE tslv010 SET HORAFIM = ?horafim, DATA = ?data WHERE SEQ = ?seq";
                cmd.Parameters.Add("?horafim", MySqlDbType.VarChar).Value = horario;
                // The parameter type is Date, so the value is sent as a date rather than a full
                // timestamp.
                cmd.Parameters.Add("?data", MySqlDbType.Date).Value = data;
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True as soon as one row with this CUPOM has NFCE = 1 and AUTORIZADO = 1. The check is
        /// not limited by EMPRESA or CODIMP, so a match in any company counts. Returns false when
        /// there is no match or no connection.
        /// </summary>
        public static bool VerificaCupomAutorizado(string cupom)
        {
            bool autorizado = false;

            if (db.IsConnect())
            {
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = db.conn;
                cmd.CommandText = "SELECT * FROM tslv010 WHERE CUPOM = ?cupom AND NFCE = 1 AND AUTORIZADO = 1";
                cmd.Parameters.Add("?cupom", MySqlDbType.VarChar).Value = cupom;
                using MySqlDataReader rdr = cmd.ExecuteReader();
                // The loop stops on the first row. Only whether a row exists matters, not how many
                // there are.
                while (rdr.Read())
                {
                    autorizado = true;
                    break;
                }
                rdr.Close();
            }

            return autorizado;
        }

        /* -------------- MODO ON LINE ---------------- */

        public static void VerificaNfceId()
        {
            // Adds the NFCEID column to tslv010 when SHOW COLUMNS finds none, so repeated calls
            // change nothing once it exists. NOT NULL DEFAULT '' gives existing rows an empty
            // string, which keeps the GetString("NFCEID") call in BuscaCupons from meeting NULL.
            if (db.IsConnect())
            {
                string tabela = "tslv010";
                string campo = "NFCEID";
                string sql = "SHOW COLUMNS FROM " + tabela + " LIKE '" + campo + "'";
                MySqlCommand cmd = db.CreateCommand();
                cmd.CommandText = sql;
                using var rdr = cmd.ExecuteReader();
                bool retorno = rdr.HasRows;
                // The reader has to be closed before ALTER runs on the same connection. Otherwise
                // the using declaration would keep it open until the end of the block.
                rdr.Close();
                if (!retorno)
                {
                    string alterSql = "ALTER TABLE " + tabela + " ADD COLUMN " + campo + " VARCHAR(60) NOT NULL DEFAULT ''";
                    var cmd1 = db.CreateCommand();
                    cmd1.CommandText = alterSql;
                    cmd1.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same check-then-add pattern as VerificaNfceId, for the NNFCE column.
        /// </summary>
        public static void VerificaNNfce()
        {
            if (db.IsConnect())
            {
                string tabela = "tslv010";
                string campo = "NNFCE";
                string sql = "SHOW COLUMNS FROM " + tabela + " LIKE '" + campo + "'";
                MySqlCommand cmd = db.CreateCommand();
                cmd.CommandText = sql;
                using var rdr = cmd.ExecuteReader();
                bool retorno = rdr.HasRows;
                rdr.Close();
                if (!retorno)
                {
                    // DEFAULT 0 fills NNFCE in existing rows, so GetInt32("NNFCE") in BuscaCupons
                    // reads 0 for them.
                    string alterSql = "ALTER TABLE " + tabela + " ADD COLUMN " + campo + " INT NOT NULL DEFAULT 0";
                    var cmd1 = db.CreateCommand();
                    cmd1.CommandText = alterSql;
                    cmd1.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores the values BuscaCupons later reads back as NFCEID and NNFCE for the row with this
        /// SEQ. Both columns must already exist, which VerificaNfceId and VerificaNNfce ensure.
        /// </summary>
        public static void AtualizaNfceId(int seq, string id, int nnfce)
        {
            if (db.IsConnect())
            {
                MySqlCommand cmd = db.CreateCommand();
                cmd.CommandText = "UPDATE tslv010 SET NFCEID = ?nfceid, NNFCE = ?nnfce WHERE SEQ = ?seq";
                cmd.Parameters.Add("?seq", MySqlDbType.Int32).Value = seq;
                cmd.Parameters.Add("?nfceid", MySqlDbType.VarChar).Value = id;
                cmd.Parameters.Add("?nnfce", MySqlDbType.Int32).Value = nnfce;
                cmd.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
