/*
 * Takes a point-of-sale payment by exchanging files with an external Solneto program in a shared
 * working directory. OnGetAuthorisation checks the typed amount and clears leftover files through
 * CleanDirectory. It then writes a POSID.Request file and polls the directory, reading the payment
 * state from the extensions of the files named after the POS id. An Executed file means success:
 * the amount becomes TenderedAmount and the control locks. Aborted, a vanished file, an unclaimed
 * request or the five-minute limit mean failure. OnCancel stops a running poll by deleting the
 * files that poll watches, and settings come once from the plugin host and are then cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using IBSPI;
using J2;
using J2.J2Errors;
using J2.J2Logs;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;

namespace WelneNor
{
    /// <summary>
    /// Control for one tender option: its properties give the host the option's defaults and
    /// currency data, and changes go out through the three events below.
    /// </summary>
    [DesignerGenerated()]
    [Bindable(true)]
    public class ucSolnetoTendered : ucTenderedGetAuthorisation, INotifyPropertyChanged, ITenderedOptionControl
    {
        private IContainer components;

        public event ITenderedOptionControl.TenderedAmountChangedEventHandler TenderedAmountChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event ITenderedOptionControl.SetButtonStatusEventHandler SetButtonStatus;

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
        }

        private Int16 _DecimalPlaces;
        public Int16 DecimalPlaces
        {
            get
            {
                return _DecimalPlaces;
            }
            set
            {
                _DecimalPlaces = value;
            }
        }

        private string FormatString
        {
            get
            {
                // Builds the number format from DecimalPlaces; for example, 2 inserts two zeros
                // after the dot to give "#,##0.00", while 0 or less gives "#,##0" with no decimal
                // part.
                return string.Format("#,##0{0}", DecimalPlaces <= 0 ? (object)"" : new StringBuilder(".").Insert(1, "0", DecimalPlaces));
            }
        }

        private clsPluginSettings _Settings;
        private clsPluginSettings Settings
        {
            get
            {
                // Settings are asked of the host by raising a "General" setting action on
                // TenderedOption, which must be both a PI and an iJ2BasePI for the casts to work.
                if (_Settings is null)
                {
                    var TheEvent = new J2BasePI.PluginSettingsEventArgs
                    {
                        SettingAction = default(J2BasePI.PluginSettingsEventArgs.enumSettingAction),
                        Plugin = (J2BasePI.iJ2BasePI)TenderedOption,
                        SettingName = "General"
                    };
                    ((PI)TenderedOption).RaiseSettingAction(ref TheEvent);
                    // Only a non-null reply is deserialized and cached, so while the host returns
                    // nothing, every later access asks again.
                    if (TheEvent.SettingValue != null)
                        _Settings = clsPluginSettings.DeserializeFromXML(TheEvent.SettingValue);
                }
                return _Settings;
            }
        }

        private bool _IsNew;
        public bool IsNew
        {
            get
            {
                return _IsNew;
            }
            set
            {
                _IsNew = value;
            }
        }

        private ITenderedOption _oTenderedOption;
        public ITenderedOption TenderedOption
        {
            get
            {
                return _oTenderedOption;
            }
            set
            {
                _oTenderedOption = value;
            }
        }  

        private bool _IsLocked;
        public bool IsLocked
        {
            get
            {
                return _IsLocked;
            }
            set
            {
                _IsLocked = value;
            }
        }

        private string _Description;
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        private TenderedPaymentBreakdown.enumPaymentType _PaymentType;
        public TenderedPaymentBreakdown.enumPaymentType PaymentType
        {
            get
            {
                return _PaymentType;
            }
            set
            {
                _PaymentType = value;
            }
        }

        private bool _EditableTenderedAmount;
        public bool EditableTenderedAmount
        {
            get
            {
                return _EditableTenderedAmount;
            }
            set
            {
                _EditableTenderedAmount = value;
            }
        }

        private string _CurrencyCode;
        public string CurrencyCode
        {
            get
            {
                return _CurrencyCode;
            }
            set
            {
                _CurrencyCode = value;
            }
        }

        private string _CurrencySDSign;
        public string CurrencySDSign
        {
            get
            {
                return _CurrencySDSign;
            }
            set
            {
                _CurrencySDSign = value;
            }
        }

        private string _CurrencySign;
        public string CurrencySign
        {
            get
            {
                return _CurrencySign;
            }
            set
            {
                _CurrencySign = value;
            }
        }

        private decimal _ExchangeRate;
        public decimal ExchangeRate
        {
            get
            {
                return _ExchangeRate;
            }
            set
            {
                _ExchangeRate = value;
            }
        }

        private bool _Returns;
        public bool Returns
        {
            get
            {
                return _Returns;
            }
            set
            {
                _Returns = value;
            }
        }

        private decimal _ShortAmount;
        public decimal ShortAmount
        {
            get
            {
                return _ShortAmount;
            }
            set
            {
                _ShortAmount = value;
            }
        }

        private decimal _TenderedAmount;
        public decimal TenderedAmount
        {
            get
            {
                return _TenderedAmount;
            }
            set
            {
                // Events fire only when the value really changes, so setting the same amount twice
                // raises nothing.
                if (TenderedAmount != value)
                {
                    _TenderedAmount = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TenderedAmount"));
                    TenderedAmountChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private TenderedButtonStatusEventArgs _TenderedButtonStatusEventArgs;

        public ucSolnetoTendered()
        {
            this.Load += ucSolnetoTendered_Load;

            DecimalPlaces = 2;
            _Settings = null;

            IsNew = true;
            TenderedOption = null;
            IsLocked = false;
            Description = "Solneto";
            PaymentType = TenderedPaymentBreakdown.enumPaymentType.Cheque;
            EditableTenderedAmount = false;
            CurrencyCode = "???";
            CurrencySDSign = "?";
            CurrencySign = "?";
            ExchangeRate = 1.0m;
            Returns = false;
            _ShortAmount = 0.00m;
            _TenderedAmount = 0.00m;

            // One args object is shared by both RaiseButtonStatusEvent overloads, so the
            // parameterless overload resends whatever flags were stored last.
            _TenderedButtonStatusEventArgs = new TenderedButtonStatusEventArgs();

            // InitializeComponent is empty here; txtTenderedAount and PictureBox1 are used below
            // without being created in this class.
            InitializeComponent();

            // With the default of two places this gives "2,2"; it is computed once here, so later
            // changes to DecimalPlaces do not reach the text box.
            this.txtTenderedAount.DecimalAccuracyCode = string.Format("{0},{1}", DecimalPlaces, DecimalPlaces);
            this.txtTenderedAount.Text = Conversions.ToString(0.01);
        }

        public string SlipPrinterTenderedText(int PrinterCharactersPerLine)
        {
            // The description is left-aligned in the line width minus eleven, followed by a colon
            // and a ten-character right-aligned amount; for 40 characters the format is
            // "{0,-29}:{1,10}", which fills 40 characters when both parts fit.
            return string.Format("{0,-" + ((PrinterCharactersPerLine - 10) - 1) + "}:{1,10}", Description, TenderedAmount.ToString(this.FormatString));
        }

        public List<TenderedPaymentBreakdown> GetTenderedPaymentBreakdownList()
        {
            List<TenderedPaymentBreakdown> TenderedPaymentBreakdownList = new List<TenderedPaymentBreakdown>();
            // Always a single entry, whose subtype and description are both the option's
            // Description.
            TenderedPaymentBreakdownList.Add(new TenderedPaymentBreakdown
            {
                PaymentAmount = TenderedAmount,
                PaymentType = PaymentType,
                PaymentSubType = Description,
                PaymentExtraData = "",
                PaymentDescription = Description
            });
            return TenderedPaymentBreakdownList;
        }

        public void RaiseButtonStatusEvent()
        {
            SetButtonStatus?.Invoke(this, _TenderedButtonStatusEventArgs);
        }

        protected override void RaiseButtonStatusEvent(bool DoneButtonEnabled, bool CancelButtonEnabled)
        {
            // Stores the flags in the shared args before raising, so a later parameterless call
            // repeats them.
            _TenderedButtonStatusEventArgs.DoneButtonEnabled = DoneButtonEnabled;
            _TenderedButtonStatusEventArgs.CancelButtonEnabled = CancelButtonEnabled;
            RaiseButtonStatusEvent();
        }

        /// <summary>
        /// Seconds: K_Timeout caps the whole poll at 300 seconds, and K_SolnetoLookout_Timeout is
        /// the limit for a request file that stays unclaimed.
        /// </summary>
        private const int K_Timeout = 5 * 60; // 5 MIN
        private const int K_SolnetoLookout_Timeout = 4; // 4s
        private void CleanDirectory()
        {
            // Empty working directory is rejected before any file work; the directory is created
            // if it is missing.
            if (string.IsNullOrEmpty(Settings.WorkingDirectory))
                throw new myAppException("Solneto Working Directory is not set!");

            Settings.WorkingDirectory.ToDirectoryInfo().MakeSureDirectoryExists();
            // Only files named after this POS id are touched, so other terminals sharing the
            // directory are left alone.
            var FilesList = Settings.WorkingDirectory.ToDirectoryInfo().GetFiles($"{Settings.POSID}.*");
            foreach (var f in FilesList)
            {
                switch (f.Extension.ToUpper())
                {
                    case ".REQUEST":
                    case ".EXECUTED":
                    case ".ABORTED":
                        {
                            f.Delete();
                            break;
                        }

                    // Any other extension means Solneto holds the exchange in an intermediate
                    // state, so the method throws with that extension as the status; files listed
                    // before it may already have been deleted.
                    default:
                        {
                            throw new myAppException($"Solneto is still processing.{Environment.NewLine}Status: {f.Extension.Substring(1)}");
                        }
                }
            }
        }

        protected override void OnCancel()
        {
            try
            {
                // Deleting the request file makes the polling loop in OnGetAuthorisation find no
                // files and fail with "Cancelled by operator!".
                CleanDirectory();
            }
            catch (Exception ex)
            {
                // Shows the error for three seconds, then clears the message while keeping the
                // current authorisation status.
                set_Status(ex.Message, get_Status(null));
                EventLog Log = null;
                modLog.LogError(ref ex, ref Log, 0);
                Thread.Sleep(3000);
                set_Status(null, get_Status(null));
            }
        }

        protected override void OnGetAuthorisation()
        {
            bool FailureShown = false;
            try
            {
                decimal Amount;
                // The text box is read and changed only through Invoke; unparsable text counts as
                // zero and is rejected with the next check.
                if (!decimal.TryParse((string)this.txtTenderedAount.Invoke(new Func<string>(() => txtTenderedAount.Text)), out Amount)) Amount = 0.0m;
                if (Amount <= 0.0m) throw new myAppException("Invalid amount!");

                DirectoryInfo d = Settings.WorkingDirectory.ToDirectoryInfo();

                set_Status(null, enumAuthorisationStatus.InProgress);
                this.txtTenderedAount.Invoke(new Action(() =>
                {
                    txtTenderedAount.Enabled = false;
                }));

                // Amount is written with the current culture's formatting; for example, 12.5 typed
                // becomes "Amount=12.5" where the decimal separator is a dot.
                string request = $"UserId={Settings.MerchantID}{Environment.NewLine}" +
                                $"Amount={Amount}{Environment.NewLine}" +
                                $"MerchantId={Settings.MerchantID}{Environment.NewLine}" +
                                $"ShopId={Settings.ShopID}{Environment.NewLine}" +
                                $"POSId={Settings.POSID}"
                                ;
                // Cleaning must come before writing, so a stale Executed or Aborted file cannot be
                // read as the answer to this request.
                CleanDirectory();
                File.WriteAllText(d.CombineFile($"{Settings.POSID}.Request").FullName, request);

                string Status = "";
                bool Executed = false;
                var T = Stopwatch.StartNew();
                // Polls every 100 ms; the status is the extensions of all matching files joined by
                // ", ", so two files such as "Request, Executed" match no case and the loop keeps
                // waiting.
                while (!Executed && T.Elapsed.TotalSeconds <= K_Timeout)
                {
                    Thread.Sleep(100);
                    var FilesList = d.GetFiles($"{Settings.POSID}.*");
                    Status = string.Join(", ", FilesList.Select(f => f.Extension.Substring(1)).ToArray());
                    // No file at all means the request was removed, as OnCancel does.
                    if (Status.IsNullOrEmpty())
                        throw new myAppException("Cancelled by operator!");
                    set_Status(Status, enumAuthorisationStatus.InProgress);
                    switch (Status.ToUpperInvariant())
                    {
                        case "EXECUTED":
                            {
                                // The listing is read again and its first entry deleted; with
                                // status exactly "Executed", that entry is the executed file.
                                d.GetFiles($"{Settings.POSID}.*").First().Delete();
                                Executed = true;
                                break;
                            }

                        case "ABORTED":
                            {
                                throw new myAppException("Aborted!");
                            }

                        case "REQUEST":
                            {
                                // A request still under its original extension is treated as
                                // Solneto not having picked it up once the Seconds component of
                                // the elapsed time exceeds four.
                                if (T.Elapsed.Seconds > K_SolnetoLookout_Timeout)
                                    throw new myAppException("Solneto 'Lookout' software not running!");
                                break;
                            }
                    }
                }

                // The loop can end without success only by passing K_Timeout.
                if (!Executed)
                    throw new myAppException("Timed Out!");

                if (Status.Equals("Executed", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The final amount is re-read from the text box, which stayed disabled during
                    // the exchange, so it matches the amount sent.
                    this.txtTenderedAount.Invoke(new Action(() =>
                    {
                        decimal NationalAmount;
                        if (!decimal.TryParse(this.txtTenderedAount.Text, out NationalAmount)) NationalAmount = 0.0m;
                        TenderedAmount = NationalAmount;
                    }));
                    IsNew = false;
                    IsLocked = true;
                    set_Status(null, enumAuthorisationStatus.Authorised);
                }
                else
                {
                    throw new myAppException("Not Authorised!");
                }
            }
            catch (myAppException mex)
            {
                FailureShown = true;
                // Held in an Exception variable because LogError takes it by ref, and a ref
                // argument must have the parameter's exact type.
                Exception LogException = mex;
                EventLog Log = null;
                modLog.LogError(ref LogException, ref Log, 0);
                set_Status(LogException.Message, enumAuthorisationStatus.Failed);
                IsLocked = false;
                this.txtTenderedAount.Invoke(new Action(() =>
                {
                    txtTenderedAount.Enabled = true;
                }));
            }
            catch (Exception ex)
            {
                FailureShown = true;
                EventLog Log = null;
                modLog.LogError(ref ex, ref Log, 0);
                set_Status(ex.Message, enumAuthorisationStatus.Failed);
                IsLocked = false;
                this.txtTenderedAount.Invoke(new Action(() =>
                {
                    txtTenderedAount.Enabled = true;
                }));
            }
            finally
            {
                try
                {
                    // Errors here are swallowed so they cannot hide the outcome already set above.
                    CleanDirectory();
                }
                catch (Exception)
                {
                }

                // A failure message stays visible for three seconds, then the status returns to
                // NotStarted so the operator can try again.
                if (FailureShown)
                {
                    Thread.Sleep(3000);
                    set_Status(null, enumAuthorisationStatus.NotStarted);
                }
            }
        }

        /// <summary>
        /// Reversal and snapshot hooks do nothing for this option.
        /// </summary>
        protected override void OnGetReversal()
        {
        }

        public override void TakeSnapshot()
        {
        }

        public override void ClearSnapshot()
        {
        }

        public override void RestoreSnapshot()
        {
        }

        private void ucSolnetoTendered_Load(object sender, EventArgs e)
        {
            // The image and the first button-status event are set only when Project_Public.oApp is
            // non-null.
            if (Project_Public.oApp is object)
            {
                this.PictureBox1.Image = TenderedOption.ButtonImage;
                RaiseButtonStatusEvent();
            }
        }
    }
}
