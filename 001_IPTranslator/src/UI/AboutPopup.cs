/*
 * Builds a small fixed-size dialog that shows the product name and the version of the assembly
 * holding this class, closed with an OK button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IPTranslator.UI
{
    /// <summary>
    /// Shows the product's name and version.
    /// </summary>
    public class AboutPopup : Form
    {
        public AboutPopup()
        {
            Text = "About IP.Translator 2";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(320, 120);

            // The version is read at run time from this assembly's metadata.
            var label = new Label
            {
                Text = $"{Client.UI.AzureAD.AzureADAuth.ProductName}\r\nVersion {typeof(AboutPopup).Assembly.GetName().Version}",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            // DialogResult.OK closes a modally shown form when the button is clicked; as
            // AcceptButton, it also answers Enter.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // Docking is laid out from the last added control back, so the bottom-docked button
            // takes its strip first and the label fills the rest.
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
