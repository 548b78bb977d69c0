/*
 * Loads one product row from tslc003 by its code into a TSLC003. It reads the cBenef column only
 * when the result set has it. CampoExiste scans the column names of the current reader so that
 * BuscaProduto can leave CBENEF empty on tables without that column.
 */
using System;
using System.Data;

namespace DBNfce
{
    public static class CMD_TSLC003
    {
        private static DBConnection db = DBConnection.Instance();

        /// <summary>
        /// Column names are compared case-insensitively, so cBenef matches CBENEF in any casing.
        /// </summary>
        private static bool CampoExiste(IDataRecord reader, string nomeCampo)
        {
            // This is a linear scan over every column, so a reader with no fields returns false.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), nomeCampo, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when there is no product with this code.
        /// </summary>
        public static TSLC003 BuscaProduto(int seq)
        {

            TSLC003 produto = null;

            if (db.IsConnect())
            {
                 
                var cmd = db.CreateCommand();
                // seq is an int, so the interpolated filter stays numeric.
                cmd.CommandText = $"SELECT * FROM tslc003 WHERE CODIGO = {seq}";


                using var reader = cmd.ExecuteReader();
                // If several rows share CODIGO, the last one read is returned.
                while (reader.Read())
                {
                    // A NULL in any of these columns throws. Only an absent cBenef column falls
                    // back to an empty string.
                    produto = new TSLC003()
                    {
                        CODIGO = reader.GetInt32("CODIGO"),
                        CODBAR = reader.GetString("CODBAR"),
                        CEST = reader.GetString("CEST"),
                        FRETE = reader.GetDouble("FRETE"),
                        CODIF = reader.GetString("CODIF"),
                        DESCANP = reader.GetString("DESCANP"),
                        PGLP = reader.GetDouble("PGLP"),
                        PGNI = reader.GetDouble("PGNI"),
                        PGNN = reader.GetDouble("PGNN"),
                        VPART = reader.GetDouble("VPART"),
                        CODANP = reader.GetString("CODANP"),
                        ALICIDE = reader.GetDouble("ALICIDE"),
                        BCCIDE = reader.GetDouble("BCCIDE"),
                        CBENEF = CampoExiste(reader, "cBenef") ? reader.GetString("cBenef") : ""
                    };

                }

                reader.Close(); 
                
            }

            // This is also null when the connection is down.
            return produto;
        }

    }
}
