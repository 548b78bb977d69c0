using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace ConfigUninfe
{
    /// <summary>
    /// Settings store shared by DBNfce and PelmeNo: a JSON file beside the program, which also keeps
    /// the batch number (lote) of the requests sent to the tax authority.
    /// </summary>
    public static class ConfigManager
    {
        public class Config
        {
            public string dbHost;
            public int dbPort;
            public string dbDatabase;
            public string dbUser;
            public string dbPwd;
            public int empresa;
            public int codImp;
            public int serie;
            public int nCupom;
            public string imp;
            public string cpAut;
            public string certSerial;
            public string a3Pin;
            public string codSeg;
            public int idCodSeg;
        }

        private static string Arquivo => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        public static Config getStorage()
        {
            return JsonConvert.DeserializeObject<Config>(File.ReadAllText(Arquivo));
        }

        public static int getLote()
        {
            return (int?)JObject.Parse(File.ReadAllText(Arquivo))["lote"] ?? 1;
        }

        public static void addLote()
        {
            JObject storage = JObject.Parse(File.ReadAllText(Arquivo));
            storage["lote"] = getLote() + 1;
            File.WriteAllText(Arquivo, storage.ToString());
        }
    }
}
