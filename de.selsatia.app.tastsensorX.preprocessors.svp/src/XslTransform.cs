using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace selsatia.app.project2html.lib.util
{
    public static class XslTransform
    {
        /// <summary>
        /// Transforms the element with the stylesheet and writes the result with the stylesheet's
        /// own output settings. A null input is transformed as an empty document.
        /// </summary>
        public static void TransformXElement(string xslFile, XElement input, string outputFile)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xslFile, XsltSettings.Default, new XmlUrlResolver());

            // The reader covers the element alone, so the stylesheet's root is this element even
            // when it sits in a larger document.
            using (XmlReader source = input != null ? input.CreateReader() : new XDocument().CreateReader())
            using (XmlWriter writer = XmlWriter.Create(outputFile, transform.OutputSettings))
            {
                transform.Transform(source, writer);
            }
        }
    }
}
