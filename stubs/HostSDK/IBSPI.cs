// Stand-in for the point-of-sale host's plug-in SDK (namespace IBSPI): the tender option types.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace IBSPI
{
    /// <summary>
    /// Marks a plug-in of the point-of-sale host.
    /// </summary>
    public interface IIBSPI
    {
    }

    /// <summary>
    /// A way to pay that the host offers at tender time.
    /// </summary>
    public interface ITenderedOption
    {
        string Name { get; }
        Image ButtonImage { get; }
        string ButtonText { get; }
        short Order { get; }
        bool Enabled { get; }
        byte SortOrder { get; }
        ITenderedOptionControl NewTenderedUserControl();
    }

    /// <summary>
    /// The control that the host shows while a tender option is paid.
    /// </summary>
    public interface ITenderedOptionControl
    {
        delegate void TenderedAmountChangedEventHandler(object sender, EventArgs e);
        delegate void SetButtonStatusEventHandler(object sender, TenderedButtonStatusEventArgs e);

        event TenderedAmountChangedEventHandler TenderedAmountChanged;
        event SetButtonStatusEventHandler SetButtonStatus;

        decimal TenderedAmount { get; }
        string SlipPrinterTenderedText(int PrinterCharactersPerLine);
        List<TenderedPaymentBreakdown> GetTenderedPaymentBreakdownList();
    }

    public class TenderedPaymentBreakdown
    {
        public enum enumPaymentType
        {
            Cheque
        }

        public decimal PaymentAmount { get; set; }
        public enumPaymentType PaymentType { get; set; }
        public string PaymentSubType { get; set; }
        public string PaymentExtraData { get; set; }
        public string PaymentDescription { get; set; }
    }

    public class TenderedButtonStatusEventArgs : EventArgs
    {
        public bool DoneButtonEnabled { get; set; }
        public bool CancelButtonEnabled { get; set; }
    }
}
