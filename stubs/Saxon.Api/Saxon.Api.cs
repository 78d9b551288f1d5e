// Stand-in for the Saxon-HE package (Saxon.Api), which the NuGet registry here does not serve.
// It holds only the members that CDAValidator calls and hands the work on to
// System.Xml.Xsl.XslCompiledTransform, so it does XSLT 1.0 only.
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Saxon.Api
{
    public class Processor
    {
        public DocumentBuilder NewDocumentBuilder()
        {
            return new DocumentBuilder();
        }

        public XsltCompiler NewXsltCompiler()
        {
            return new XsltCompiler();
        }
    }

    public class DocumentBuilder
    {
        /// <summary>
        /// Parses the document at the URI. A missing or malformed file throws.
        /// </summary>
        public XdmNode Build(Uri uri)
        {
            return new XdmNode(new XPathDocument(uri.AbsoluteUri, XmlSpace.Preserve));
        }
    }

    public class XdmNode
    {
        internal readonly XPathDocument Document;

        internal XdmNode(XPathDocument document)
        {
            Document = document;
        }
    }

    public class XsltCompiler
    {
        /// <summary>
        /// Compiles the stylesheet at the URI. A missing file or a bad stylesheet throws.
        /// </summary>
        public XsltExecutable Compile(Uri uri)
        {
            var transform = new XslCompiledTransform();
            // document() is enabled, and includes are resolved relative to the stylesheet.
            transform.Load(uri.AbsoluteUri, new XsltSettings(true, false), new XmlUrlResolver());
            return new XsltExecutable(transform);
        }
    }

    public class XsltExecutable
    {
        private readonly XslCompiledTransform transform;

        internal XsltExecutable(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public XsltTransformer Load()
        {
            return new XsltTransformer(transform);
        }
    }

    public class XsltTransformer
    {
        private readonly XslCompiledTransform transform;

        internal XsltTransformer(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public XdmNode InitialContextNode { get; set; }

        /// <summary>
        /// Transforms the context node into the destination. document() reads files relative to
        /// the source document's URI. Without a context node this throws.
        /// </summary>
        public void Run(XmlDestination destination)
        {
            using (XmlWriter writer = destination.CreateWriter(transform.OutputSettings))
            {
                transform.Transform(InitialContextNode.Document, null, writer, new XmlUrlResolver());
            }
        }
    }

    public abstract class XmlDestination
    {
        internal abstract XmlWriter CreateWriter(XmlWriterSettings outputSettings);
    }

    public class Serializer : XmlDestination
    {
        private TextWriter output;

        public void SetOutputWriter(TextWriter writer)
        {
            output = writer;
        }

        /// <summary>
        /// Writes to the output writer as the stylesheet's xsl:output asks.
        /// </summary>
        internal override XmlWriter CreateWriter(XmlWriterSettings outputSettings)
        {
            return XmlWriter.Create(output, outputSettings);
        }
    }
}
