/*
 * Collects the folder that holds the ISO Schematron stylesheets and the path of a Schematron file,
 * then builds a Transformator. The Transformator compiles that file in three stages into the
 * stylesheet the validator uses. The browse buttons only fill the text boxes, and the start button
 * passes their text unchanged, then reports success or failure. The window closes after either
 * outcome. Exceptions are logged to both the event log and the log file. The info buttons explain
 * the folder layout the stages expect and can open a download page in the browser.
 */
using System;
using System.IO;
using WinForms = System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace CDAValidator
{
    /// <summary>
    /// Interaktionslogik für SchematronTransWindow.xaml
    /// </summary>
    public partial class SchematronTransWindow : Window
    {
        public SchematronTransWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Normalizes a path: forward slashes become backslashes and invalid path characters are
        /// removed. For example, "C:/data/iso\" becomes "C:\data\iso\". If the folder does not
        /// exist, it is created, so normalizing a path can create folders on disk.
        /// </summary>
        private void correctPath(ref string path)
        {
            //falsches "/" ersetzen
            path = path.Replace('/', '\\');

            //ungültige Pfadzeichen entfernen
            String invalidPathChars = new string(System.IO.Path.GetInvalidPathChars());
            foreach (char c in invalidPathChars)
                path = path.Replace(c.ToString(), "");

            //falls Ordner nicht existiert erstellen
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        private void btnBrowseISO_Click(object sender, RoutedEventArgs e)
        {
            #region Ordner im Explorer öffnen
            WinForms.FolderBrowserDialog dialog = new WinForms.FolderBrowserDialog();
            try
            {
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                {
                    // The trailing backslash is harmless, because Transformator joins subpaths
                    // with Path.Combine.
                    tbPathISO.Text = dialog.SelectedPath + "\\";

                    string tmpPath = tbPathISO.Text;
                    correctPath(ref tmpPath);
                    tbPathISO.Text = tmpPath;

                    // Moves the caret to the end and scrolls, so the end of a long path stays
                    // visible in the narrow box.
                    tbPathISO.CaretIndex = tbPathISO.Text.Length;
                    Rect rect = tbPathISO.GetRectFromCharacterIndex(tbPathISO.CaretIndex);
                    tbPathISO.ScrollToHorizontalOffset(rect.Right);
                }
            }
            catch (System.Exception ex)
            {
                // Shows the full exception text, then logs it; the dialog is still disposed in
                // finally.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                //FilePath wurde nicht vom Benutzer gelöscht, sondern Programm ist nicht in Lage den Pfad
                //den Pfad zu lesen oder zu schreiben

                logErrors(ex);
            }
            finally
            {
                dialog.Dispose();
            }
            #endregion
        }

        private void btnBrowseELGA_Click(object sender, RoutedEventArgs e)
        {
            // No filter is set, so any file can be chosen.
            using (var dialog = new WinForms.OpenFileDialog())
            {
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                {
                    tbPathELGA.Text = dialog.FileName;
                }
            }
        }

        private void btnStartTrans_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WinForms.MessageBoxEx.Show("Transformation gestartet - Bitte warten...", "Info", 2000);
                // The constructor runs all three stages and the instance is discarded. An
                // exception from any stage is rethrown by TransformXmlDocument and lands in the
                // catch below.
                new Transformator(tbPathISO.Text, tbPathELGA.Text);
                // Reached only if all three stages completed.
                MessageBox.Show("Transformation war erfolgreich. Die Datei Test-Transformed-Stage3.xsd wird zur Validation verwendet", "Transformation erfolgreich", MessageBoxButton.OK);     
            }
            catch (Exception ex)
            {
                logErrors(ex);
                MessageBox.Show("Transformation war nicht erfolgreich - bitte .log Datei ansehen", "Transformation nicht erfolgreich", MessageBoxButton.OK);     
            }
            // Runs after both success and failure, so the user has to reopen the window to try
            // again.
            this.Close();
        }

        private void logErrors(Exception ex)
        {
            // The event log gets the message and stack trace, and the log file gets the full
            // ToString text.
            Logging.eventLog(ex);
            Logging.writeLog(ex.ToString());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnInfoELGA_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Bitte hier den Pfad der ELGA Schematrondatei für bildgebende Befunde angeben.\n" +
                " Im selben Ordner wie diese Datei muss ein Ordner 'include' liegen, der die zu inkludierende Schematron Dateien entält." +
                " Zur Homepage gehen, um die Dateien herunterzuladen?", "Info ELGA Datei", MessageBoxButton.YesNoCancel);
            // Only Yes opens the page; No and Cancel both just dismiss the box.
            if (result == MessageBoxResult.Yes)
                System.Diagnostics.Process.Start("http://www.elga.gv.at/index.php?id=implementierungsleitfaden");
        }

        private void btnInfoISO_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Bitte hier den Pfad des Ordners angeben, in dem der Ordner 'Schematron' liegt," +
                " der die ISO Schematron Dateien enthält. Zur Homepage gehen, um die Dateien herunterzuladen?", "Info ISO Pfad", MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Yes)
                System.Diagnostics.Process.Start("http://www.schematron.com/implementation.html");
        }
    }
}
