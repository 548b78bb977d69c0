/*
 * Looks up a customer in tslc001 by code and finds its municipality row in tsmun. From that row it
 * returns either the state field or the row's own ID as an integer.
 */
using System.Data;
using System.Data.OleDb;

namespace DBNfce
{
    public static class CMD_TSLC001
    {
        private static DBConnection db = DBConnection.Instance();

        public static TSLC001 BuscarCliente(int codigo)
        {

            // Null means no customer has this code or the database is unreachable.
            TSLC001 cliente = null;

            if (db.IsConnect())
            {

                 
                var cmd = db.CreateCommand();
                // The integer code is formatted into the SQL text, so code 15 yields WHERE CLICOD
                // = 15.
                cmd.CommandText = $"SELECT * FROM tslc001 WHERE CLICOD = {codigo}";


                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // If CLICOD is not unique, the last row read wins.
                    cliente = new TSLC001()
                    {
                        CLICOD = reader.GetInt32("CLICOD"),
                        CLINOM = reader.GetString("CLINOM"),
                        CLIEND = reader.GetString("CLIEND"),
                        CLIBAI = reader.GetString("CLIBAI"),
                        CLICEP = reader.GetString("CLICEP"),
                        CLICGC = reader.GetString("CLICGC"),
                        CLICID = reader.GetString("CLICID"),
                        CLICPF = reader.GetString("CLICPF"),
                        CLIEST = reader.GetString("CLIEST"),
                        NUMERO = reader.GetString("NUMERO"),
                        PESSOA = reader.GetString("PESSOA"),
                        SEQMUN = reader.GetString("SEQMUN")

                    };

                }

                reader.Close(); 

            }

            return cliente;

        }

        public static int BuscarUFCliente(string seqmun)
        {
            int uf = 0;

            if (db.IsConnect())
            {

                 
                var cmd = db.CreateCommand();
                // seqmun is passed as a string parameter, such as the SEQMUN value that
                // BuscarCliente reads.
                cmd.CommandText = "SELECT * FROM tsmun WHERE ID = ?seqmun";
                cmd.Parameters.AddWithValue("?seqmun", seqmun);


                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // IDUF is read as text and then parsed, so int.Parse throws a FormatException
                    // if it is not a plain integer. The method returns 0 when no row matches.
                    uf = int.Parse(reader.GetString("IDUF"));
                }

                reader.Close(); 

            }
            return uf;
        }

        public static int BuscarMunCliente(string seqmun)
        {
            int mun = 0;

            if (db.IsConnect())
            {

                 
                var cmd = db.CreateCommand();
                cmd.CommandText = "SELECT * FROM tsmun WHERE ID = ?seqmun";
                cmd.Parameters.AddWithValue("?seqmun", seqmun);


                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Returns the matched row's own ID as a number, so seqmun "42" with a matching
                    // row gives 42. It returns 0 when the row is missing or the database is
                    // disconnected.
                    mun = int.Parse(reader.GetString("ID"));
                }

                reader.Close(); 

            }
            return mun;
        }

    }
}
