/*
 * Records issued NFC-e numbers in the nnfce2 table, one row per number with its access key,
 * series, terminal, sale sequence and company, and looks rows up by key. CreateTable builds the
 * MyISAM table without EMPRESA, so CheckAndCreateFieldEmpresa must run after it and before
 * InserirNumero, which writes that column. Series, terminal and company are taken from
 * Config.config at insert time. When db.IsConnect() is false, each method does nothing or returns
 * null.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.OleDb;

namespace DBNfce
{
    public static class CMD_NNFCE2
    {
        /// <summary>
        /// Shared connection fetched once on first use of the class.
        /// </summary>
        private static DBConnection db = DBConnection.Instance();

        public static void CreateTable()
        {
            if (db.IsConnect())
            {
                var buscar = db.CreateCommand();
                buscar.CommandText = "SHOW TABLES LIKE 'nnfce2'";

                // Null here means no table named nnfce2 exists, which is the only case in which
                // the table is created.
                object buscou = buscar.ExecuteScalar();
                if (buscou == null)
                {
                     

                    var cmd = db.CreateCommand();
                    // CODIGO is the auto-increment key. VERIFICADO starts at 0 when an insert
                    // leaves it out, as InserirNumero does.
                    cmd.CommandText = @"
                        CREATE TABLE nnfce2 (
                            CODIGO INT NOT NULL AUTO_INCREMENT,
                            NUMERO INT,
                            CHAVE VARCHAR(50),
                            SERIE INT,
                            IMP INT,
                            VERIFICADO INT DEFAULT 0,
                            SEQ_VENDA INT,
                            PRIMARY KEY (CODIGO)
                        ) ENGINE=MyISAM;";
                    cmd.ExecuteNonQuery();
                     
                }

            }

        }

        public static void CheckAndCreateFieldEmpresa()
        {
            if (!db.IsConnect())
                return;

            // Check if EMPRESA column exists
            using (var checkCmd = db.CreateCommand())
            {
                checkCmd.CommandText = @"SHOW COLUMNS FROM nnfce2 LIKE 'EMPRESA'";
                bool exists;
                // Disposed before the ALTER runs, since the connection can hold only one open
                // reader.
                using (var checkReader = checkCmd.ExecuteReader())
                {
                    exists = checkReader.Read();
                }

                if (!exists)
                {
                    // Add column if it doesn't exist
                    using (var addCmd = db.CreateCommand())
                    {
                        addCmd.CommandText = @"ALTER TABLE nnfce2 ADD EMPRESA INT NOT NULL DEFAULT 0";
                        addCmd.ExecuteNonQuery();
                    }

                    // Update existing records with company 1
                    using (var updateCmd = db.CreateCommand())
                    {
                        // Rows that existed before the column was added are assigned company 1,
                        // not Config.config.empresa.
                        updateCmd.CommandText = @"UPDATE nnfce2 SET EMPRESA = 1";
                        updateCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public static void InserirNumero(int numero, String chave, int seqVenda)
        {

            if (db.IsConnect())
            {

                var cmd = db.CreateCommand();
                // The table has no unique key on CHAVE, so inserting the same key twice stores two
                // rows.
                cmd.CommandText = "INSERT INTO nnfce2 (NUMERO,CHAVE,SERIE,IMP,SEQ_VENDA,EMPRESA) VALUES (?numero,?chave,?serie,?imp,?venda,?empresa)";
                cmd.Parameters.Add("?numero", MySqlDbType.Int32).Value = numero;
                cmd.Parameters.Add("?chave", MySqlDbType.VarChar).Value = chave;
                cmd.Parameters.Add("?serie", MySqlDbType.Int32).Value = Config.config.serie;
                cmd.Parameters.Add("?imp", MySqlDbType.Int32).Value = Config.config.codImp;
                cmd.Parameters.Add("?venda", MySqlDbType.Int32).Value = seqVenda;
                cmd.Parameters.Add("?empresa", MySqlDbType.Int32).Value = Config.config.empresa;

                cmd.ExecuteNonQuery();
                 

            }



        }

        public static NNFCE2 BuscarChave(String chave)
        {

            NNFCE2 nnfce2 = null;

            if (db.IsConnect())
            {


                var cmd = db.CreateCommand();
                // The connector accepts the @ parameter prefix as well as the ? used in the other
                // queries.
                cmd.CommandText = "SELECT * FROM nnfce2 WHERE chave = @chave";
                cmd.Parameters.Add("@chave", MySqlDbType.VarChar).Value = chave;

                using (var reader = cmd.ExecuteReader())
                {
                    // Each matching row replaces the previous object, so with duplicate keys the
                    // last row read is returned, and null means no row matched. The lookup is not
                    // restricted to the current company.
                    while (reader.Read())
                    {
                        nnfce2 = new NNFCE2
                        {
                            CHAVE = reader.GetString("CHAVE"),
                            CODIGO = reader.GetInt32("CODIGO"),
                            IMP = reader.GetInt32("IMP"),
                            NUMERO = reader.GetInt32("NUMERO"),
                            SEQ_VENDA = reader.GetInt32("SEQ_VENDA"),
                            SERIE = reader.GetInt32("SERIE"),
                            VERIFICADO = reader.GetInt32("VERIFICADO"),
                        };
                    }
                }
                

            }

            return nnfce2;
        }
      

    }
}
