/*
 * Reads single settings from the first row of the tsl table and writes the authorized coupon
 * number into tsl3.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.OleDb;

namespace DBNfce
{
    public static class CMD_TSL
    {
        private static DBConnection db = DBConnection.Instance();

        public static int BuscarConsumidor()
        {

            // 0 is returned when disconnected or when tsl has no rows; LIMIT 1 means at most one
            // row is read.
            int consum = 0;

            if (db.IsConnect())
            {

                var cmd = db.CreateCommand();
                cmd.CommandText = "SELECT CONSUM FROM tsl LIMIT 1";

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // GetInt32 throws if CONSUM is NULL in that row.
                    consum = reader.GetInt32("CONSUM");
                }

                reader.Close(); 
                

           }

            return consum;
        }

        public static string BuscarVersaoTsl()
        {

            // Empty string when disconnected or when tsl is empty.
            string versa = "";

            if (db.IsConnect())
            {

                var cmd = db.CreateCommand();
                cmd.CommandText = "SELECT VERSAO FROM tsl LIMIT 1";

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    versa = reader.GetString("VERSAO");
                }

                reader.Close(); 
                

            }

            return versa;
        }

        public static void AtualizaCupomAut(int valor)
        {
            if (db.IsConnect())
            {

                var cmd = db.CreateCommand();
                // There is no WHERE clause, so NNFCE is set on every row of tsl3.
                cmd.CommandText = "UPDATE tsl3 SET NNFCE = ?nnfce";
                cmd.Parameters.Add("?nnfce", MySqlDbType.Int32).Value = valor;
                cmd.ExecuteNonQuery();
                 

            }

        }
    }
}
