// Stand-in for the NFe/NFC-e library's certificate helpers, written from what 002_PelmeNo's
// Form1.cs calls, and for its signing: enveloped XML-DSig, RSA-SHA1, the certificate in KeyInfo.
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Unimake.Business.DFe.Xml;

namespace Unimake.Business.Security
{
    public class CertificadoDigital
    {
        /// <summary>The certificate with this serial number in the current user's "My" store.</summary>
        public X509Certificate2 BuscarCertificadoDigital(string serial)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // Mono gives SerialNumber with its bytes reversed, and GetSerialNumber() in the order
                // that openssl, certmgr and Windows show.
                X509Certificate2 certificado = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c =>
                    string.Equals(c.SerialNumber, serial, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(BitConverter.ToString(c.GetSerialNumber()).Replace("-", ""), serial, StringComparison.OrdinalIgnoreCase));
                return certificado ?? throw new Exception("Certificado digital de série " + serial + " não encontrado.");
            }
            finally
            {
                store.Close();
            }
        }
    }
}

namespace Unimake.Business.DFe.Security
{
    public static class CertificadoDigitalExtensions
    {
        /// <summary>True when the private key lives on a hardware device (token or smart card).</summary>
        public static bool IsA3(this X509Certificate2 certificado)
        {
            return certificado.HasPrivateKey && certificado.PrivateKey is ICspAsymmetricAlgorithm csp && csp.CspKeyContainerInfo.HardwareDevice;
        }

        /// <summary>Hands the PIN to the private key's container, so that signing does not prompt.</summary>
        public static void SetPinPrivateKey(this X509Certificate2 certificado, string pin)
        {
            CspKeyContainerInfo info = ((ICspAsymmetricAlgorithm)certificado.PrivateKey).CspKeyContainerInfo;
            var senha = new SecureString();
            foreach (char c in pin)
            {
                senha.AppendChar(c);
            }
            certificado.PrivateKey = new RSACryptoServiceProvider(new CspParameters(info.ProviderType, info.ProviderName, info.KeyContainerName)
            {
                KeyPassword = senha,
                Flags = CspProviderFlags.NoPrompt
            });
        }
    }

    internal static class Assinatura
    {
        internal const string NamespaceDSig = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>Signs every element named tag (by its Id) and puts the Signature after it.</summary>
        internal static XmlDocument Assinar(XmlDocument doc, string tag, X509Certificate2 certificado)
        {
            foreach (XmlElement elemento in doc.GetElementsByTagName(tag, XMLBase.Namespace).Cast<XmlElement>().ToList())
            {
                var assinatura = new SignedXml(doc) { SigningKey = certificado.GetRSAPrivateKey() };
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                var referencia = new Reference("#" + elemento.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                assinatura.KeyInfo = new KeyInfo();
                assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.ComputeSignature();
                elemento.ParentNode.AppendChild(doc.ImportNode(assinatura.GetXml(), true));
            }
            return doc;
        }

        /// <summary>The Signature beside the element, or null.</summary>
        internal static XmlElement BuscarAssinatura(XmlElement elemento)
        {
            return elemento.ParentNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature" && e.NamespaceURI == NamespaceDSig);
        }

        /// <summary>True when the element is signed, by its Id, with the certificate in KeyInfo.</summary>
        internal static bool Valida(XmlElement elemento)
        {
            XmlElement xml = BuscarAssinatura(elemento);
            if (xml == null)
            {
                return false;
            }
            var assinatura = new SignedXml(elemento.OwnerDocument);
            assinatura.LoadXml(xml);
            return assinatura.SignedInfo.References.Count == 1
                && ((Reference)assinatura.SignedInfo.References[0]).Uri == "#" + elemento.GetAttribute("Id")
                && assinatura.CheckSignature();
        }

        /// <summary>A distribution document: the request and the answer under one root.</summary>
        internal static XmlDocument Proc(string nome, string versao, XmlNode pedido, XmlDocument resposta)
        {
            var doc = new XmlDocument();
            XmlElement raiz = doc.CreateElement(nome, XMLBase.Namespace);
            raiz.SetAttribute("versao", versao);
            raiz.AppendChild(doc.ImportNode(pedido, true));
            raiz.AppendChild(doc.ImportNode(resposta.DocumentElement, true));
            doc.AppendChild(raiz);
            return doc;
        }
    }
}
