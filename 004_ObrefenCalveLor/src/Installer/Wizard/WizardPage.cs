using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// One page of a wizard sheet. The sheet raises SetActive when the page is shown, WizardNext,
    /// WizardBack, WizardFinish, WizardButton1 and WizardButton2 when its buttons are pressed, and
    /// QueryCancel when the wizard is to be cancelled; setting Cancel in any of them keeps the
    /// wizard where it is. The methods below act on the sheet and may be called from a worker
    /// thread; those that change the buttons act only while this page is the one shown.
    /// </summary>
    public class WizardPage : UserControl
    {
        /// <summary>
        /// Raised each time the page is shown.
        /// </summary>
        public event CancelEventHandler SetActive;

        /// <summary>
        /// Raised when the wizard is to be cancelled while this page is shown; Cancel refuses.
        /// </summary>
        public event CancelEventHandler QueryCancel;

        /// <summary>
        /// Raised when Finish is pressed on this page; Cancel keeps the sheet open.
        /// </summary>
        public event CancelEventHandler WizardFinish;

        /// <summary>
        /// Raised when Next is pressed on this page; Cancel stays on the page.
        /// </summary>
        public event EventHandler<WizardPageEventArgs> WizardNext;

        /// <summary>
        /// Raised when Back is pressed on this page; Cancel stays on the page.
        /// </summary>
        public event EventHandler<WizardPageEventArgs> WizardBack;

        /// <summary>
        /// Raised when the page's first own button (Button4) is pressed.
        /// </summary>
        public event EventHandler<WizardPageEventArgs> WizardButton1;

        /// <summary>
        /// Raised when the page's second own button (Button5) is pressed.
        /// </summary>
        public event EventHandler<WizardPageEventArgs> WizardButton2;

        /// <summary>
        /// Raised when the operator asks for developer mode (Ctrl+Shift+D on the sheet).
        /// </summary>
        public event EventHandler<WizardEnableEventArgs> EnableDeveloperMode;

        /// <summary>
        /// Gets the button pressed last on the sheet, by the user or by a page.
        /// </summary>
        public WizardButtons LastButtonPressed
        {
            get { return Sheet.LastButtonPressed; }
        }

        /// <summary>
        /// Gets or sets the sheet the page belongs to; set when the page is added.
        /// </summary>
        internal WizardSheet Sheet { get; set; }

        /// <summary>
        /// Raises QueryCancel: asks the page whether the wizard may be cancelled.
        /// </summary>
        /// <param name="e">Cancel arguments; Cancel set means the wizard goes on.</param>
        public void OnQueryCancel(CancelEventArgs e)
        {
            if (QueryCancel != null)
            {
                QueryCancel(this, e);
            }
        }

        /// <summary>
        /// Shows the buttons named, enabled, and hides the others.
        /// </summary>
        /// <param name="buttons">The buttons to show, combined with |.</param>
        public void SetWizardButtons(WizardButtons buttons)
        {
            WhileActive(() => Sheet.SetWizardButtons(buttons));
        }

        /// <summary>
        /// Enables or disables all the buttons shown.
        /// </summary>
        /// <param name="enable">True to enable.</param>
        public void EnableAllWizardButtons(bool enable)
        {
            WhileActive(() => Sheet.EnableAllWizardButtons(enable));
        }

        /// <summary>
        /// Enables or disables one button.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="enable">True to enable.</param>
        public void EnableWizardButton(WizardButtons button, bool enable)
        {
            WhileActive(() => Sheet.GetButton(button).Enabled = enable);
        }

        /// <summary>
        /// Sets the text of one button.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="label">The new text.</param>
        public void SetWizardButtonLabel(WizardButtons button, string label)
        {
            WhileActive(() => Sheet.GetButton(button).Text = label);
        }

        /// <summary>
        /// Presses a button as the user would, whether or not it is shown or enabled.
        /// </summary>
        /// <param name="button">The button to press.</param>
        public void PressButton(WizardButtons button)
        {
            WhileActive(() => Sheet.PressButton(button));
        }

        /// <summary>
        /// Shows the first page of the sheet with the given Name.
        /// </summary>
        /// <param name="pageName">The Name of the page, e.g. "Finish".</param>
        public void SetActivePage(string pageName)
        {
            OnSheet(() => Sheet.SetActivePage(pageName));
        }

        /// <summary>
        /// Adds a page at the end of the sheet.
        /// </summary>
        /// <param name="pageToAdd">The page to add.</param>
        public void AddSingleWizardPage(WizardPage pageToAdd)
        {
            Sheet.AddSingleWizardPage(pageToAdd);
        }

        /// <summary>
        /// Asks the sheet to add the pages that follow.
        /// </summary>
        public void AddWizardPages()
        {
            Sheet.AddWizardPages();
        }

        /// <summary>
        /// Keeps the sheet above other windows, or stops doing so.
        /// </summary>
        /// <param name="topmost">True to keep the sheet on top.</param>
        public void SetTopmostWindow(bool topmost)
        {
            OnSheet(() => Sheet.TopMost = topmost);
        }

        /// <summary>
        /// Sets the title of the sheet.
        /// </summary>
        /// <param name="title">The title.</param>
        public void SetWindowTitle(string title)
        {
            OnSheet(() => Sheet.Text = title);
        }

        /// <summary>
        /// Shows a message box owned by the sheet.
        /// </summary>
        /// <param name="text">The message.</param>
        /// <param name="caption">The title of the box.</param>
        /// <param name="buttons">The buttons of the box.</param>
        /// <param name="icon">The icon of the box.</param>
        /// <returns>The button the user chose.</returns>
        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            OnSheet(() => result = MessageBox.Show(Sheet, text, caption, buttons, icon));
            return result;
        }

        /// <summary>
        /// Raises SetActive.
        /// </summary>
        internal void RaiseSetActive()
        {
            Raise(SetActive, new CancelEventArgs());
        }

        /// <summary>
        /// Raises WizardFinish.
        /// </summary>
        /// <param name="e">Cancel arguments.</param>
        internal void RaiseWizardFinish(CancelEventArgs e)
        {
            Raise(WizardFinish, e);
        }

        /// <summary>
        /// Raises WizardNext.
        /// </summary>
        /// <param name="e">Cancel arguments.</param>
        internal void RaiseWizardNext(WizardPageEventArgs e)
        {
            Raise(WizardNext, e);
        }

        /// <summary>
        /// Raises WizardBack.
        /// </summary>
        /// <param name="e">Cancel arguments.</param>
        internal void RaiseWizardBack(WizardPageEventArgs e)
        {
            Raise(WizardBack, e);
        }

        /// <summary>
        /// Raises WizardButton1.
        /// </summary>
        /// <param name="e">Cancel arguments.</param>
        internal void RaiseWizardButton1(WizardPageEventArgs e)
        {
            Raise(WizardButton1, e);
        }

        /// <summary>
        /// Raises WizardButton2.
        /// </summary>
        /// <param name="e">Cancel arguments.</param>
        internal void RaiseWizardButton2(WizardPageEventArgs e)
        {
            Raise(WizardButton2, e);
        }

        /// <summary>
        /// Raises EnableDeveloperMode.
        /// </summary>
        internal void RaiseEnableDeveloperMode()
        {
            Raise(EnableDeveloperMode, new WizardEnableEventArgs());
        }

        private void Raise(CancelEventHandler handler, CancelEventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Runs an action on the sheet's thread.
        /// </summary>
        private void OnSheet(Action action)
        {
            if (Sheet.InvokeRequired)
            {
                Sheet.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Runs an action on the sheet's thread if this page is the one shown; a page that has
        /// already moved the wizard elsewhere no longer changes its buttons.
        /// </summary>
        private void WhileActive(Action action)
        {
            OnSheet(() =>
            {
                if (Sheet.ActivePage == this)
                {
                    action();
                }
            });
        }
    }
}
