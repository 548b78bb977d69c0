/*
 * Fetches one payment type from tslc005 by its CODIGO and maps it into a TSLC005, or returns null
 * when none is found or the database is disconnected.
 */
using System.Data;
using System.Text;

namespace DBNfce
{
    public static class CMD_TSLC005
    {
        private static DBConnection db = DBConnection.Instance();
 
        public static TSLC005 BuscaFSATPagamento(int seq)
        {

            TSLC005 pagamento = null;



            if (db.IsConnect())
            {
                 
                var cmd = db.CreateCommand();
                // seq is written into the SQL text, so 7 gives WHERE CODIGO = 7; if several rows
                // match, the last one read is returned.
                cmd.CommandText = $"SELECT * FROM tslc005 WHERE CODIGO = {seq}";


                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    pagamento = new TSLC005()
                    {
                        CODIGO = reader.GetInt32("CODIGO"),
                        DESCRICAO = reader.GetString("DESCRICAO"),
                        FSAT = reader.GetString("FSAT"),
                        NDIA1 = reader.GetInt32("NDIA1")
                    };

                }

                reader.Close(); 

            }

            return pagamento;
        }

    }
}
