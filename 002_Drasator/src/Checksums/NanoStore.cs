/*
 * Keeps per-device calibration records, keyed by serial number, in a nanos.xml file under a given
 * folder. AddOrUpdateNano rebuilds the in-memory list from the file on every call. When the passed
 * device's serial is found, it copies the stored register values and gains into that device.
 * Otherwise it gives the device fixed default values, appends it and rewrites the whole file
 * through SaveNanos. SaveNanos writes the list as it stands, so it needs the list that
 * AddOrUpdateNano creates. HasMatch reports whether the last lookup found the serial.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Drasator;

namespace Checksums
{
    internal class NanoStore
    {

        /// <summary>
        /// Set by AddOrUpdateNano only when nanos.xml already exists; when the file is created
        /// fresh it keeps its earlier value.
        /// </summary>
        public bool HasMatch;

        /// <summary>
        /// Null until the first AddOrUpdateNano call, which replaces it with a new list each time.
        /// </summary>
        private List<CxColorcatch> _cClist;

        readonly String path;

        public NanoStore(String path)
        {
            this.path = path;
        }

        public List<CxColorcatch> GetEntries()
        {
            return _cClist;
        }

        private void SetListCcs(List<CxColorcatch> listCcs)
        {
            _cClist = listCcs;
        }

        /// <summary>
        /// Formats value as uppercase hex, pads it on the left with zeros to digits characters and
        /// inserts an underscore after the first two. For 300 with 4 digits, "12C" becomes "012C"
        /// and then "01_2C". A result shorter than two characters makes Insert throw.
        /// </summary>
        static string Int32ToString(int value, int digits)
        {
            var text = value.ToString("X");
            var result = text.PadLeft(digits, '0').Insert(2, "_");
            return result;
        }

        /// <summary>
        /// Overwrites nanos.xml with one nano element per listed entry. GetEntries must already
        /// hold a list, or the foreach throws NullReferenceException.
        /// </summary>
        public void SaveNanos()
        {
            // Create document
            string file = Path.Combine(path, "nanos.xml");

            if (!File.Exists(file))
            {
                using (File.CreateText(file))
                {
                }
            }
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
                NewLineChars = "\n"
            };

            int i = 0;

            using (var writer = XmlWriter.Create(file, settings))
            {
                // Start the document
                writer.WriteStartDocument();


                // Add the root element nanos
                writer.WriteStartElement("nanos");

                foreach (CxColorcatch item in this.GetEntries())
                {
                    // Add the single nano element
                    if (!item.SerialNumber.Equals(""))
                    {
                        // Entries with an empty serial are left out, so they cannot be matched on
                        // a later load.
                        writer.WriteStartElement("nano");
                        writer.WriteElementString("serial", item.SerialNumber); // The serial number
                        writer.WriteElementString("cpld", item.CpldVersion);
                        writer.WriteElementString("hardware", item.HardwareVersion.ToString());
                        writer.WriteElementString("model", item.ModelName);
                        writer.WriteElementString("firmware", item.SoftwareVersion.ToString());
                        writer.WriteElementString("registervalue300c", item.RegisterValue300C.ToString());
                        writer.WriteElementString("registervalue3012", item.RegisterValue3012.ToString());
                        writer.WriteElementString("registervalue3014", item.RegisterValue3014.ToString());
                        // The redgain element carries BlueGain and bluegain carries RedGain.
                        // AddOrUpdateNano reads them back into the same fields, so a change to one
                        // side must be mirrored on the other.
                        writer.WriteElementString("redgain",
                            item.BlueGain.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("greengain",
                            item.GreenGain.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("bluegain",
                            item.RedGain.ToString(CultureInfo.InvariantCulture));
                        // Every saved record gets the current UTC time as seconds since the Unix
                        // epoch, with a fraction, not the LastTimeCalibration value read from the
                        // file.
                        DateTime time = new DateTime(1970, 1, 1);
                        TimeSpan span = (DateTime.UtcNow - time);

                        writer.WriteElementString("lasttimecalibration", span.TotalSeconds.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();

                        i++;
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Close();
            }
        }

        /// <summary>
        /// Reloads nanos.xml into a fresh list, then fills cc's register values and gains from the
        /// stored record with the same serial. If there is none, cc gets defaults, is appended and
        /// the file is rewritten. cc is changed in place in every case.
        /// </summary>
        public void AddOrUpdateNano(CxColorcatch cc)
        {
            String file = Path.Combine(path, "nanos.xml");
            this.SetListCcs(new List<CxColorcatch>());

            // A missing file is created with only an empty root. cc gets the defaults and becomes
            // the only list entry, but nothing more is written until SaveNanos runs.
            if (!File.Exists(file))
            {
                using (StreamWriter sw = File.CreateText(file))
                {
                    sw.WriteLine("<nanos></nanos>");
                }
                cc.RegisterValue300C = 434;
                cc.RegisterValue3014 = 153;
                cc.RegisterValue3012 = 9;
                cc.BlueGain = 1.12;
                cc.GreenGain = 1.09;
                cc.RedGain = 1.45;

                this.GetEntries().Add(cc);
            }
            else
            {
                // A flat pull parse: each child element name sets one field of current, and a
                // closing nano tag appends current to the list.
                using (XmlReader reader = XmlReader.Create(file))
                {
                    CxColorcatch current = new CxColorcatch();

                    while (reader.Read())
                    {
                        // Only detect start elements.
                        if (reader.IsStartElement())
                        {
                            // Get element name and switch on it.
                            switch (reader.Name)
                            {
                                case "nanos":

                                    break;
                                case "nano":
                                    // Each opening nano starts a fresh object, so fields missing
                                    // from one record keep their type defaults instead of the
                                    // previous record's values.
                                    current = new CxColorcatch();
                                    break;
                                case "serial":
                                    // Moves from the start tag onto its text node so reader.Value
                                    // holds the element's text. For an element with no text it
                                    // lands on the end tag, whose Value is empty.
                                    reader.Read();
                                    current.SerialNumber = reader.Value.Trim();
                                    break;
                                case "cpld":
                                    reader.Read();
                                    current.CpldVersion = reader.Value.Trim();
                                    break;
                                case "hardware":
                                    reader.Read();
                                    string hardware = reader.Value.Trim();
                                    // An empty value becomes 0; any other non-numeric text throws
                                    // out of this method, since there is no catch here.
                                    current.HardwareVersion = hardware.Equals("") ? 0 : Convert.ToInt32(hardware);
                                    break;
                                case "model":
                                    reader.Read();
                                    current.ModelName = reader.Value;
                                    break;
                                case "firmware":
                                    reader.Read();
                                    string firmware = reader.Value.Trim();
                                    current.SoftwareVersion = firmware.Equals("") ? 0 : Convert.ToInt32(firmware);
                                    break;
                                case "registervalue300c":
                                    reader.Read();
                                    // Unparseable register text falls back to the same default
                                    // used for a new device.
                                    try
                                    {
                                        current.RegisterValue300C = Convert.ToInt32(reader.Value.Trim());
                                    }
                                    catch (Exception)
                                    {
                                        current.RegisterValue300C = 434;
                                    }
                                    break;
                                case "registervalue3012":
                                    reader.Read();
                                    try
                                    {
                                        current.RegisterValue3012 = Convert.ToInt32(reader.Value.Trim());
                                    }
                                    catch (Exception)
                                    {
                                        current.RegisterValue3012 = 9;
                                    }
                                    break;
                                case "registervalue3014":
                                    reader.Read();
                                    try
                                    {
                                        current.RegisterValue3014 = Convert.ToInt32(reader.Value.Trim());
                                    }
                                    catch (Exception)
                                    {
                                        current.RegisterValue3014 = 153;
                                    }
                                    break;
                                case "redgain":
                                    reader.Read();
                                    try
                                    {
                                        // Parsing with the invariant culture expects a dot decimal
                                        // separator regardless of the machine locale, matching how
                                        // SaveNanos writes it.
                                        current.BlueGain = Double.Parse(reader.Value, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                        current.BlueGain = 1.12;
                                    }
                                    break;
                                case "greengain":
                                    reader.Read();
                                    try
                                    {
                                        current.GreenGain = Double.Parse(reader.Value, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                        current.GreenGain = 1.09;
                                    }
                                    break;
                                case "bluegain":
                                    reader.Read();
                                    try
                                    {
                                        current.RedGain = Double.Parse(reader.Value, CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                        current.RedGain = 1.45;
                                    }
                                    break;
                                // Kept as the raw seconds text; SaveNanos does not write this
                                // field back.
                                case "lasttimecalibration":
                                    reader.Read();
                                    current.LastTimeCalibration = reader.Value;
                                    break;
                            }
                        }
                        else
                        {
                            // Detect end elements.
                            switch (reader.Name)
                            {
                                // IsStartElement is false for end tags, so this is where a
                                // finished record is added; other closing tags are ignored.
                                case "nano":
                                    this.GetEntries().Add(current);
                                    break;
                            }
                        }
                    }

                    reader.Close();
                }

                HasMatch = false;



                // If several stored records share the serial, the values of the last one win.
                foreach (CxColorcatch listCC in this.GetEntries().Where(r => r.SerialNumber == cc.SerialNumber))
                {
                    HasMatch = true;
                    cc.RegisterValue300C = listCC.RegisterValue300C;
                    cc.RegisterValue3014 = listCC.RegisterValue3014;
                    cc.RegisterValue3012 = listCC.RegisterValue3012;
                    cc.BlueGain = listCC.BlueGain;
                    cc.GreenGain = listCC.GreenGain;
                    cc.RedGain = listCC.RedGain;
                }

                // Only a new serial causes a write; a found serial leaves the file as loaded.
                if (!HasMatch)
                {
                    cc.RegisterValue300C = 434;
                    cc.RegisterValue3014 = 153;
                    cc.RegisterValue3012 = 9;
                    cc.BlueGain = 1.12;
                    cc.GreenGain = 1.09;
                    cc.RedGain = 1.45;

                    this.GetEntries().Add(cc);

                    // Rewrites the whole file from the reloaded list plus cc.
                    SaveNanos();
                }
            }

        }
    }
}
