using System;
using System.IO;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Reflection;

using SaxonProcessor = Saxon.Api.Processor;
using SaxonXdmNode = Saxon.Api.XdmNode;
using SaxonXsltCompiler = Saxon.Api.XsltCompiler;
using SaxonXsltTransformer = Saxon.Api.XsltTransformer;
using SaxonXmlDestination = Saxon.Api.XmlDestination;
using SaxonSerializer = Saxon.Api.Serializer;

namespace CDAValidator
{
    /// <summary>
    /// Klasse Transformator zum Kompilieren der ELGA Schematron Datei mit den ISO Schematron Stylesheets
    /// </summary>
    public class Transformator
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="Iso">Pfad auf Schematronordner</param>
        /// <param name="Elga">ELGA Schematrondatei</param>
        public Transformator(string Iso, string Elga)
        {
            // The stage files go next to the executable, not into the working directory.
            string execPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string stage1FilePath = System.IO.Path.Combine(execPath, "Test-Transformed-Stage1.xsd");
            string stage2FilePath = System.IO.Path.Combine(execPath, "Test-Transformed-Stage2.xsd");
            string stage3FilePath = System.IO.Path.Combine(execPath, "Test-Transformed-Stage3.xsd");
            
            //Includes der ELGA Schematron Datei auflösen
            TransformXmlDocument(Elga, System.IO.Path.Combine(Iso, @"Schematron\iso_dsdl_include.xsl"), stage1FilePath);
            //Erstellen der Abstrakten Regeln
            TransformXmlDocument(stage1FilePath, System.IO.Path.Combine(Iso, @"Schematron\iso_abstract_expand.xsl"), stage2FilePath);
            //Erzeugen des XSLT Stylesheets
            TransformXmlDocument(stage2FilePath, System.IO.Path.Combine(Iso, @"Schematron\iso_svrl_for_xslt2.xsl"), stage3FilePath);
        }

        private static void logError(Exception ex)
        {
            CDAValidator.Logging.eventLog(ex);
            CDAValidator.Logging.writeLog(ex.ToString());
        }

        /// <summary>
        /// XSLT Transformation zum Kompilieren der ISO Schematronregeln
        /// </summary>
        /// <param name="sourceFileName">Quelldatei</param>
        /// <param name="xslFileName">XSL Datei für die Transformation</param>
        /// <param name="resultFileName">Speicherort der Resultdatei</param>
        public static void TransformXmlDocument(string sourceFileName, string xslFileName, string resultFileName)
        {
            #region Kompilieren der ISO Schematronregeln verwendet Saxon Bibliotheken
            //Saxon HE verwenden 
            //    Quelle: http://www.saxonica.com/html/documentation/using-xsl/embedding/dotnet-embedding.html

            SaxonProcessor proc;
            SaxonXdmNode inputNode;

            // Each block logs its exceptions and rethrows them, so a failed stage stops the compile
            // and its caller learns of it.
            try
            {
                proc = new SaxonProcessor();
                // new Uri needs an absolute path. A relative file name throws here.
                inputNode = proc.NewDocumentBuilder().Build(new Uri(sourceFileName));
            }
            catch (Exception ex)
            {
                logError(ex);
                throw;
            }

            SaxonXsltTransformer trans;
            try
            {
                SaxonXsltCompiler comp = proc.NewXsltCompiler();
                //   Quelle: http://www.saxonica.com/html/documentation/using-xsl/embedding/dotnet-compiled.html
                trans = comp.Compile(new Uri(xslFileName)).Load();
                // The parsed source becomes the stylesheet's context document.
                trans.InitialContextNode = inputNode;
            }
            catch (Exception ex)
            {
                logError(ex);
                throw;
            }

            try
            {
                SaxonSerializer serializer = new SaxonSerializer();
                // The result file is created or truncated before Run, so a failed run deletes it
                // rather than leave it empty or partly written.
                using (StreamWriter sw = new StreamWriter(resultFileName))
                {
                    serializer.SetOutputWriter(sw);

                    trans.Run(serializer);
                }
            }
            catch (Exception ex)
            {
                logError(ex);
                File.Delete(resultFileName);
                throw;
            }
            #endregion
        }
    }
}
