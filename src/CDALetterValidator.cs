/*
 * Checks a CDA document in three ways: whether it is well-formed, whether it matches an XSD
 * schema, and what a compiled Schematron stylesheet reports about it. All paths are resolved
 * against the process's working directory, which the constructor stores in the static FilePath.
 * Because FilePath and resultDocument are static, they are shared by every instance, and the last
 * one written wins. Schema problems are collected into the SchemaErrors and SchemaWarnings lists
 * rather than thrown. The Schematron check runs Transformator.TransformXmlDocument to write
 * Result.xml and then loads that file into resultDocument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Diagnostics;
using SaxonProcessor = Saxon.Api.Processor;
using SaxonXdmNode = Saxon.Api.XdmNode;
using SaxonXsltCompiler = Saxon.Api.XsltCompiler;
using SaxonXsltTransformer = Saxon.Api.XsltTransformer;
using SaxonXmlDestination = Saxon.Api.XmlDestination;
using SaxonSerializer = Saxon.Api.Serializer;

namespace CDAValidator
{
    public class CDALetterValidator
    {
        private string FileName;
        /// <summary>
        /// Static, so it holds only the most recent Schematron result across all validator
        /// instances.
        /// </summary>
        private static XDocument resultDoc;
        private static string filePath;
        private List<string> schemaErrors;
        private List<string> schemaWarnings;

        public static XDocument resultDocument { get => resultDoc; set => resultDoc = value; }
        public static string FilePath { get => filePath; set => filePath = value; }
        public List<string> SchemaErrors { get => schemaErrors; set => schemaErrors = value; }
        public List<string> SchemaWarnings { get => schemaWarnings; set => schemaWarnings = value; }

        public CDALetterValidator(string fileName)
        {
            this.FileName = fileName;
            // Takes the working directory at construction time, and each new validator resets the
            // shared value for all instances.
            FilePath = System.IO.Directory.GetCurrentDirectory();
            SchemaErrors = new List<string>();
            SchemaWarnings = new List<string>();
        }

        /// <summary>
        /// Validiert die Datei gegen die ISO und ELGA Schematronregeln
        /// </summary>
        internal void validateAgainstSchematron()
        {
            string schemaFileName = System.IO.Path.Combine(FilePath, "elga-cdabgd.sch");
            // Replaces the shared result; if the transformation throws, the previous
            // resultDocument stays unchanged.
            resultDocument = ValidateXmlFile(this.FileName, schemaFileName);
        }

        /// <summary>
        /// Validiert die Datei gegen das ELGA Schema
        /// </summary>
        internal void validateAgainstSchema()
        {
            //Pfad auf Datei
            string pathToFile = System.IO.Path.Combine(FilePath, FileName);
            string elgaSchemaPath = System.IO.Path.Combine(FilePath, "ELGASCHEMA/elgaschema.xsd");

            var schemaValidationSetting = new XmlReaderSettings();
            schemaValidationSetting.ValidationType = ValidationType.Schema;
            // A null target namespace makes the schema set use the targetNamespace declared inside
            // the .xsd file.
            schemaValidationSetting.Schemas.Add(null, elgaSchemaPath);
            // Because a handler is attached, schema violations are reported here instead of being
            // thrown, so validation goes on through the whole file; malformed XML still throws an
            // XmlException out of the load.
            schemaValidationSetting.ValidationEventHandler += new ValidationEventHandler((sender, e) =>
            {
                string position = null;
                if (e.Exception != null)
                {
                    position = "Zeile " + e.Exception.LineNumber
                            + ", Zeichen " + e.Exception.LinePosition
                            + ": ";
                }
                // Every severity other than Error, which means Warning, goes to the warnings list.
                if (e.Severity == XmlSeverityType.Error)
                {
                    SchemaErrors.Add(position + e.Message);
                }
                else
                {
                    SchemaWarnings.Add(position + e.Message);
                }
            });

            using (XmlReader reader = XmlReader.Create(pathToFile, schemaValidationSetting))
            {
                // Load document
                XElement.Load(reader);
            }
        }

        #region Methoden für Zwischenschritt, evtl. auf mehrere Schritte erweitern
        /// <summary>
        /// Validiert die Datei gegen die Schematronregeln
        /// </summary>
        /// <param name="xmlFileName">XML Datei, die zu prüfen ist</param>
        /// <param name="schematronSchemaFileName">transfomierte XSL Datei</param>
        private static XDocument ValidateXmlFile(string xmlFileName, string schematronSchemaFileName)
        {
            // The stage-3 stylesheet written by the Transformator constructor, which holds the
            // compiled Schematron rules.
            string xslFilePath = System.IO.Path.Combine(FilePath, "Test-Transformed-Stage3.xsd");
            string resultFilePath = System.IO.Path.Combine(FilePath, "Result.xml");
            // Apply schematron schema
            Transformator.TransformXmlDocument(xmlFileName, xslFilePath, resultFilePath);
            // Result.xml is overwritten on each run; TransformXmlDocument rethrows on failure, so
            // this load only runs after a successful transformation.
            return XDocument.Load(resultFilePath);
        }
        #endregion

        /// <summary>
        /// Sends each error both to the Windows event log and to the log file.
        /// </summary>
        void logError(string error)
        {
            Logging.eventLog(error, EventLogEntryType.Error);
            Logging.writeLog(error);
        }

        internal bool isWellFormed()
        {
           using (XmlReader r = XmlReader.Create(System.IO.Path.Combine(FilePath, FileName)))
            {
                    // Eingabedatei vollständig lesen, um Formatfehler zu erkennen
                    try
                    {
                        // No schema is attached, so reading to the end checks only
                        // well-formedness, and the first syntax error throws.
                        while (r.Read()) { }

                       logInformation("CDA Dokument ist wohlgeformt");
                       return true;
                    
                    }
                    catch (Exception e)
                    {
                        // Any exception counts as not well-formed; the caller gets false and the
                        // reason is logged.
                        logError("CDA Dokument ist nicht wohlgeformt: " + e.Message);
                        return false;
                        
                    }
           }

        }

        void logInformation(string message)
        {
            Logging.eventLog(message, EventLogEntryType.Information);
            Logging.writeLog(message);
        }
    }
}
