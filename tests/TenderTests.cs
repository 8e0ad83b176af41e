/*
 * Tests for the tender control as shown in a form. Payments run through a file exchange in a fresh
 * temporary folder: the control writes POS1.Request, and each test plays the terminal by renaming
 * the file to .Executed or .Aborted, deleting it, or leaving it. xUnit builds a new instance per
 * test, so each test gets its own folder, form and trace log, and Dispose releases them. Open must
 * run first, since Find, StatusText and Pay all read the control it sets.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IBSPI;
using J2;
using Xunit;
using Status = IBSPI.ucTenderedGetAuthorisation.enumAuthorisationStatus;

namespace WelneNor.Tests
{
    /// <summary>
    /// The tender control as the host shows it, paying in a temporary working directory where each
    /// test moves POS1.Request on as the terminal program would.
    /// </summary>
    public class TenderTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test, deleted with its contents in Dispose.
        /// </summary>
        private readonly DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        private readonly Form form = new Form();
        /// <summary>
        /// Collects Trace output so a test can check what the control logged.
        /// </summary>
        private readonly StringWriter log = new StringWriter();
        private readonly TraceListener listener;
        private ucSolnetoTendered control;
        /// <summary>
        /// The last Done/Cancel state reported by the control's SetButtonStatus.
        /// </summary>
        private (bool Done, bool Cancel) buttons;

        public TenderTests()
        {
            listener = new TextWriterTraceListener(log);
            // Trace.Listeners is process-wide, so Dispose must remove this listener or later tests
            // would keep writing into this log.
            Trace.Listeners.Add(listener);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(listener);
            form.Dispose();
            dir.Delete(true);
        }

        private ucSolnetoTendered Open(string workingDirectory)
        {
            Project_Public.oApp = new object();
            var settings = new clsPluginSettings { POSID = "POS1", ShopID = "SHOP1", MerchantID = "M1", WorkingDirectory = workingDirectory };
            // The settings reach the plug-in as the stored value it reads through GetValue.
            control = (ucSolnetoTendered)PluginTests.NewPlugin(settings.SerializeToXML()).NewTenderedUserControl();
            control.SetButtonStatus += (sender, e) => buttons = (e.DoneButtonEnabled, e.CancelButtonEnabled);
            form.Controls.Add(control);
            // Showing the form creates the control's handle, so messages pumped by WaitFor reach
            // it.
            form.Show();
            return control;
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested children by name. Single fails unless exactly one control has that
            // name.
            return (T)control.Controls.Find(name, true).Single();
        }

        private string StatusText => Find<Label>("lblStatus").Text;

        /// <summary>
        /// Polls every 20 ms, running tick and then pumping the message loop with DoEvents, because
        /// the test thread is also the form's UI thread. The test fails once 30 seconds pass. done
        /// is checked before the first tick.
        /// </summary>
        private static void WaitFor(Func<bool> done, Action tick = null)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
                tick?.Invoke();
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Types the amount, asks for authorisation and, until done, hands the request file to
        /// terminal whenever it is there.
        /// </summary>
        private void Pay(string amount, Action<string> terminal, Func<bool> done)
        {
            Find<TextBox>("txtTenderedAount").Text = amount;
            Find<Button>("btnGetAuthorisation").PerformClick();
            // The request name comes from the POSID "POS1" set in Open.
            string request = Path.Combine(dir.FullName, "POS1.Request");
            WaitFor(done, () =>
            {
                // terminal is called on every poll while the file exists. It must move or delete
                // the file to act only once; otherwise it is called again every 20 ms.
                if (File.Exists(request))
                    terminal(request);
            });
        }

        [Fact]
        public void OpeningShowsTheLogoAndAmountBox()
        {
            Open(dir.FullName);
            Assert.Equal(new Size(100, 100), Find<PictureBox>("PictureBox1").Image.Size);
            // When the control opens, Done is disabled and Cancel is enabled.
            Assert.Equal((false, true), buttons);
            var amount = Find<DecimalTextBox>("txtTenderedAount");
            Assert.Equal(("0.01", "2,2"), (amount.Text, amount.DecimalAccuracyCode));
        }

        [Fact]
        public void ExecutedPaymentIsAuthorisedTenderedAndPrinted()
        {
            var c = Open(dir.FullName);
            var events = new System.Collections.Generic.List<string>();
            c.PropertyChanged += (sender, e) => events.Add(e.PropertyName);
            c.TenderedAmountChanged += (sender, e) => events.Add("TenderedAmountChanged");
            string request = null;
            Pay("12.34", path =>
            {
                request = File.ReadAllText(path);
                File.Move(path, Path.ChangeExtension(path, ".Executed"));
            }, () => c.get_Status(null) == Status.Authorised);

            // The request holds one key=value line per field, joined by Environment.NewLine.
            // UserId takes the MerchantID value M1.
            Assert.Equal(new[] { "UserId=M1", "Amount=12.34", "MerchantId=M1", "ShopId=SHOP1", "POSId=POS1" }, request.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            // PropertyChanged for TenderedAmount fires once, before TenderedAmountChanged.
            Assert.Equal(new[] { "TenderedAmount", "TenderedAmountChanged" }, events);
            // Once authorised, the control is locked, Done is enabled and Cancel is disabled.
            Assert.Equal((12.34m, true, true, false), (c.TenderedAmount, c.IsLocked, buttons.Done, buttons.Cancel));
            Assert.Equal("Solneto                      :     12.34", c.SlipPrinterTenderedText(40));
            var line = Assert.Single(c.GetTenderedPaymentBreakdownList());
            // An authorised payment gives exactly one breakdown line, typed Cheque.
            Assert.Equal((12.34m, TenderedPaymentBreakdown.enumPaymentType.Cheque, "Solneto", "Solneto"), (line.PaymentAmount, line.PaymentType, line.PaymentSubType, line.PaymentDescription));
        }

        [Theory]
        [InlineData("12.34", true, ".Aborted", "Aborted!")]
        [InlineData("12.34", true, "", "Cancelled by operator!")]
        [InlineData("12.34", true, null, "Solneto 'Lookout' software not running!")]
        [InlineData("0", true, null, "Invalid amount!")]
        [InlineData("12.34", false, null, "Solneto Working Directory is not set!")]
        public void FailedPaymentShowsWhyAndStartsAgain(string amount, bool workingDirectorySet, string terminalMovesTo, string message)
        {
            var c = Open(workingDirectorySet ? dir.FullName : null);
            Pay(amount, path =>
            {
                if (terminalMovesTo == "")
                    File.Delete(path);
                else if (terminalMovesTo != null)
                    File.Move(path, Path.ChangeExtension(path, terminalMovesTo));
            }, () => StatusText == message);

            // After showing the reason, the status returns to NotStarted. The amount is back to 0,
            // the control is unlocked, and the folder is empty again, including the request left
            // behind in the not-running case.
            WaitFor(() => StatusText == Status.NotStarted.ToString());
            Assert.Equal((0m, false), (c.TenderedAmount, c.IsLocked));
            Assert.Empty(dir.GetFiles());
        }

        [Fact]
        public void CancelClearsFinishedFilesButNotOneStillProcessing()
        {
            var c = Open(dir.FullName);
            foreach (var name in new[] { "POS1.Executed", "POS1.Aborted", "POS2.Request" })
                File.WriteAllText(Path.Combine(dir.FullName, name), "");
            // Cancel deletes this POS's finished files but leaves POS2's request alone.
            c.Cancel();
            Assert.Equal(new[] { "POS2.Request" }, dir.GetFiles().Select(f => f.Name));

            File.WriteAllText(Path.Combine(dir.FullName, "POS1.Processing"), "");
            // A POS1.Processing file survives Cancel. The control logs that it is still
            // processing, and the status stays NotStarted.
            c.Cancel();
            Assert.Contains($"Solneto is still processing.{Environment.NewLine}Status: Processing", log.ToString());
            Assert.True(File.Exists(Path.Combine(dir.FullName, "POS1.Processing")));
            Assert.Equal(Status.NotStarted.ToString(), StatusText);
        }
    }
}
