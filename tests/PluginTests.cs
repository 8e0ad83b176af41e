/*
 * Tests for the plug-in's about data, its settings XML and the settings menu. NewPlugin gives each
 * test a plug-in whose host answers from a fixed stored value and records what it saves, so no
 * settings files are touched. Test parallelization is off for the whole assembly, so tests that
 * set shared statics such as Project_Public.oApp or the global Trace listeners run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using J2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelneNor.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// A plug-in whose host answers GetValue with stored and records each SetValue in saved.
        /// </summary>
        internal static PI NewPlugin(string stored, List<J2BasePI.PluginSettingsEventArgs> saved = null)
        {
            var plugin = new PI();
            plugin.SettingsAction += (sender, e) =>
            {
                if (e.SettingAction == J2BasePI.PluginSettingsEventArgs.enumSettingAction.GetValue)
                    e.SettingValue = stored;
                else
                    saved.Add(new J2BasePI.PluginSettingsEventArgs { Plugin = e.Plugin, SettingName = e.SettingName, SettingValue = e.SettingValue });
            };
            return plugin;
        }

        [Fact]
        public void AboutDataDescribesTheBuiltPlugin()
        {
            var plugin = new PI();
            Assert.True(File.Exists(plugin.DLLFile));
            // AboutDate must lie within ten minutes either side of the DLL's last write time: a
            // 3-minute gap passes, an 11-minute gap fails.
            Assert.InRange((plugin.AboutDate - File.GetLastWriteTime(plugin.DLLFile)).TotalMinutes, -10, 10);
            Assert.Equal(typeof(PI).Assembly.GetName().Version, plugin.AboutVersion);
            Assert.Equal(new Size(100, 100), plugin.Logo.Size);
            // The suffix used in settings file names is the machine name.
            Assert.Equal(Environment.MachineName, plugin.GetSuffixName);
        }

        [Fact]
        public void SettingsXmlKeepsEveryFieldAndEmptyGivesDefaults()
        {
            // The non-ASCII working directory checks that characters survive the XML round trip.
            var settings = new clsPluginSettings { Enabled = false, SortOrder = 9, ShopID = "S1", POSID = "P1", MerchantID = "M1", WorkingDirectory = "/tmp/café" };
            var back = clsPluginSettings.DeserializeFromXML(settings.SerializeToXML());
            Assert.Equal((false, (byte)9, "S1", "P1", "M1", "/tmp/café"), (back.Enabled, back.SortOrder, back.ShopID, back.POSID, back.MerchantID, back.WorkingDirectory));
            var defaults = clsPluginSettings.DeserializeFromXML("");
            // Empty XML gives defaults: enabled, sort order 150, empty IDs and a null working
            // directory.
            Assert.Equal((true, (byte)150, "", "", "", null), (defaults.Enabled, defaults.SortOrder, defaults.ShopID, defaults.POSID, defaults.MerchantID, defaults.WorkingDirectory));
        }

        [Fact]
        public void SettingsMenuStoresWhatTheEditorChanged()
        {
            var saved = new List<J2BasePI.PluginSettingsEventArgs>();
            var plugin = NewPlugin("", saved);
            plugin.PropertyGridSettings += (sender, e) =>
            {
                var edited = (clsPluginSettings)sender;
                // The stored value is "", so the editor gets the defaults, with SortOrder 150.
                Assert.Equal(150, edited.SortOrder);
                edited.POSID = "POS7";
                // Clearing Cancel accepts the edit, which is what makes the plug-in save.
                e.Cancel = false;
            };
            // The first context menu item opens the settings editor.
            plugin.ContextMenuStrip.Items[0].PerformClick();
            var stored = Assert.Single(saved);
            Assert.Same(plugin, stored.Plugin);
            Assert.Equal("General", stored.SettingName);
            Assert.Equal("POS7", clsPluginSettings.DeserializeFromXML(stored.SettingValue).POSID);
        }

        [Theory]
        [InlineData("", true)]
        [InlineData(null, false)]
        public void SettingsMenuStoresNothingOnCancelOrWithoutAValue(string stored, bool editorOpens)
        {
            var saved = new List<J2BasePI.PluginSettingsEventArgs>();
            var plugin = NewPlugin(stored, saved);
            bool opened = false;
            plugin.PropertyGridSettings += (sender, e) => opened = true;
            plugin.EditSettings();
            Assert.Equal(editorOpens, opened);
            Assert.Empty(saved);
        }

        [Fact]
        public void AvailabilityComesFromStoredSettings()
        {
            // Stored settings drive Enabled and SortOrder directly.
            var plugin = NewPlugin(new clsPluginSettings { Enabled = false, SortOrder = 7 }.SerializeToXML());
            Assert.False(plugin.Enabled);
            Assert.Equal(7, plugin.SortOrder);
            var unset = NewPlugin(null);
            // With no stored value, reading Enabled throws a plain Exception, and the exact
            // message is checked.
            Assert.Equal("Could not get Settigns for this Plugin!", Assert.Throws<Exception>(() => unset.Enabled).Message);
        }
    }
}
