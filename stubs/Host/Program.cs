// Stand-in for the point-of-sale host program: it loads the Solneto Tendered plug-in, keeps and
// edits its settings, shows its button and hosts its tender control. Only the host's part that
// the plug-in needs.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IBSPI;
using J2;
using WelneNor;
using Status = IBSPI.ucTenderedGetAuthorisation.enumAuthorisationStatus;

namespace Host
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            Application.EnableVisualStyles();
            var plugin = new PI();
            plugin.SettingsAction += OnSettingsAction;
            plugin.PropertyGridSettings += OnPropertyGridSettings;
            var main = new Form { Text = "Till", ClientSize = new Size(520, 200) };
            Project_Public.oApp = main;

            var logo = new PictureBox { Image = plugin.Logo, Bounds = new Rectangle(10, 10, 100, 100), ContextMenuStrip = plugin.ContextMenuStrip };
            var button = new Button
            {
                Image = plugin.ButtonImage,
                Text = plugin.ButtonText,
                TextImageRelation = TextImageRelation.ImageAboveText,
                Bounds = new Rectangle(120, 10, 120, 130),
                Enabled = plugin.Enabled,
                ContextMenuStrip = plugin.ContextMenuStrip
            };
            new ToolTip().SetToolTip(button, plugin.ToolTipText);
            button.Click += (sender, e) => Tender(plugin, main);
            var about = new Label
            {
                Text = $"{plugin.AboutFullName} {plugin.AboutVersion}, built {plugin.AboutDate}, {plugin.AboutAuthor} {plugin.AboutCopyright}\n{plugin.DLLFile}",
                Bounds = new Rectangle(10, 150, 500, 45)
            };
            main.Controls.AddRange(new Control[] { logo, button, about });
            Application.Run(main);
        }

        /// <summary>
        /// Each setting is a file in the host's folder, named by the plug-in, the setting and the
        /// plug-in's suffix.
        /// </summary>
        private static void OnSettingsAction(object sender, J2BasePI.PluginSettingsEventArgs e)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{e.Plugin.UID}.{e.SettingName}.{((J2BasePI.iUserControl)e.Plugin).GetSuffixName}.xml");
            if (e.SettingAction == J2BasePI.PluginSettingsEventArgs.enumSettingAction.GetValue)
                e.SettingValue = File.Exists(file) ? File.ReadAllText(file) : "";
            else
                File.WriteAllText(file, e.SettingValue);
        }

        private static void OnPropertyGridSettings(object sender, CancelEventArgs e)
        {
            using (var dialog = new Form { Text = "Settings", ClientSize = new Size(420, 360), StartPosition = FormStartPosition.CenterParent })
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                dialog.Controls.AddRange(new Control[] { new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = sender }, buttons });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                e.Cancel = dialog.ShowDialog() != DialogResult.OK;
            }
        }

        /// <summary>
        /// The tender window: the plug-in's control with Done and Cancel. Done prints the slip line
        /// and the payment breakdown.
        /// </summary>
        private static void Tender(PI plugin, Form owner)
        {
            ITenderedOptionControl control = plugin.NewTenderedUserControl();
            var tender = (ucTenderedGetAuthorisation)control;
            using (var window = new Form { Text = plugin.Name, ClientSize = new Size(440, 170), StartPosition = FormStartPosition.CenterParent })
            {
                var amount = new Label { Text = "Tendered: 0.00", Bounds = new Rectangle(10, 130, 200, 25) };
                var done = new Button { Text = "Done", Enabled = false, Bounds = new Rectangle(250, 130, 85, 30) };
                var cancel = new Button { Text = "Cancel", Bounds = new Rectangle(345, 130, 85, 30) };
                tender.Location = new Point(10, 10);
                control.SetButtonStatus += (sender, e) =>
                {
                    done.Enabled = e.DoneButtonEnabled;
                    cancel.Enabled = e.CancelButtonEnabled;
                };
                control.TenderedAmountChanged += (sender, e) => amount.Text = $"Tendered: {control.TenderedAmount:0.00}";
                cancel.Click += (sender, e) =>
                {
                    tender.Cancel();
                    window.Close();
                };
                done.Click += (sender, e) =>
                {
                    Console.WriteLine(control.SlipPrinterTenderedText(40));
                    foreach (TenderedPaymentBreakdown line in control.GetTenderedPaymentBreakdownList())
                        Console.WriteLine($"{line.PaymentType} {line.PaymentSubType} {line.PaymentDescription} {line.PaymentAmount}");
                    window.Close();
                };
                // A payment under way still reaches into the control, so the window stays until it ends.
                window.FormClosing += (sender, e) => e.Cancel = tender.get_Status(null) == Status.InProgress;
                window.Controls.AddRange(new Control[] { tender, amount, done, cancel });
                window.ShowDialog(owner);
            }
        }
    }
}
