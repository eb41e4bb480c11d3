/*
 * Reads an XML configuration file, whose path must be set in configFilePath before either method
 * runs, and reloads it on every call into a shared static element. GetListensers maps each
 * Listener element's key to a table of its child settings. GetLogLevels lists the level names.
 * Keys and level names are upper-cased.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
namespace SollaTra.Common.Log
{
    internal class LogUtil
    {
        internal static string configFilePath = string.Empty;
        /// <summary>
        /// Each call overwrites this, so it holds the root most recently loaded.
        /// </summary>
        static XElement xEelement;
        internal static Hashtable GetListensers() {
            Hashtable hashtable = new Hashtable();
            {
                _ = string.Empty;
                xEelement = XElement.Load(configFilePath);
                if (xEelement != null) {
                    foreach (XElement item in xEelement.XPathSelectElements("Listener")) {
                        // The first attribute, whatever its name, supplies the listener key;
                        // Listener elements without child elements are skipped.
                        string key = item.FirstAttribute.Value;
                        if (item.Elements().Count() > 0) {
                            Hashtable hashtable2 = new Hashtable();
                            foreach (XElement item2 in item.Elements()) {
                                string key2 = item2.Name.ToString().ToUpper();
                                string value = item2.Value.ToString();
                                // Child names are upper-cased, so <Path>a</Path> followed by
                                // <path>b</path> leaves PATH mapped to b.
                                if (hashtable2.Contains(key2)) {
                                    hashtable2[key2] = value;
                                }
                                else {
                                    hashtable2.Add(key2, value);
                                }
                            }
                            // When listener keys repeat, the first one is kept and later ones are
                            // dropped.
                            if (!hashtable.Contains(key.ToUpper())) {
                                hashtable.Add(key.ToUpper(), hashtable2);
                            }
                        }
                    }
                }
                return hashtable;
            }
        }
        internal static List<string> GetLogLevels() {
            List<string> list = new List<string>();

            xEelement = XElement.Load(configFilePath);
            if (xEelement != null)
                list = (from c in xEelement.XPathSelectElements("LogLevels//Level") select c.Value.ToString().ToUpper()).ToList();

            // With no Level entries the list falls back to ERROR alone.
            if (list.Count == 0)
                list.Add("ERROR");

            return list;
        }
    }
}
