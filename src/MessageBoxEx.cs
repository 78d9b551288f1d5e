namespace System.Windows.Forms
{
    /// <summary>
    /// Informationsfenster, das sich nach einer Wartezeit selbst schließt
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows the text in a box with the caption. The box closes itself after timeout
        /// milliseconds, or earlier when the user confirms it. The box runs its own message loop,
        /// so it can be shown from any thread.
        /// </summary>
        public static void Show(string text, string caption, int timeout)
        {
            using (Form box = new Form())
            using (Timer timer = new Timer())
            {
                box.Text = caption;
                box.FormBorderStyle = FormBorderStyle.FixedDialog;
                box.StartPosition = FormStartPosition.CenterScreen;
                box.MinimizeBox = false;
                box.MaximizeBox = false;
                box.TopMost = true;
                box.AutoSize = true;
                box.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
                panel.Controls.Add(new Label { Text = text, AutoSize = true, Margin = new Padding(3, 3, 3, 12) });
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                panel.Controls.Add(ok);
                box.Controls.Add(panel);
                box.AcceptButton = ok;

                timer.Interval = timeout;
                timer.Tick += (sender, e) => box.Close();
                timer.Start();
                box.ShowDialog();
            }
        }
    }
}
