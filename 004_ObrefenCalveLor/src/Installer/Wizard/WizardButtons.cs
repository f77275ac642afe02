using System;
using System.ComponentModel;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// The buttons along the bottom of a wizard sheet. Values combine with | to name a set of
    /// buttons, as in SetWizardButtons(WizardButtons.Back | WizardButtons.Next).
    /// </summary>
    [Flags]
    public enum WizardButtons
    {
        /// <summary>
        /// Goes to the previous page.
        /// </summary>
        Back = 1,

        /// <summary>
        /// Goes to the next page; on the last page it finishes the wizard.
        /// </summary>
        Next = 2,

        /// <summary>
        /// Finishes the wizard and closes the sheet.
        /// </summary>
        Finish = 4,

        /// <summary>
        /// The Finish button shown disabled; enabling it enables the Finish button.
        /// </summary>
        DisabledFinish = 8,

        /// <summary>
        /// Asks the active page whether the wizard may be cancelled.
        /// </summary>
        Cancel = 16,

        /// <summary>
        /// Asks for help on the sheet.
        /// </summary>
        Help = 32,

        /// <summary>
        /// Stops the work in progress; asks the active page like Cancel.
        /// </summary>
        Abort = 64,

        /// <summary>
        /// The page's first own button; pressing it raises the page's WizardButton1 event.
        /// </summary>
        Button4 = 128,

        /// <summary>
        /// The page's second own button; pressing it raises the page's WizardButton2 event.
        /// </summary>
        Button5 = 256,

        /// <summary>
        /// Both of the page's own buttons (on the licence agreement page: Print and Agree).
        /// </summary>
        Print = Button4 | Button5
    }

    /// <summary>
    /// Data for the WizardNext, WizardBack, WizardButton1 and WizardButton2 events of a wizard page.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// Data for the EnableDeveloperMode event of a wizard page.
    /// </summary>
    public class WizardEnableEventArgs : EventArgs
    {
    }
}
