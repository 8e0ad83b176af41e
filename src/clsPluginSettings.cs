/*
 * Holds the plugin's editable options and converts them to and from XML text with XmlSerializer,
 * the form in which PI exchanges them with the host. A property grid uses the Category, Editor and
 * DefaultValue attributes, and XmlSerializer leaves out members whose value equals their
 * DefaultValue. For Enabled, SortOrder, ShopID, POSID and MerchantID the constructor sets the same
 * values as those attributes, so members left out of the XML come back unchanged on
 * deserialization.
 */
using J2;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace WelneNor
{
    public class clsPluginSettings : myPropertyGridPropertiesClass
    {

        private bool _Enabled;

        private byte _SortOrder;

        private string _ShopID;

        private string _POSID;

        private string _MerchantID;

        private string _WorkingDirectory;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and calls it before applying
        /// the elements it finds. WorkingDirectory starts as null, so it is left out of the XML
        /// until a value is set.
        /// </summary>
        public clsPluginSettings()
        {
            this.Enabled = true;
            this.SortOrder = 150;

            this.ShopID = "";
            this.POSID = "";
            this.MerchantID = "";
            this.WorkingDirectory = null;
        }


        [DefaultValue(true)]
        public bool Enabled
        {
            get
            {
                return this._Enabled;
            }
            set
            {
                this._Enabled = value;
            }
        }

        /// <summary>
        /// The cast makes the attribute hold a byte that matches the property type. An int 150
        /// would not compare equal to a byte 150, so neither the property grid nor XmlSerializer
        /// would treat 150 as the default.
        /// </summary>
        [DefaultValue((byte)150)]
        public byte SortOrder
        {
            get
            {
                return this._SortOrder;
            }
            set
            {
                this._SortOrder = value;
            }
        }


        [Category("Solneto")]
        [DefaultValue("")]
        public string ShopID
        {
            get
            {
                return this._ShopID;
            }
            set
            {
                this._ShopID = value;
            }
        }

        [Category("Solneto")]
        [DefaultValue("")]
        public string POSID
        {
            get
            {
                return this._POSID;
            }
            set
            {
                this._POSID = value;
            }
        }

        [Category("Solneto")]
        [DefaultValue("")]
        public string MerchantID
        {
            get
            {
                return this._MerchantID;
            }
            set
            {
                this._MerchantID = value;
            }
        }

        [Editor(typeof(GenericFolderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Solneto")]
        [DefaultValue("")]
        public string WorkingDirectory
        {
            get
            {
                return this._WorkingDirectory;
            }
            set
            {
                this._WorkingDirectory = value;
            }
        }

        /// <summary>
        /// Any string input yields an object. An empty string gives zero bytes and so a fresh
        /// default object, instead of a serializer error on an empty document. Malformed XML makes
        /// Deserialize throw InvalidOperationException, which is not caught here.
        /// </summary>
        public static clsPluginSettings DeserializeFromXML(string XMLString)
        {
            clsPluginSettings mySettings;
            
            XmlSerializer serializer = new XmlSerializer(typeof(clsPluginSettings));
            
            // read byte to memory
            using (MemoryStream stream = new MemoryStream())
            {
                // The text is written as UTF-8, the encoding SerializeToXML reads it back with.
                byte[] bytes = Encoding.UTF8.GetBytes(XMLString);
                stream.Write(bytes, 0, bytes.Length);
                // Write leaves the position at the end, so without rewinding Deserialize would
                // find no data.
                stream.Seek(0, SeekOrigin.Begin);
                if (stream.Length > 0)
                {
                    // deserialize
                    mySettings = (clsPluginSettings)serializer.Deserialize(stream);
                }
                else
                {
                    mySettings = new clsPluginSettings();
                }

                stream.Close();
            }
            return mySettings;
        }

        /// <summary>
        /// Produces the text that DeserializeFromXML reads back. Reading with a UTF-8 StreamReader
        /// matches XmlSerializer's UTF-8 output and drops a byte-order mark if one is present.
        /// </summary>
        public string SerializeToXML()
        {
            string x = "";
            try
            {
                XmlSerializer serializer = new XmlSerializer(this.GetType());

                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, this);
                    // Rewinds so the reader starts at the XML declaration rather than at the end
                    // of the written data.
                    stream.Seek(0, SeekOrigin.Begin);
                    x = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    stream.Close();
                }
            }
            catch (Exception)
            {
                // On any serialization failure, calls Debugger.Break and then returns the empty
                // string, which DeserializeFromXML would read back as default settings.
                Debugger.Break();
            }
            return x;
        }


    }
}
