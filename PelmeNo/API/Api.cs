/*
 * Downloads the version notice from the update server set in appSettings UrlAtualizacao and wraps
 * it in Resultado. On success, status is 200 and Data holds the parsed Atualizacao. On a
 * WebException, status is the HTTP code, or 0 when no response came back, and Message holds the
 * exception text.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;

namespace PelmeNo.API
{
    public class Atualizacao
    {
        public string Versao { get; set; }
        public string Link { get; set; }
    }

    public class Resultado<T>
    {
        /// <summary>200 when the server answered; otherwise Message says why not.</summary>
        public int status { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }

    public static class Api
    {
        /// <summary>Asks the update server (appSettings UrlAtualizacao) for the published version.</summary>
        public static Resultado<Atualizacao> GetUpdates()
        {
            // Only WebException is caught. A missing UrlAtualizacao key passes a null address to
            // DownloadString, which throws, and a body that is not valid JSON also throws; both
            // reach the caller.
            try
            {
                using (var client = new WebClient())
                {
                    string resposta = client.DownloadString(ConfigurationManager.AppSettings["UrlAtualizacao"]);
                    return new Resultado<Atualizacao> { status = 200, Data = JsonConvert.DeserializeObject<Atualizacao>(resposta) };
                }
            }
            catch (WebException e)
            {
                var resposta = e.Response as HttpWebResponse;
                return new Resultado<Atualizacao> { status = resposta == null ? 0 : (int)resposta.StatusCode, Message = e.Message };
            }
        }
    }
}
