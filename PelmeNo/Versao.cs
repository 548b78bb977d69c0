namespace PelmeNo
{
    public static class Versao
    {
        /// <summary>Shown in the title.</summary>
        public const string Version = "1.2";

        /// <summary>Compared with the version that the update server publishes.</summary>
        public const string VersionCode = "1.2";
    }
}
