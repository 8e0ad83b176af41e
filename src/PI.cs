/*
 * A plugin object that a host reaches through several interfaces. It reports fixed descriptive
 * values, builds tendered-option controls, and reads and writes its settings by raising
 * SettingsAction back to the host rather than using storage itself. Settings travel as XML text
 * under the name "General": a GetValue request expects a subscriber to fill SettingValue, and a
 * SetValue request hands new text back. Enabled and SortOrder read a cached copy that GetSettings
 * loads on first use. EditSettings, reached from the context menu, loads a separate copy, passes
 * it to PropertyGridSettings subscribers, and saves it only if they clear Cancel.
 */
using IBSPI;
using J2;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WelneNor
{
    public class PI : J2BasePI.iJ2BaseSettingsPI, IIBSPI, ITenderedOption, J2BasePI.iUserControl
    {
        /// <summary>
        /// Null until the first read of ContextMenuStrip, then reused, so the Settings item is
        /// added only once.
        /// </summary>
        private ContextMenuStrip _ContextMenuStrip;


        private J2BasePI.PluginSettingsEventHandler SettingsActionEvent;


        /// <summary>
        /// Subscribers receive the settings object as sender and must set Cancel to false for the
        /// edit to be saved.
        /// </summary>
        private CancelEventHandler PropertyGridSettingsEvent;


        private string _GetSuffixName;

        /// <summary>
        /// Cached settings that GetSettings fills on first need. EditSettings works on its own
        /// deserialized copy and leaves this field unchanged.
        /// </summary>
        internal clsPluginSettings _Settings;

        /// <summary>
        /// Settings are not loaded here but on the first read of Enabled or SortOrder, because the
        /// host can only answer a GetValue request after it has subscribed to SettingsAction.
        /// </summary>
        public PI()
        {
            this._ContextMenuStrip = null;
            this.GetSuffixName = My.MyProject.Computer.Name;
            this._Settings = null;
        }






        public string AboutAuthor
        {
            get
            {
                return "Example Software Limited";
            }
        }

        public string AboutCopyright
        {
            get
            {
                return "© Example Software Limited";
            }
        }

        public string AboutDescription
        {
            get
            {
                return "Solneto Tendered";
            }
        }

        public string AboutFullName
        {
            get
            {
                return "Solneto Tendered";
            }
        }

        public DateTime AboutDate
        {
            get
            {
                return Assembly.GetExecutingAssembly().RetrieveLinkerTimestamp();
            }
        }

        public Version AboutVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().AssemblyVersion();
            }
        }


        public string DLLFile
        {
            get
            {
                return new FileInfo(Assembly.GetExecutingAssembly().Location).FullName;
            }
        }

        /// <summary>
        /// Built on first read. Clicking its single Settings item runs EditSettings, which shows
        /// nothing unless the host answers the GetValue request.
        /// </summary>
        public ContextMenuStrip ContextMenuStrip
        {
            get
            {
                if (this._ContextMenuStrip == null)
                {
                    this._ContextMenuStrip = new ContextMenuStrip();
                    this._ContextMenuStrip.Items.Add("Settings", null, delegate (object sender, EventArgs e)
                    {
                        this.EditSettings();
                    });

                }
                return this._ContextMenuStrip;
            }
        }

        public string ToolTipText
        {
            get
            {
                return "Solneto Tendered";
            }
        }

        public Guid UID
        {
            get
            {
                // A new Guid is parsed on each read, but the text is constant, so every call
                // returns the same identifier.
                return new Guid("C47C1117-703A-4A11-83CD-F228DC54CEAF");
            }
        }

        public Image Logo
        {
            get
            {
                return My.Resources.Resources.solneto_100x100;
            }
        }

        public event J2BasePI.PluginSettingsEventHandler SettingsAction
        {
            add
            {
                this.SettingsActionEvent += value;
            }
            remove
            {
                this.SettingsActionEvent -= value;
            }
        }


        public event CancelEventHandler PropertyGridSettings
        {
            add
            {
                this.PropertyGridSettingsEvent += value;
            }
            remove
            {
                this.PropertyGridSettingsEvent -= value;
            }
        }




        public string GetSuffixName
        {
            get
            {
                return this._GetSuffixName;
            }
            set
            {
                this._GetSuffixName = value;
            }
        }

        public string Name
        {
            get
            {
                return "Solneto Tendered";
            }
        }

        public Image ButtonImage
        {
            get
            {
                return My.Resources.Resources.solneto_100x100;
            }
        }

        public string ButtonText
        {
            get
            {
                return "Solneto";
            }
        }


        /// <summary>
        /// Each call returns a new control linked back to this instance through TenderedOption, so
        /// the control can reach the plugin that created it.
        /// </summary>
        public ITenderedOptionControl NewTenderedUserControl()
        {
            ucSolnetoTendered newCtl = new ucSolnetoTendered();
            newCtl.TenderedOption = this;
            return newCtl;
        }

        /// <summary>
        /// A fixed value, separate from the configurable SortOrder below, which defaults to 150 in
        /// clsPluginSettings.
        /// </summary>
        public short Order
        {
            get
            {
                return 200;
            }
        }

        /// <summary>
        /// The first read may raise SettingsAction, and it throws if no subscriber supplies a value
        /// (see GetSettings).
        /// </summary>
        public bool Enabled
        {
            get
            {
                this.GetSettings();
                return this._Settings.Enabled;
            }
        }

        public byte SortOrder
        {
            get
            {
                this.GetSettings();
                return this._Settings.SortOrder;
            }
        }

        /// <summary>
        /// The handler is read once, so an unsubscribe on another thread between the null check
        /// and the call cannot cause a null call.
        /// </summary>
        internal void RaiseSettingAction(ref J2BasePI.PluginSettingsEventArgs e)
        {
            this.SettingsActionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Does its work in three steps: read the stored text, offer the object for editing, and
        /// write it back. If the host leaves SettingValue null, it returns without showing
        /// anything.
        /// </summary>
        public void EditSettings()
        {
            clsPluginSettings mySettings = null;
            J2BasePI.PluginSettingsEventArgs TheEvent = new J2BasePI.PluginSettingsEventArgs
            {
                SettingAction = J2BasePI.PluginSettingsEventArgs.enumSettingAction.GetValue,
                Plugin = this,
                SettingName = "General"
            };
            this.RaiseSettingAction(ref TheEvent);
            if (TheEvent.SettingValue != null)
            {
                mySettings = clsPluginSettings.DeserializeFromXML(TheEvent.SettingValue);
                // show the edit form
                CancelEventArgs mye = new CancelEventArgs()
                {
                    Cancel = true
                };
                // Cancel starts as true, so nothing is written when there is no
                // PropertyGridSettings subscriber or when the subscriber leaves it set.
                this.PropertyGridSettingsEvent?.Invoke(mySettings, mye);
                if (!mye.Cancel)
                {
                    // The same event args object is reused, so Plugin and SettingName "General"
                    // stay as they were for the read, and the SetValue goes to the same entry.
                    TheEvent.SettingValue = mySettings.SerializeToXML();
                    TheEvent.SettingAction = J2BasePI.PluginSettingsEventArgs.enumSettingAction.SetValue;
                    this.RaiseSettingAction(ref TheEvent);
                }
            }
        }

        /// <summary>
        /// Loads settings once; later calls return at once because _Settings is no longer null. An
        /// empty string from the host gives defaults through DeserializeFromXML (Enabled true,
        /// SortOrder 150). Only a null value throws, and null is what remains when SettingsAction
        /// has no subscriber.
        /// </summary>
        private void GetSettings()
        {
            if (this._Settings == null)
            {
                J2BasePI.PluginSettingsEventArgs TheEvent = new J2BasePI.PluginSettingsEventArgs
                {
                    SettingAction = J2BasePI.PluginSettingsEventArgs.enumSettingAction.GetValue,
                    Plugin = this,
                    SettingName = "General"
                };
                this.RaiseSettingAction(ref TheEvent);
                if (TheEvent.SettingValue != null)
                {
                    this._Settings = clsPluginSettings.DeserializeFromXML(TheEvent.SettingValue);
                }
                else
                {
                    throw new Exception("Could not get Settigns for this Plugin!");
                }
            }
        }
    }
}
