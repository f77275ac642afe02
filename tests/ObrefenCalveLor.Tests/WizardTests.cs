/*
 * Drives the wizard framework with a small page type that counts activations and can refuse Next
 * or Cancel. Each test builds and shows a sheet from the given pages, acts through the page's own
 * methods, then checks the sheet's active page, visibility and buttons.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Wizard;
using Xunit;

namespace Obrefen.CalveLor.Tests
{
    /// <summary>
    /// The wizard framework (InstallerWizard.dll) with pages of its own kinds.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// Shown counts SetActive events, and RefuseNext and RefuseCancel are copied into each
        /// event's Cancel flag, so setting either to true vetoes that move.
        /// </summary>
        private class Page : WizardBannerPage
        {
            public int Shown;
            public bool RefuseNext;
            public bool RefuseCancel;

            public Page(string name)
            {
                Name = name;
                SetActive += (s, e) => Shown++;
                WizardNext += (s, e) => e.Cancel = RefuseNext;
                QueryCancel += (s, e) => e.Cancel = RefuseCancel;
            }
        }

        /// <summary>
        /// Pages are added in order before Show, and once the sheet is shown the first page is
        /// active, as the first test asserts.
        /// </summary>
        private static WizardSheet Sheet(params WizardPage[] pages)
        {
            var sheet = new WizardSheet();
            foreach (var page in pages)
            {
                sheet.Pages.Add(page);
            }

            sheet.Show();
            return sheet;
        }

        [Fact]
        public void NextBackAndSetActivePageMoveThroughThePagesAndRaiseSetActive()
        {
            Page one = new Page("One"), two = new Page("Two"), last = new Page("Finish");
            using (var sheet = Sheet(one, two, last))
            {
                Assert.Same(one, sheet.ActivePage);
                one.PressButton(WizardButtons.Next);
                Assert.Same(two, sheet.ActivePage);
                two.PressButton(WizardButtons.Back);
                Assert.Same(one, sheet.ActivePage);
                Assert.Equal(WizardButtons.Back, one.LastButtonPressed);
                one.SetActivePage("Finish");
                Assert.Same(last, sheet.ActivePage);
                // One is activated on Show and again after Back, giving 2; Two is activated once
                // after Next; Finish is activated once by SetActivePage with its name.
                Assert.Equal(new[] { 2, 1, 1 }, new[] { one.Shown, two.Shown, last.Shown });
                Assert.True(last.Visible && !one.Visible);
            }
        }

        [Fact]
        public void APageThatCancelsNextOrCancelKeepsTheWizardWhereItIs()
        {
            Page one = new Page("One") { RefuseNext = true, RefuseCancel = true }, two = new Page("Two");
            using (var sheet = Sheet(one, two))
            {
                // The page vetoes both presses, so the sheet neither moves to Two nor hides.
                one.PressButton(WizardButtons.Next);
                one.PressButton(WizardButtons.Cancel);
                Assert.Same(one, sheet.ActivePage);
                Assert.True(sheet.Visible);

                one.RefuseCancel = false;
                one.PressButton(WizardButtons.Cancel);
                Assert.False(sheet.Visible);
            }
        }

        [Fact]
        public void ButtonsFollowThePageAndWorkersReachTheSheetThroughInvoke()
        {
            var page = new Page("One");
            using (var sheet = Sheet(page))
            {
                // Back with DisabledFinish enables Back, hides Next and leaves Finish disabled;
                // Cancel is disabled too.
                page.SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledFinish);
                Assert.True(sheet.BackButton.Enabled);
                Assert.False(sheet.NextButton.Visible || sheet.FinishButton.Enabled || sheet.CancelButton.Enabled);
                page.EnableWizardButton(WizardButtons.DisabledFinish, true);
                Assert.True(sheet.FinishButton.Enabled);

                // SetWindowTitle runs on a pool thread and reaches the sheet through Invoke, which
                // waits for the UI thread; pumping messages here lets that call run, and just
                // waiting on the task could block both threads.
                Task worker = Task.Run(() => page.SetWindowTitle("From worker"));
                while (!worker.IsCompleted)
                {
                    Application.DoEvents();
                }

                Assert.Equal("From worker", sheet.Text);
            }
        }
    }
}
