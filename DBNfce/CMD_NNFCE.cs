/*
 * Keeps one counter row per terminal and company in the nnfce table, and reads the highest
 * authorized NFC-e coupon from tslv010. Every query is scoped by Config.config.codImp and
 * Config.config.empresa. CreateTable creates the table without EMPRESA, and every later query
 * filters or inserts on that column, so CheckAndCreateFieldEmpresa must run after CreateTable and
 * before the rest. The counter row is tested with VerificaRegistro, seeded with CriarRegistro or
 * overwritten with AtualizaRegistro, read with BuscaCupom and bumped with AumentaCupom. When
 * db.IsConnect() is false, each method does nothing or returns its default.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.OleDb;

namespace DBNfce
{
    public static class CMD_NNFCE
    {
        /// <summary>
        /// Shared DBConnection obtained once when the class is first used; every method in this
        /// class issues its commands through it.
        /// </summary>
        private static DBConnection db = DBConnection.Instance();

        public static void CreateTable()
        {
            if (db.IsConnect())
            {
                 
                var buscar = db.CreateCommand();
                buscar.CommandText = "SHOW TABLES LIKE 'nnfce'";

                // ExecuteScalar yields the first column of the first row, so it is null only when
                // no table matches the name.
                object buscou = buscar.ExecuteScalar();
                if (buscou == null)
                {
                     

                    var cmd = db.CreateCommand();
                    cmd.CommandText = @"
                        CREATE TABLE nnfce (
                            SEQ INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
                            CODIMP INT,
                            NUMERO INT)";
                    cmd.ExecuteNonQuery();
                     
                }

            }

        }

        public static void CheckAndCreateFieldEmpresa()
        {
            if (!db.IsConnect())
                return;

            
            
            using (var checkCmd = db.CreateCommand())
            {
                checkCmd.CommandText = @"SHOW COLUMNS FROM nnfce LIKE 'EMPRESA'";
                bool exists;
                
                // The reader is disposed before the ALTER and UPDATE run, because a MySQL
                // connection allows only one open reader at a time.
                using (var checkReader = checkCmd.ExecuteReader())
                {
                    exists = checkReader.Read();
                }

                if (!exists)
                {
                    // Add column if it doesn't exist
                    using (var addCmd = db.CreateCommand())
                    {
                        // Rows that existed before the column was added get 0 here and are
                        // reassigned just below.
                        addCmd.CommandText = @"ALTER TABLE nnfce ADD EMPRESA INT NOT NULL DEFAULT 0";
                        addCmd.ExecuteNonQuery();
                    }

                    // Update existing records with the configured company
                    using (var updateCmd = db.CreateCommand())
                    {
                        // The string is verbatim, not interpolated, so Replace fills the
                        // placeholder. With empresa 3 the statement becomes UPDATE nnfce SET
                        // EMPRESA = 3, which moves every existing row to the configured company.
                        updateCmd.CommandText = @"UPDATE nnfce SET EMPRESA = {empresa}".Replace("{empresa}", Config.config.empresa.ToString());
                        updateCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public static bool VerificaRegistro()
        {

            bool registro = false;

            if (db.IsConnect())
            {
                
                var cmd = db.CreateCommand();
                cmd.CommandText = @"SELECT * FROM nnfce WHERE CODIMP = ?codimp AND EMPRESA = ?empresa";
                cmd.Parameters.Add("?codimp", MySqlDbType.Int32).Value = Config.config.codImp;
                cmd.Parameters.Add("?empresa", MySqlDbType.Int32).Value = Config.config.empresa;

                using var reader = cmd.ExecuteReader();
                // Only whether a first row exists matters, so the loop stops after one read.
                while (reader.Read())
                {
                    registro = true;
                    break;
                }

                reader.Close(); 

            }

            return registro;
        }

        public static void CriarRegistro(int numero)
        {

            if (db.IsConnect())
            {

                var cmd = db.CreateCommand();
                // Nothing here prevents a second row with the same CODIMP and EMPRESA;
                // VerificaRegistro is the way to test for one first.
                cmd.CommandText = "INSERT INTO nnfce (CODIMP,NUMERO,EMPRESA) VALUES (?codimp,?numero,?empresa)";
                cmd.Parameters.Add("?codimp", MySqlDbType.Int32).Value = Config.config.codImp;
                cmd.Parameters.Add("?numero", MySqlDbType.Int32).Value = numero;
                cmd.Parameters.Add("?empresa", MySqlDbType.Int32).Value = Config.config.empresa;
                cmd.ExecuteNonQuery();
                 
            }

        }

        public static void AtualizaRegistro(int numero)
        {


            if (db.IsConnect())
            {
                 
                var cmd = db.CreateCommand();
                // Overwrites NUMERO on every row matching the terminal and company. If no row
                // matches, nothing changes and no error is raised.
                cmd.CommandText = "UPDATE nnfce SET NUMERO = ?numero WHERE CODIMP = ?codimp AND EMPRESA = ?empresa";
                cmd.Parameters.Add("?numero", MySqlDbType.Int32).Value = numero;
                cmd.Parameters.Add("?codimp", MySqlDbType.Int32).Value = Config.config.codImp;
                cmd.Parameters.Add("?empresa", MySqlDbType.Int32).Value = Config.config.empresa;
                cmd.ExecuteNonQuery();
                 

            }

        }

        public static int BuscaCupom()
        {

            // Returned as 0 when disconnected or when the counter row is missing.
            int cupom = 0;


            if (db.IsConnect())
            {


                var cmd = db.CreateCommand();
                cmd.CommandText = "SELECT * FROM nnfce WHERE CODIMP = ?codimp AND EMPRESA = ?empresa LIMIT 1";
                cmd.Parameters.Add("?codimp", MySqlDbType.Int32).Value = Config.config.codImp;
                cmd.Parameters.Add("?empresa", MySqlDbType.Int32).Value = Config.config.empresa;

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    cupom = reader.GetInt32("NUMERO");
                }

                reader.Close(); 

            }

            return cupom;


        }

        public static void AumentaCupom()
        {

            if (db.IsConnect())
            {
                
                var cmd = db.CreateCommand();
                // The increment is computed inside MySQL from the stored value rather than from a
                // number read earlier, so NUMERO 41 becomes 42.
                cmd.CommandText = "UPDATE nnfce SET NUMERO = (NUMERO + 1) WHERE CODIMP = ?codimp AND EMPRESA = ?empresa";
                cmd.Parameters.Add("?codimp", MySqlDbType.Int32).Value = Config.config.codImp;
                cmd.Parameters.Add("?empresa", MySqlDbType.Int32).Value = Config.config.empresa;
                cmd.ExecuteNonQuery();
                 
            }

        }

        public static int BuscaMaxCupom()
        {

            // Stays 0 only when disconnected, since a connected MAX query always returns one row.
            int cupom = 0;


            if (db.IsConnect())
            {

                var cmd = db.CreateCommand();
                cmd.CommandText = "SELECT MAX(CUPOM) AS CUPOM FROM tslv010 WHERE NFCE = 1 AND AUTORIZADO = 1 AND CODIMP = ?codimp AND EMPRESA = ?empresa";
                cmd.Parameters.Add("?codimp", MySqlDbType.Int32).Value = Config.config.codImp;
                cmd.Parameters.Add("?empresa", MySqlDbType.Int32).Value = Config.config.empresa;

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {

                  // MAX over no matching rows returns a single NULL, which is mapped to 1;
                  // authorized coupons 5 and 9 give 9.
                  cupom = reader.IsDBNull(reader.GetOrdinal("CUPOM")) ? 1 : reader.GetInt32("CUPOM");
                }

                reader.Close();
                

            }

            return cupom;

        }



    }
}
