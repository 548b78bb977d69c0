/*
 * Keeps one shared MySQL connection for the process. Instance lazily creates a single
 * DBConnection. IsConnect loads the settings into Config.config if they are still null, builds the
 * connection string from them, and opens a new connection only when none is open. CreateCommand
 * then hands out commands bound to that connection, so IsConnect must succeed before it is called.
 */
using MySql.Data.MySqlClient;
using System;

namespace DBNfce
{
    public class DBConnection
    {
        public MySqlConnection conn;

        static DBConnection db = null;

        public static DBConnection Instance()
        {
            if (db == null)
            {
                db = new DBConnection();
            }
            return db;
        }

        // Now we will write a code for creating the MySql Connection.  
        public bool IsConnect()
        {
            try
            {
                if (Config.config == null) Config.config = ConfigUninfe.ConfigManager.getStorage();
                string constr = String.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};",
                    Config.config.dbHost,
                    Config.config.dbPort,
                    Config.config.dbDatabase,
                    Config.config.dbUser,
                    Config.config.dbPwd);

                // A closed or broken connection is replaced by a new MySqlConnection rather than
                // reopened, and an open one is reused as is.
                if (conn == null || conn.State != System.Data.ConnectionState.Open)
                {
                    conn = new MySqlConnection(constr);
                    conn.Open();
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public MySqlCommand CreateCommand()
        {
            // Throws if IsConnect has never run, because conn is still null.
            return conn.CreateCommand();
        }
    }
}
