// Stand-in for the NFe/NFC-e library's XML base and helper: the model classes of this folder are
// written and read with XmlSerializer in the NFe namespace of the 4.00 layout, each decimal in the
// layout's form (its elements are the ones named v, q, p or adRem and a capital).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Unimake.Business.DFe.Xml;

namespace Unimake.Business.DFe.Xml
{
    public abstract class XMLBase
    {
        public const string Namespace = "http://www.portalfiscal.inf.br/nfe";

        public XmlDocument GerarXML()
        {
            var nomes = new XmlSerializerNamespaces();
            nomes.Add("", Namespace);
            var texto = new StringWriter();
            using (var writer = XmlWriter.Create(texto, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                System.Xml.XmlHelper.Serializador(GetType()).Serialize(writer, this, nomes);
            }
            var doc = new XmlDocument();
            doc.LoadXml(texto.ToString());
            foreach (XmlElement elemento in doc.GetElementsByTagName("*"))
            {
                if (Regex.IsMatch(elemento.LocalName, "^(v|q|p|adRem)[A-Z]"))
                {
                    elemento.InnerText = decimal.Parse(elemento.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(Formato(elemento.LocalName), CultureInfo.InvariantCulture);
                }
            }
            return doc;
        }

        /// <summary>The layout's form of a decimal: quantities up to 4 places, unit values up to 10, the CIDE's rate 4, other values 2, rates 2 to 4.</summary>
        private static string Formato(string nome)
        {
            return nome[0] == 'q' ? "0.####" : nome.StartsWith("vUn") ? "0.##########" : nome == "vAliqProd" ? "0.0000" : nome[0] == 'v' ? "0.00" : "0.00##";
        }
    }
}

namespace System.Xml
{
    public static class XmlHelper
    {
        private static readonly Dictionary<Type, XmlSerializer> serializadores = new Dictionary<Type, XmlSerializer>();

        internal static XmlSerializer Serializador(Type tipo)
        {
            lock (serializadores)
            {
                if (!serializadores.TryGetValue(tipo, out XmlSerializer serializador))
                {
                    serializador = serializadores[tipo] = new XmlSerializer(tipo, XMLBase.Namespace);
                }
                return serializador;
            }
        }

        public static T Deserialize<T>(XmlDocument doc)
        {
            return (T)Serializador(typeof(T)).Deserialize(new XmlNodeReader(doc));
        }
    }
}
