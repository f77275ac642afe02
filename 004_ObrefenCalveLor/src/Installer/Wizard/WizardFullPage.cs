using System.Drawing;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// A wizard page without a banner, for the first and last pages; a coloured band runs down its
    /// left side and the page's own controls sit to the right of it.
    /// </summary>
    public class WizardFullPage : WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardFullPage"/> class.
        /// </summary>
        public WizardFullPage()
        {
            Controls.Add(new Panel { Dock = DockStyle.Left, Width = 150, BackColor = Color.SteelBlue });
        }
    }
}
