/*
 * Tests drive CDALetterValidator and Transformator against a temporary working folder that the
 * static constructor fills with a tiny schema and a ready-made schematron stage stylesheet.
 * ValidatorIn writes the report and makes its folder current. Validate then runs the
 * well-formedness, schema and schematron checks in that order. Assertions read the validator's
 * SchemaErrors, the failed asserts in the static resultDocument, and the log file. The last
 * schematron run, the current directory and the log folder are shared by every test, so each test
 * depends on the state it sets up itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace CDAValidator.Tests
{
    /// <summary>
    /// The validator's statics, the working folder and the log file belong to the whole process,
    /// so all tests stand in this one class, which xunit runs one test at a time.
    /// </summary>
    public class CDAValidatorTests
    {
        static readonly XNamespace svrl = "http://purl.oclc.org/dsdl/svrl";
        /// <summary>
        /// A fresh Guid per run keeps files left over from earlier runs out of the folder.
        /// </summary>
        static readonly string work = Path.Combine(Path.GetTempPath(), "CDAValidatorTests-" + Guid.NewGuid());
        /// <summary>
        /// The log is expected in the working folder because LogFilePath is set to it below.
        /// </summary>
        static readonly string logFile = Path.Combine(work, "CDAValidator.log");

        /// <summary>
        /// This matches the schema's single required title element.
        /// </summary>
        const string ValidReport = "<ClinicalDocument><title>Befund</title></ClinicalDocument>";
        /// <summary>
        /// The element named titel instead of title breaks the schema sequence, and the missing
        /// title trips the schematron rule.
        /// </summary>
        const string InvalidReport = "<ClinicalDocument><titel/></ClinicalDocument>";

        static CDAValidatorTests()
        {
            // The runner starts a timer while Mono shuts down, which can abort the runtime after
            // the tests have passed; a timer started here first keeps that from happening.
            System.Threading.Tasks.Task.Delay(1).Wait();
            // Logging reads the folder once, on first use.
            ConfigSettings.Default.LogFilePath = work;
            // The schema goes under the working folder, which ValidatorIn makes current before
            // each check.
            Directory.CreateDirectory(Path.Combine(work, "ELGASCHEMA"));
            File.WriteAllText(Path.Combine(work, "ELGASCHEMA", "elgaschema.xsd"),
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='ClinicalDocument'><xs:complexType>" +
                "<xs:sequence><xs:element name='title' type='xs:string'/></xs:sequence></xs:complexType></xs:element></xs:schema>");
            // This is already a compiled schematron stage, written under the name as given: it
            // emits one failed-assert only when /ClinicalDocument/title is absent.
            File.WriteAllText(Path.Combine(work, "Test-Transformed-Stage3.xsd"),
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:svrl='http://purl.oclc.org/dsdl/svrl'>" +
                "<xsl:template match='/'><svrl:schematron-output><xsl:if test='not(/ClinicalDocument/title)'>" +
                "<svrl:failed-assert><svrl:text> Titel fehlt </svrl:text></svrl:failed-assert></xsl:if></svrl:schematron-output></xsl:template></xsl:stylesheet>");
        }

        /// <summary>
        /// Writes the report into the folder and makes that the working folder, as the program
        /// is started from its own folder.
        /// </summary>
        static CDALetterValidator ValidatorIn(string folder, string report)
        {
            Directory.SetCurrentDirectory(folder);
            string path = Path.Combine(folder, "report.xml");
            File.WriteAllText(path, report);
            return new CDALetterValidator(path);
        }

        static string[] FailedAsserts()
        {
            // This reads whatever the most recent validateAgainstSchematron call left in the
            // static document, so it must follow that call. Trim turns " Titel fehlt " into "Titel
            // fehlt".
            return CDALetterValidator.resultDocument.Root.Elements(svrl + "failed-assert")
                .Select(a => a.Element(svrl + "text").Value.Trim()).ToArray();
        }

        /// <summary>
        /// Runs the three checks in the order that the program runs them.
        /// </summary>
        static CDALetterValidator Validate(string report)
        {
            CDALetterValidator validator = ValidatorIn(work, report);
            // The later checks assume a parseable report, so a false result here stops the test
            // before they run.
            Assert.True(validator.isWellFormed());
            validator.validateAgainstSchema();
            validator.validateAgainstSchematron();
            return validator;
        }

        [Fact]
        public void ValidReportPassesAllThreeChecks()
        {
            CDALetterValidator validator = Validate(ValidReport);

            Assert.Empty(validator.SchemaErrors);
            Assert.Empty(FailedAsserts());
        }

        [Fact]
        public void InvalidReportGetsSchemaErrorsAndFailedAsserts()
        {
            CDALetterValidator validator = Validate(InvalidReport);

            Assert.NotEmpty(validator.SchemaErrors);
            // Every schema message must start with its position, as in "Zeile 1, Zeichen 20: ".
            Assert.All(validator.SchemaErrors, error => Assert.Matches(@"^Zeile \d+, Zeichen \d+: ", error));
            Assert.Equal(new[] { "Titel fehlt" }, FailedAsserts());
        }

        [Fact]
        public void MalformedReportIsLogged()
        {
            // The title element is never closed, so parsing fails.
            CDALetterValidator validator = ValidatorIn(work, "<ClinicalDocument><title>Befund</ClinicalDocument>");

            Assert.False(validator.isWellFormed());
            // \W accepts any date separator, so the check holds whatever the culture's date format
            // is, e.g. "03.07.2024 9:05 ...".
            Assert.Contains(File.ReadAllLines(logFile),
                line => Regex.IsMatch(line, @"^\d\d\W\d\d\W\d{4} \d{1,2}:\d\d CDA Dokument ist nicht wohlgeformt: "));
        }

        [Fact]
        public void CompiledSchematronFindsTheIncludedRule()
        {
            // These three stylesheets form a minimal three-stage pipeline: the include stage
            // copies every node but replaces sch:include with the root of the file it names, the
            // expand stage copies the document unchanged, and the svrl stage generates an XSLT 1.0
            // checker.
            string iso = Path.Combine(work, "iso");
            string elga = Path.Combine(work, "elga");
            Directory.CreateDirectory(Path.Combine(iso, "Schematron"));
            Directory.CreateDirectory(Path.Combine(elga, "include"));
            const string sch = "xmlns:sch='http://purl.oclc.org/dsdl/schematron'";
            const string xsl = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' " + sch;
            File.WriteAllText(Path.Combine(elga, "elga.sch"), "<sch:schema " + sch + "><sch:pattern><sch:include href='include/title.sch'/></sch:pattern></sch:schema>");
            // The rule lives only in the included file, so the test passes only if the include was
            // resolved relative to elga.sch.
            File.WriteAllText(Path.Combine(elga, "include", "title.sch"), "<sch:rule " + sch + " context='/ClinicalDocument'><sch:assert test='title'>Titel fehlt</sch:assert></sch:rule>");
            File.WriteAllText(Path.Combine(iso, "Schematron", "iso_dsdl_include.xsl"), xsl + ">" +
                "<xsl:template match='@*|node()'><xsl:copy><xsl:apply-templates select='@*|node()'/></xsl:copy></xsl:template>" +
                "<xsl:template match='sch:include'><xsl:apply-templates select='document(@href, .)/*'/></xsl:template></xsl:stylesheet>");
            File.WriteAllText(Path.Combine(iso, "Schematron", "iso_abstract_expand.xsl"), xsl + ">" +
                "<xsl:template match='/'><xsl:copy-of select='.'/></xsl:template></xsl:stylesheet>");
            // Each assert becomes one axsl:if; context '/ClinicalDocument' with test 'title'
            // yields not(/ClinicalDocument[title]). The namespace-alias turns axsl into real xsl
            // elements in the output.
            File.WriteAllText(Path.Combine(iso, "Schematron", "iso_svrl_for_xslt2.xsl"), xsl + " xmlns:axsl='urn:axsl' xmlns:svrl='http://purl.oclc.org/dsdl/svrl'>" +
                "<xsl:namespace-alias stylesheet-prefix='axsl' result-prefix='xsl'/><xsl:template match='/'>" +
                "<axsl:stylesheet version='1.0'><axsl:template match='/'><svrl:schematron-output><xsl:for-each select='//sch:assert'>" +
                "<axsl:if test='not({../@context}[{@test}])'><svrl:failed-assert><svrl:text><xsl:value-of select='.'/></svrl:text></svrl:failed-assert></axsl:if>" +
                "</xsl:for-each></svrl:schematron-output></axsl:template></axsl:stylesheet></xsl:template></xsl:stylesheet>");

            new Transformator(iso + "\\", Path.Combine(elga, "elga.sch"));

            // The stages land beside the program, which is also its working folder.
            string execPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The invalid report has no title, so the included rule must report exactly one
            // failure.
            ValidatorIn(execPath, InvalidReport).validateAgainstSchematron();
            Assert.Equal(new[] { "Titel fehlt" }, FailedAsserts());
        }

        [Fact]
        public void FailedTransformIsLoggedAndReachesTheCaller()
        {
            string result = Path.Combine(work, "failed-result.xml");
            string report = Path.Combine(work, "report.xml");
            // Only the written report.xml is needed below; the returned validator is discarded.
            ValidatorIn(work, ValidReport);

            // A missing ELGA file stops the compile at the first stage.
            Assert.ThrowsAny<Exception>(() => new Transformator(work + "\\", Path.Combine(work, "missing.sch")));
            // The missing stylesheet must both throw and name its path in the log.
            Assert.ThrowsAny<Exception>(() => Transformator.TransformXmlDocument(report, Path.Combine(work, "missing.xsl"), result));
            Assert.Contains("missing.xsl", File.ReadAllText(logFile));

            // A run that fails leaves no empty or partial result behind.
            string stopping = Path.Combine(work, "stopping.xsl");
            // xsl:message with terminate='yes' aborts the transform in the middle of the run.
            File.WriteAllText(stopping, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:template match='/'><xsl:message terminate='yes'>Abbruch</xsl:message></xsl:template></xsl:stylesheet>");
            Assert.ThrowsAny<Exception>(() => Transformator.TransformXmlDocument(report, stopping, result));
            Assert.False(File.Exists(result));
        }
    }
}
