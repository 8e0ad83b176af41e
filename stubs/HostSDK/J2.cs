// Stand-in for the point-of-sale host's plug-in SDK (namespace J2): the members the plug-in calls.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace J2
{
    public static class J2BasePI
    {
        /// <summary>
        /// What the host reads of any plug-in.
        /// </summary>
        public interface iJ2BasePI
        {
            string AboutAuthor { get; }
            string AboutCopyright { get; }
            string AboutDescription { get; }
            string AboutFullName { get; }
            DateTime AboutDate { get; }
            Version AboutVersion { get; }
            string DLLFile { get; }
            Guid UID { get; }
            Image Logo { get; }
            string ToolTipText { get; }
            ContextMenuStrip ContextMenuStrip { get; }
        }

        /// <summary>
        /// A plug-in whose settings the host keeps and edits.
        /// </summary>
        public interface iJ2BaseSettingsPI : iJ2BasePI
        {
            event PluginSettingsEventHandler SettingsAction;
            event CancelEventHandler PropertyGridSettings;
            void EditSettings();
        }

        public interface iUserControl
        {
            string GetSuffixName { get; set; }
        }

        public delegate void PluginSettingsEventHandler(object sender, PluginSettingsEventArgs e);

        public class PluginSettingsEventArgs : EventArgs
        {
            public enum enumSettingAction
            {
                GetValue,
                SetValue
            }

            public enumSettingAction SettingAction { get; set; }
            public iJ2BasePI Plugin { get; set; }
            public string SettingName { get; set; }
            public string SettingValue { get; set; }
        }
    }

    public static class J2Extensions
    {
        /// <summary>
        /// The link time that the compiler wrote into the PE header of the assembly's file.
        /// </summary>
        public static DateTime RetrieveLinkerTimestamp(this Assembly assembly)
        {
            byte[] header = new byte[2048];
            using (FileStream file = File.OpenRead(assembly.Location))
            {
                file.Read(header, 0, header.Length);
            }
            int peOffset = BitConverter.ToInt32(header, 0x3C);
            int secondsSince1970 = BitConverter.ToInt32(header, peOffset + 8);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970).ToLocalTime();
        }

        public static Version AssemblyVersion(this Assembly assembly)
        {
            return assembly.GetName().Version;
        }

        /// <summary>
        /// Null or empty gives null.
        /// </summary>
        public static DirectoryInfo ToDirectoryInfo(this string path)
        {
            return string.IsNullOrEmpty(path) ? null : new DirectoryInfo(path);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static void MakeSureDirectoryExists(this DirectoryInfo directory)
        {
            if (!directory.Exists)
                directory.Create();
        }

        public static FileInfo CombineFile(this DirectoryInfo directory, string fileName)
        {
            return new FileInfo(Path.Combine(directory.FullName, fileName));
        }
    }

    /// <summary>
    /// Base of the settings classes that the host edits in its property grid.
    /// </summary>
    public class myPropertyGridPropertiesClass
    {
    }

    /// <summary>
    /// A folder picker for a string property in the property grid.
    /// </summary>
    public class GenericFolderEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = value as string })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : value;
            }
        }
    }

    public static class Project_Public
    {
        /// <summary>
        /// The host's application object: null until a host sets it.
        /// </summary>
        public static object oApp;
    }
}

namespace J2.J2Errors
{
    /// <summary>
    /// An error whose message is meant for the user.
    /// </summary>
    public class myAppException : Exception
    {
        public myAppException(string message) : base(message)
        {
        }
    }
}

namespace J2.J2Logs
{
    public static class modLog
    {
        public static void LogError(ref Exception ex, ref EventLog Log, int EventID)
        {
            Trace.TraceError(ex.Message);
        }
    }
}
