/*
 * Loads the current company's record from tsc008a, keyed by Config.config.empresa, into a TSC008A
 * object, mapping each column to the field of the same name.
 */
using MySql.Data.MySqlClient;
using System.Data;

namespace DBNfce
{
    public static class CMD_TSC008A
    {
        private static DBConnection db = DBConnection.Instance();

        public static TSC008A BuscaEmpresa()
        {
            // Starts as an empty object rather than null, so the caller gets a blank TSC008A when
            // disconnected or when no row has this EMPCOD.
            TSC008A empresa = new TSC008A();

            if (db.IsConnect())
            {
                 
                var cmd = db.CreateCommand();
                // The company number is formatted directly into the SQL text, so empresa 2 gives
                // WHERE EMPCOD = 2.
                cmd.CommandText = $"SELECT * FROM tsc008a WHERE EMPCOD = {Config.config.empresa}";

                using var reader = cmd.ExecuteReader();
                // Each row read replaces the object, so the last matching row wins.
                while (reader.Read())
                {
                    // GetString and GetInt32 throw on a NULL column, so every mapped column needs
                    // a value in the row.
                    empresa = new TSC008A()
                    {
                        EMPCOD = reader.GetInt32("EMPCOD"),
                        EMPNOM = reader.GetString("EMPNOM"),
                        EMPCNPJ = reader.GetString("EMPCNPJ"),
                        NRO_NF = reader.GetInt32("NRO_NF"),
                        SEQTS = reader.GetInt32("SEQTS"),
                        SERIENF = reader.GetString("SERIENF"),
                        AMBNFE = reader.GetInt32("AMBNFE"),
                        TPEMIS = reader.GetString("TPEMIS"),
                        CODUF = reader.GetString("CODUF"),
                        EMPCEP = reader.GetString("EMPCEP"),
                        EMPEST = reader.GetString("EMPEST"),
                        EMPBAI = reader.GetString("EMPBAI"),
                        EMPEND = reader.GetString("EMPEND"),
                        EMPIE = reader.GetString("EMPIE"),
                        CODMUN = reader.GetString("CODMUN"),
                        EMPCIDAD = reader.GetString("EMPCIDAD"),
                        CNAE = reader.GetString("CNAE"),
                        CRT = reader.GetString("CRT"),
                        EMPNUM = reader.GetString("EMPNUM"),
                        CPFCONT = reader.GetString("CPFCONT")
                    };

                }

                reader.Close();
                

            }

            return empresa;

        }

    }
}
