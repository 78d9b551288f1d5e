using System;
using System.IO;
using WinForms = System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace CDAValidator
{
    /// <summary>
    /// Interaktionslogik für Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
            // The boxes start with the current settings, so saving without changes keeps them.
            tbPath.Text = CDAValidator.ConfigSettings.Default.FilePath;
            tbLogPath.Text = CDAValidator.ConfigSettings.Default.LogFilePath;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            doBrowsing(0);
        }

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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            saveSettings();
            this.Close();
        }

        private void saveSettings()
        {   //falls tbPath leer ist, setze Standard
            // Only the CDA folder is checked. When it is empty, both boxes fall back to the
            // default, which also overwrites a log folder the user entered.
            if (tbPath.Text.Length == 0)
            {
                tbPath.Text = "C:\\TorraNor\\CDALetters";                
                tbLogPath.Text = "C:\\TorraNor\\CDALetters";
            }
            
            CDAValidator.ConfigSettings.Default.FilePath = tbPath.Text;
            // Logging fixes its file path on first use, so a new log folder takes effect only
            // after a restart. Both folders are saved, so they hold after that restart.
            CDAValidator.ConfigSettings.Default.LogFilePath = tbLogPath.Text;
            CDAValidator.ConfigSettings.Default.Save();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //einfach den Dialog schließen
            this.Close();
        }

        private void btnBrowseLog_Click(object sender, RoutedEventArgs e)
        {
            doBrowsing(1);
        }

        /// <summary>
        /// Mode 0 fills the CDA folder box and mode 1 fills the log folder box. Any other value
        /// does nothing.
        /// </summary>
        private void doBrowsing(int mode)
        {
            #region Ordner im Explorer öffnen
            WinForms.FolderBrowserDialog dialog = new WinForms.FolderBrowserDialog();
            try
            {
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                {
                    if (mode == 0)
                    {
                        tbPath.Text = dialog.SelectedPath + "\\";

                        //Pfad korrigieren
                        string tmpPath = tbPath.Text;
                        correctPath(ref tmpPath);
                        tbPath.Text = tmpPath;
                        
                        //TextBox-Text scrollen wenn Pfad länger als TextBox
                        tbPath.CaretIndex = tbPath.Text.Length;
                        Rect rect = tbPath.GetRectFromCharacterIndex(tbPath.CaretIndex);
                        tbPath.ScrollToHorizontalOffset(rect.Right);
                    }
                    else if (mode == 1)
                    {
                        tbLogPath.Text = dialog.SelectedPath + "\\";

                        //Pfad korrigieren
                        string tmpPath = tbLogPath.Text;
                        correctPath(ref tmpPath);
                        tbLogPath.Text = tmpPath;
                        
                        //TextBox-Text scrollen wenn Pfad länger als TextBox
                        tbLogPath.CaretIndex = tbLogPath.Text.Length;
                        Rect rect = tbLogPath.GetRectFromCharacterIndex(tbLogPath.CaretIndex);
                        tbLogPath.ScrollToHorizontalOffset(rect.Right);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The full exception text is shown to the user before it is logged.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                //FilePath wurde nicht vom Benutzer gelöscht, sondern Programm ist nicht in Lage den Pfad
                //den Pfad zu lesen oder zu schreiben
                logError(ex);
            }
            finally
            {
                dialog.Dispose();
            }
            #endregion
        }

        private void logError(Exception e)
        {
            Logging.eventLog(e);
            Logging.writeLog(e.ToString());
        }

        private void Transformation_Click(object sender, RoutedEventArgs e)
        {
            SchematronTransWindow swnd = new SchematronTransWindow();
            // Show is modeless, so the settings window stays usable while the transformation
            // window is open.
            swnd.Show();
        }
    }
}
