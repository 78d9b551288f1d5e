/*
 * Validates XML documents from a configured folder against a schema and a Schematron rule set, and
 * shows and logs the results. Start_Click works in one of two modes. In wait mode it attaches
 * OnCreated to the static watcher and validates the next .xml file that appears. In folder mode it
 * calls validateFolder, which validates every .xml file at once. Each document gets its own
 * CDALetterValidator: first a well-formedness check, then validateAgainstSchema, then
 * validateAgainstSchematron. Each validation step must run before its matching writer, because the
 * writers read validator.SchemaErrors and CDALetterValidator.resultDocument. The plural writers
 * touch the text box directly on the UI thread. The singular writers queue every change through
 * the Dispatcher, because OnCreated runs on a watcher thread.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Xml.XPath;
using Saxon.Api;

namespace CDAValidator
{
	///
	/// Represents the main window in the .NET application
	///
	public partial class MainWindow : Window
	{
		/** ---------------------------------------------------------------------*/
		private static FileSystemWatcher watcher;
		/// <summary>
		/// Replaced for every document; the writers and writeWarnings read this instance, so it
		/// must be the one that was just validated.
		/// </summary>
		private CDALetterValidator validator;
		/// <summary>
		/// True means wait for one new report; false means validate the whole folder.
		/// </summary>
		private bool modusWait;
		/** ---------------------------------------------------------------------*/

		#region Initialization
		///
		/// Initializes a new instance of the MainWindow class.
		///
		public MainWindow()
		{
			InitializeComponent();
			Initialize();
		}
		///
		/// Initializes the first tab of the view.
		///
		private void Initialize()
		{
			// Creates a new watcher over the configured folder on every call. It raises no events
			// until Start_Click sets EnableRaisingEvents.
			watcher = new System.IO.FileSystemWatcher(ConfigSettings.Default.FilePath);
			ComboBox.SelectedIndex = 0;
		}
		#endregion


		#region Events
		private void Start_Click(object sender, RoutedEventArgs e)
		{
			// If the transformed file is missing, only the two hint lines are added; the buttons
			// and the mode stay as they were.
			if (!File.Exists(ConfigSettings.Default.TransformedName))
			{
				rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Die Datei 'Test-Transformed-Stage3.xsd' existiert nicht!")));
				rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Diese kann unter Einstellungen - Schematron Transformation erstellt werden")));
			}
			else
			{
				// Index 0 selects wait mode; any other index selects folder validation.
				if (ComboBox.SelectedIndex == 0)
				{
					modusWait = true;
				}
				else
				{
					modusWait = false;
				}
				rdbTextBox.Document.Blocks.Clear();
				// Gives this run a fresh watcher, so the Created handler below is attached to a
				// new instance.
				Initialize();
				Start.IsEnabled = false;
				Stop1.IsEnabled = true;
				Settings.IsEnabled = false;

				if (modusWait)
				{
					rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Test gestartet - Warte auf Befund....")));
					Stop.IsEnabled = true;
					this.UpdateLayout();
					watcher.Filter = "*.xml";
					// The handler is attached before raising events is switched on, so the first
					// created file is not missed.
					watcher.Created += OnCreated;
					watcher.EnableRaisingEvents = true;
				}
				else
				{
					// Index 1 makes the combo box show folder mode for this run.
					ComboBox.SelectedIndex = 1;
					Stop.IsEnabled = true;
					this.UpdateLayout();
					System.Windows.Forms.MessageBoxEx.Show("Validation gestartet - Bitte warten...", "Info", 3000);
					// Runs synchronously on the UI thread, so the window stays busy until every
					// file has been processed.
					validateFolder();
				}
			}
		}

		private void Settings_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Settings window = new Settings();
			window.Show();
		}
		/// <summary>
		/// Closing of the WPF Application
		/// </summary>
		private void Stop_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Any other selected item leaves modusWait unchanged.
			if (ComboBox.SelectedItem == "Auf Befund warten")
			{
				modusWait = true;
			}
			else if (ComboBox.SelectedItem == "Ordner validieren")
			{
				modusWait = false;
			}
		}


		private void Stop1_Click(object sender, RoutedEventArgs e)
		{
			// The running watcher is disposed, so no further report is checked, and a new, idle
			// watcher takes its place. The OnCreated handler is attached only in Start_Click, so
			// the new watcher is not connected to it.
			watcher.Dispose();
			Initialize();
			Start.IsEnabled = true;
			Stop1.IsEnabled = false;
			Settings.IsEnabled = true;
			// Clears earlier results so only the stop notice is visible.
			rdbTextBox.Document.Blocks.Clear();
			rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Test gestoppt!")
			{
				FontWeight = System.Windows.FontWeights.Bold
			}));
			rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("\nBitte starten Sie die Anwendung um mit der Validation fortzusetzen oder beenden Sie den Vorgang!")));
		}
		#endregion

		#region Writing results

		/// <summary>
		/// Writes the schema test results
		/// </summary>
		public void writeSchemaResults(string fileName)
		{
			// An empty error list means the document passed the schema; the verdict is appended at
			// the end of the document.
			if (validator.SchemaErrors.Count() == 0)
			{
				// An empty range at ContentEnd; setting Text inserts the verdict there, and the
				// two ApplyPropertyValue calls then color and bold only that inserted text.
				TextRange textRange = new TextRange(
					rdbTextBox.Document.ContentEnd,
					rdbTextBox.Document.ContentEnd
				);

				string text = "\nist nach dem Schema valide\n";
				textRange.Text = text;
				logInformation(text);
				textRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Green);
				textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);



			}
			else
			{
				TextRange textRange = new TextRange(
					rdbTextBox.Document.ContentEnd,
					rdbTextBox.Document.ContentEnd
				);

				string text = "\nist nach dem Schema nicht valide, weil:";
				textRange.Text = text;
				logInformation(text);
				textRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Red);
				textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);

				// Each schema error becomes its own paragraph, prefixed with an asterisk and a
				// tab.
				foreach (var error in validator.SchemaErrors)
				{
					rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("*\t" + error)));
					logInformation(error);
				}


			}
			// Warnings are only logged and are never shown in the text box.
			writeWarnings();
		}

		/// <summary>
		/// Writes the schema test results
		/// </summary>
		public void writeSchemaResult(string fileName)
		{

			// Called from the watcher thread, so every UI change is queued with BeginInvoke and
			// runs in queue order; the clear therefore happens before the new header is added.
			// Logging runs directly on the calling thread.
			rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Clear()));
			if (validator.SchemaErrors.Count() == 0)
			{
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Der Befund --- " + fileName + " ---")
				{
					FontWeight = System.Windows.FontWeights.Bold
				}))));
				string text = "\nist nach dem Schema valide";
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run(text)
				{
					FontWeight = System.Windows.FontWeights.Bold,
					Foreground = System.Windows.Media.Brushes.Green
				}))));
				logInformation(text);
			}
			else
			{
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Der Befund --- " + fileName + " ---")
				{
					FontWeight = System.Windows.FontWeights.Bold
				}))));
				string text = "\nist nach dem Schema nicht valide, weil:";
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run(text)
				{
					FontWeight = System.Windows.FontWeights.Bold,
					Foreground = System.Windows.Media.Brushes.Red
				}))));
				logInformation(text);

				foreach (var error in validator.SchemaErrors)
				{
					rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run(error)))));
					logInformation(error);
				}


			}
			writeWarnings();
		}


		private void writeWarnings()
		{
			if (validator.SchemaWarnings.Count > 0)
			{
				foreach (string text in validator.SchemaWarnings)
				{
					logInformation(text);
				}
			}
		}

		/// <summary>
		/// Writes the schematron results for the entire folder
		/// </summary>
		/// <param name="fileName">the name of the CDA to test</param>
		private void writeSchematronResults(string fileName)
		{
			int i = 0;
			// The SVRL namespace; each failed-assert element under the root of the result document
			// is one failed Schematron rule.
			XNamespace ns = "http://purl.oclc.org/dsdl/svrl";

			// The query is lazy and is re-run by Count() and by the foreach, both times against
			// the static resultDocument filled by validateAgainstSchematron.
			IEnumerable<XElement> rules =
					from el in CDALetterValidator.resultDocument.Root.Elements(ns + "failed-assert")
					select el;

			string text = "";

			if (rules.Count() == 0)
			{
				TextRange textRange = new TextRange(
								rdbTextBox.Document.ContentEnd,
								rdbTextBox.Document.ContentEnd
				);

				text = "\nist nach dem Schematron valide\n";
				textRange.Text = text;
				logInformation(text);
				textRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Green);
				textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);

			}
			else
			{
				foreach (XElement rule in rules)
				{
					// The counter makes sure the red header is written only once, before the first
					// failure; it is reset after the loop.
					if (i < 1)
					{
						TextRange textRange = new TextRange(
							rdbTextBox.Document.ContentEnd,
							rdbTextBox.Document.ContentEnd
						);

						text = "\nist nach dem Schematron nicht valide, weil:";
						textRange.Text = text;
						logInformation(text);
						textRange.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Red);
						textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
						i++;
					}
					// Expects every failed-assert element to have an svrl:text child; its trimmed
					// value is the message that is shown and logged.
					string ruleText = rule.Element(ns + "text").Value.Trim();
					rdbTextBox.Document.Blocks.Add(new Paragraph(new Run(ruleText)));
					logInformation(ruleText);
				}
				// An empty paragraph separates this file's results from the next file's results.
				rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("\n")));
				i = 0;
			}
		}

		/// <summary>
		/// Thread-safe counterpart of writeSchematronResults, used by OnCreated. The fileName
		/// parameter is not read.
		/// </summary>
		private void WriteSchematronResult(string fileName)
		{
			string text = null;
			XNamespace ns = "http://purl.oclc.org/dsdl/svrl";

			IEnumerable<XElement> rules =
					from el in CDALetterValidator.resultDocument.Root.Elements(ns + "failed-assert")
					select el;


			if (rules.Count() == 0)
			{
				text = "\nist nach dem Schematron valide\n\n";
				// Copied into its own local because text is reassigned later, and the queued
				// lambda runs after that; capturing text would show whatever value it held by
				// then, such as the empty string set at the end.
				string validText = text;
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run(validText)
				{
					FontWeight = System.Windows.FontWeights.Bold,
					Foreground = System.Windows.Media.Brushes.Green
				}))));
				logInformation(text);
			}
			else if (rules.Count() != 0)
			{
				text = "\nist nach dem Schematron nicht valide, weil:";
				string headerText = text;

				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run(headerText)
				{
					FontWeight = System.Windows.FontWeights.Bold,
					Foreground = System.Windows.Media.Brushes.Red
				}))));
				logInformation(text);

				foreach (XElement rule in rules)
				{
					text = rule.Element(ns + "text").Value.Trim();
					string ruleText = text;
					rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Add(new Paragraph(new Run(ruleText)))));
					logInformation(text);
				}
			}
			text = "";
			// Stop1 was disabled when the report arrived; it is re-enabled only after all result
			// lines have been queued.
			rdbTextBox.Dispatcher.BeginInvoke(new Action(() => Stop1.IsEnabled = true));
		}

		///
		/// Writes informative text messages to the event log.
		///
		private void logInformation(string text)
		{
			// Every message goes both to the event log as Information and to the log file written
			// by Logging.
			Logging.eventLog(text, EventLogEntryType.Information);
			Logging.writeLog(text);
		}
		#endregion

		#region Data Processing
		/// <summary>
		/// Validates a whole folder
		/// </summary>
		private void validateFolder()
		{
			DirectoryInfo folder = new DirectoryInfo(ConfigSettings.Default.FilePath);
			// Only .xml files directly in the configured folder are found; subfolders are not
			// searched.
			FileInfo[] testfiles = folder.GetFiles("*.xml");
			foreach (FileInfo file in testfiles)
			{
				// Each file gets a new validator, so results from one file never carry over to the
				// next.
				validator = new CDALetterValidator(file.FullName);
				if (validator.isWellFormed()) //wenn befund wohlgeformt, führe die Validierung durch
				{
					rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Der Befund ---" + file.FullName + " ---")
					{
						FontWeight = System.Windows.FontWeights.Bold
					}));

					//Schema Validation
					validator.validateAgainstSchema();
					writeSchemaResults(file.FullName);

					//Schematron Validation
					validator.validateAgainstSchematron();
					writeSchematronResults(file.FullName);


				}
				else
				{
					// A malformed file is reported and skipped; the loop continues with the next
					// file.
					rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Das CDA Dokument ---" + file.FullName + "--- ist" +
						" nicht wohlgeformt - Somit konnte keine Validierung durchgeführt werden.\n\n")
					{ FontWeight = System.Windows.FontWeights.Bold, Foreground = System.Windows.Media.Brushes.Red }));
					Start.IsEnabled = true;
				}
			}
		}

		///
		/// Performs the validation after a file is created in the monitored directory.
		///
		private void OnCreated(object sender, FileSystemEventArgs e)
		{

			//deactivate Stop button
			rdbTextBox.Dispatcher.BeginInvoke(new Action(() => Stop1.IsEnabled = false));
			// Disposing the watcher on the first event means only one report is validated per
			// start; later files are ignored until Start is clicked again.
			watcher.Dispose();
			// Waits 300 ms before the new file is opened by the validator.
			System.Threading.Thread.Sleep(300);

			// Validation runs on the watcher's thread, not the UI thread.
			validator = new CDALetterValidator(e.FullPath);
			if (validator.isWellFormed()) //wenn befund wohlgeformt, führe die Validierung durch
			{
				System.Windows.Forms.MessageBoxEx.Show("Validation gestartet - Bitte warten...", "Info", 3000);
				//Schema Validation
				validator.validateAgainstSchema();
				// The schema header shows the full path, while the Schematron writer gets only the
				// file name.
				writeSchemaResult(e.FullPath);

				//Schematron Validation
				validator.validateAgainstSchematron();
				WriteSchematronResult(e.Name);
				// Start is re-enabled after the results have been queued, so it takes effect after
				// them.
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => Start.IsEnabled = true));
			}
			else
			{
				// Clears the output and shows only the malformed-document message, then re-enables
				// Start; Stop1 stays disabled after this branch.
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => rdbTextBox.Document.Blocks.Clear()));
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() =>
					rdbTextBox.Document.Blocks.Add(new Paragraph(new Run("Das CDA Dokument ist" +
						" nicht wohlgeformt - Somit konnte keine Validierung durchgeführt werden.")
					{
						FontWeight = System.Windows.FontWeights.Bold,
						Foreground = System.Windows.Media.Brushes.Red
					}))));
				rdbTextBox.Dispatcher.BeginInvoke(new Action(() => Start.IsEnabled = true));
			}



		}
		#endregion

	}
}
