// Stand-in for INSATSystem.Library.Xml.XsltConverting: runs an XSLT stylesheet over an XML text.
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace INSATSystem.Library.Xml
{
    public static class XsltConverting
    {
        public static string Convert(string xml, Stream xslt)
        {
            var transform = new XslCompiledTransform();
            using (var reader = XmlReader.Create(xslt))
                transform.Load(reader);
            using (var input = XmlReader.Create(new StringReader(xml)))
            using (var output = new StringWriter())
            {
                transform.Transform(input, null, output);
                return output.ToString();
            }
        }
    }
}
