// Stand-in for the point-of-sale host's plug-in SDK: the base control of a tender option that asks
// for an authorisation, and the amount box it holds.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace IBSPI
{
    public class ucTenderedGetAuthorisation : UserControl
    {
        public enum enumAuthorisationStatus
        {
            NotStarted,
            InProgress,
            Authorised,
            Failed
        }

        protected PictureBox PictureBox1 = new PictureBox { Name = "PictureBox1", Bounds = new Rectangle(5, 5, 100, 100), SizeMode = PictureBoxSizeMode.Zoom };
        protected DecimalTextBox txtTenderedAount = new DecimalTextBox { Name = "txtTenderedAount", Bounds = new Rectangle(115, 5, 150, 25), TextAlign = HorizontalAlignment.Right };
        private Button btnGetAuthorisation = new Button { Name = "btnGetAuthorisation", Text = "Get Authorisation", Bounds = new Rectangle(275, 5, 140, 25) };
        private Label lblStatus = new Label { Name = "lblStatus", Bounds = new Rectangle(115, 40, 300, 60) };
        private enumAuthorisationStatus _Status;

        public ucTenderedGetAuthorisation()
        {
            Size = new Size(420, 110);
            Controls.AddRange(new Control[] { PictureBox1, txtTenderedAount, btnGetAuthorisation, lblStatus });
            // The derived control waits on the terminal with Thread.Sleep, so it runs off the UI thread.
            btnGetAuthorisation.Click += (sender, e) => new Thread(OnGetAuthorisation) { IsBackground = true }.Start();
        }

        public enumAuthorisationStatus get_Status(string Message)
        {
            return _Status;
        }

        /// <summary>
        /// Shows Message, or else the status, and reports which host buttons fit the status.
        /// Callable from any thread.
        /// </summary>
        public void set_Status(string Message, enumAuthorisationStatus value)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                Invoke(new Action(() => set_Status(Message, value)));
                return;
            }
            _Status = value;
            lblStatus.Text = Message ?? value.ToString();
            // Painted and sent to the screen at once: the caller may go on to wait on this thread.
            lblStatus.Refresh();
            using (Graphics screen = lblStatus.CreateGraphics())
            {
                screen.Flush(System.Drawing.Drawing2D.FlushIntention.Sync);
            }
            btnGetAuthorisation.Enabled = value == enumAuthorisationStatus.NotStarted || value == enumAuthorisationStatus.Failed;
            RaiseButtonStatusEvent(value == enumAuthorisationStatus.Authorised, value != enumAuthorisationStatus.Authorised);
        }

        /// <summary>
        /// The host's Cancel.
        /// </summary>
        public void Cancel()
        {
            OnCancel();
        }

        protected override void OnLoad(EventArgs e)
        {
            set_Status(null, _Status);
            base.OnLoad(e);
        }

        protected virtual void RaiseButtonStatusEvent(bool DoneButtonEnabled, bool CancelButtonEnabled)
        {
        }

        protected virtual void OnGetAuthorisation()
        {
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnGetReversal()
        {
        }

        public virtual void TakeSnapshot()
        {
        }

        public virtual void ClearSnapshot()
        {
        }

        public virtual void RestoreSnapshot()
        {
        }
    }

    /// <summary>
    /// An amount box. DecimalAccuracyCode is "least,most" decimal places: on leaving the box the
    /// amount is rounded to the most and shown with at least the least.
    /// </summary>
    public class DecimalTextBox : TextBox
    {
        public string DecimalAccuracyCode { get; set; }

        protected override void OnLeave(EventArgs e)
        {
            decimal value;
            if (DecimalAccuracyCode != null && decimal.TryParse(Text, out value))
            {
                string[] places = DecimalAccuracyCode.Split(',');
                int least = int.Parse(places[0]);
                int most = int.Parse(places[1]);
                Text = Math.Round(value, most).ToString("0." + new string('0', least) + new string('#', most - least));
            }
            base.OnLeave(e);
        }
    }
}
