// Stand-in for the NFe/NFC-e library's XML base and helper: the model classes of this folder are
// written and read with XmlSerializer in the NFe namespace of the 4.00 layout.
using System.Collections.Generic;
using System.IO;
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
            return doc;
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
