/*
 * Keeps the mixing-cabinet settings in one XML document that is loaded once through the lazily
 * created Instance and then read and edited in memory. The constructor loads the file, creating a
 * default one if loading throws, and copies the General values into cached fields. Each property
 * setter writes its element and saves the file before it updates its field. Cabinet queries
 * rebuild MixingCabinet objects from the MixingCabinet elements, and the change methods check
 * their input, edit _xdoc, then call SaveConfigFile, which writes the whole document and reloads
 * it from disk if writing throws. Column counts and barrel positions are stored as
 * semicolon-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// Mixing cabinets config file model
    /// </summary>
    internal class MixingCabinetsConfig
    {
        #region Singleton
        /// <summary>
        /// The single shared instance; it stays null until the first read of Instance completes the
        /// constructor.
        /// </summary>
        private static MixingCabinetsConfig _mixingcabinetsconfig;
        /// <summary>
        /// Guards only the creation in Instance; the other members read and change _xdoc without
        /// taking this lock.
        /// </summary>
        private static object lockobj = new object();
        /// <summary>
        /// The whole config held in memory: General, holding the scalar settings, and
        /// MixingCabinets, holding one MixingCabinet element per cabinet. Every save writes this
        /// document as a whole, so any unsaved edit made to it is written along with the next save.
        /// </summary>
        private XDocument _xdoc;
        #endregion

        #region General Members
        /// <summary>
        /// Cached copies of the General settings. Their initial values (0, 1, 0, 0) matter only
        /// when CreateConfigFile builds a new file, which writes them into General before
        /// LoadGeneralConfigs reads the values back.
        /// </summary>
        private int _mixingcabinetenable, _showbucketreminder = 1, _lightupenable, _layerorderrule;
        /// <summary>
        /// Cached colour settings; an empty string is both the initial value and the fallback used
        /// when General lacks the element.
        /// </summary>
        private string _mcworkingcancolor = "", _mcwaitingcancolor = "", _mcnextcancolor = "";
        #endregion

        #region General Properties
        /// <summary>
        /// Gets Or Sets MixingCabinetEnable
        /// </summary>
        public int MixingCabinetEnable
        {
            get { return _mixingcabinetenable; }
            set
            {
                // The field changes only when the new value differs and SaveGeneralConfig both
                // sets the element and saves the file. If either step fails, the getter keeps
                // returning the old value, so callers must reread the property to learn whether
                // the change took.
                if (_mixingcabinetenable != value && SaveGeneralConfig("MixingCabinetEnable", value))
                {
                    _mixingcabinetenable = value;
                }
            }
        }

        /// <summary>
        /// Gets Or Sets ShowBucketReminder
        /// </summary>
        public int ShowBucketReminder
        {
            get { return _showbucketreminder; }
            set
            {
                if (_showbucketreminder != value && SaveGeneralConfig("ShowBucketReminder", value))
                {
                    _showbucketreminder = value;
                }
            }
        }

        /// <summary>
        /// Gets Or Sets LightUpEnable
        /// </summary>
        public int LightUpEnable
        {
            get { return _lightupenable; }
            set
            {
                if (_lightupenable != value && SaveGeneralConfig("LightUpEnable", value))
                {
                    _lightupenable = value;
                }
            }
        }

        /// <summary>
        /// Gets Or Sets LayerOrderRule
        /// </summary>
        public int LayerOrderRule
        {
            get { return _layerorderrule; }
            set
            {
                if (_layerorderrule != value && SaveGeneralConfig("LayerOrderRule", value))
                {
                    _layerorderrule = value;
                }
            }
        }

        /// <summary>
        /// Gets Or Sets MCWorkingCanColor
        /// </summary>
        public string MCWorkingCanColor
        {
            get { return _mcworkingcancolor; }
            set
            {
                // Same rule as the int settings, but it goes through the string overload of
                // SaveGeneralConfig. String inequality here is ordinal, so a value that differs
                // only in case is still written.
                if (_mcworkingcancolor != value && SaveGeneralConfig("MCWorkingCanColor", value))
                {
                    _mcworkingcancolor = value;
                }
            }
        }

        /// <summary>
        /// Gets Or Sets MCWaitingCanColor
        /// </summary>
        public string MCWaitingCanColor
        {
            get { return _mcwaitingcancolor; }
            set
            {
                if (_mcwaitingcancolor != value && SaveGeneralConfig("MCWaitingCanColor", value))
                {
                    _mcwaitingcancolor = value;
                }
            }
        }

        /// <summary>
        /// Gets Or Sets MCNextCanColor
        /// </summary>
        public string MCNextCanColor
        {
            get { return _mcnextcancolor; }
            set
            {
                if (_mcnextcancolor != value && SaveGeneralConfig("MCNextCanColor", value))
                {
                    _mcnextcancolor = value;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        private MixingCabinetsConfig()
        {
            // Order matters: LoadConfigFile must set _xdoc before LoadGeneralConfigs reads General
            // from it. Neither step catches a failure to produce a document, so an exception here
            // escapes Instance and leaves the singleton null, and the next read tries again.
            LoadConfigFile();
            LoadGeneralConfigs();
        }
        #endregion

        #region Singleton Implementation
        /// <summary>
        /// Gets mixing cabinets config instance
        /// </summary>
        public static MixingCabinetsConfig Instance
        {
            get
            {
                // Taking the lock on every read keeps two threads from each constructing an
                // instance, because the constructor touches the file.
                lock (lockobj)
                {
                    if (_mixingcabinetsconfig == null)
                    {
                        _mixingcabinetsconfig = new MixingCabinetsConfig();
                    }
                }
                return _mixingcabinetsconfig;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets all mixing cabinet
        /// </summary>
        /// <returns></returns>
        public List<MixingCabinet> GetAllMixingCabinet()
        {
            // Stays null only briefly: the method returns either the parsed list or, after any
            // exception, an empty list, never null.
            List<MixingCabinet> mixingcabinetlist = null;
            try
            {
                // Builds a summary of every cabinet, sorted by name, with name, dispenser code,
                // layer count (default 1) and column counts. BarrelPositionSet is not filled here;
                // GetMixingCabinet or GetMixingCabinetByName supply it. Because of ToList, one bad
                // ColumnCounts entry in any cabinet throws and the whole result becomes empty.
                mixingcabinetlist = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").Select(s => new MixingCabinet
                {
                    MixingCabinetName = XmlHelper.GetItemValue(s, "MixingCabinetName", ""),
                    DispenserCode = XmlHelper.GetItemValue(s, "DispenserCode", ""),
                    LayerCount = XmlHelper.GetItemValue(s, "LayerCount", 1),
                    ColumnCountDict = GetColumnCountDict(s.Element("ColumnCounts"))
                }).OrderBy(s => s.MixingCabinetName).ToList();
            }
            catch (Exception e)
            {
                mixingcabinetlist = new List<MixingCabinet>();
                XmlHelper.WriteErrorLog(e);
            }
            return mixingcabinetlist;
        }

        /// <summary>
        /// Gets the mixing cabinet
        /// </summary>
        /// <param name="dispensercode"></param>
        /// <returns></returns>
        public MixingCabinet GetMixingCabinet(string dispensercode)
        {
            MixingCabinet mixingcabinet = null;
            try
            {
                // The first cabinet whose DispenserCode equals the argument wins. An empty
                // dispensercode therefore matches the first cabinet with no code bound.
                XElement xemc = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").FirstOrDefault(s => XmlHelper.GetItemValue(s, "DispenserCode", "") == dispensercode);
                if (xemc != null)
                {
                    // The object is created before parsing. If a later step throws, the caught
                    // exception leaves a partly filled cabinet that is still returned. When
                    // nothing matches, null is returned.
                    mixingcabinet = new MixingCabinet();
                    mixingcabinet.MixingCabinetName = XmlHelper.GetItemValue(xemc, "MixingCabinetName", "");
                    mixingcabinet.DispenserCode = XmlHelper.GetItemValue(xemc, "DispenserCode", "");
                    mixingcabinet.LayerCount = XmlHelper.GetItemValue(xemc, "LayerCount", 1);
                    mixingcabinet.ColumnCountDict = GetColumnCountDict(xemc.Element("ColumnCounts"));
                    // Each BarrelPosition text is canister;layer;column. For example, "12;2;3"
                    // gives CanisterId 12, LayerIndex 2 and ColumnIndex 3. RemoveEmptyEntries
                    // makes "12;;2;3" parse the same way. Fewer than three parts, or a non-number,
                    // throws, and the throw is caught below.
                    mixingcabinet.BarrelPositionSet = xemc.Element("BarrelPositions").Elements("BarrelPosition").Select(s =>
                    {
                        string[] data = s.Value.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                        return new BarrelPosition
                        {
                            CanisterId = int.Parse(data[0]),
                            LayerIndex = int.Parse(data[1]),
                            ColumnIndex = int.Parse(data[2])
                        };
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
            return mixingcabinet;
        }

        /// <summary>
        /// Gets the mixing cabinet
        /// </summary>
        /// <param name="mcname"></param>
        /// <returns></returns>
        public MixingCabinet GetMixingCabinetByName(string mcname)
        {
            MixingCabinet mixingcabinet = null;
            try
            {
                // Same as GetMixingCabinet, but it matches on MixingCabinetName. The name check in
                // NewMixingCabinet means a name created through this class appears once.
                XElement xemc = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").FirstOrDefault(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname);
                if (xemc != null)
                {
                    mixingcabinet = new MixingCabinet();
                    mixingcabinet.MixingCabinetName = XmlHelper.GetItemValue(xemc, "MixingCabinetName", "");
                    mixingcabinet.DispenserCode = XmlHelper.GetItemValue(xemc, "DispenserCode", "");
                    mixingcabinet.LayerCount = XmlHelper.GetItemValue(xemc, "LayerCount", 1);
                    mixingcabinet.ColumnCountDict = GetColumnCountDict(xemc.Element("ColumnCounts"));
                    mixingcabinet.BarrelPositionSet = xemc.Element("BarrelPositions").Elements("BarrelPosition").Select(s =>
                    {
                        string[] data = s.Value.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                        return new BarrelPosition
                        {
                            CanisterId = int.Parse(data[0]),
                            LayerIndex = int.Parse(data[1]),
                            ColumnIndex = int.Parse(data[2])
                        };
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
            return mixingcabinet;
        }

        /// <summary>
        /// Creates new a mixing cabinet
        /// </summary>
        /// <param name="mcname"></param>
        /// <param name="layercount"></param>
        /// <param name="columncount"></param>
        /// <returns></returns>
        public bool NewMixingCabinet(string mcname, int layercount, int columncount)
        {
            bool result = false;
            try
            {
                // Read before the range check, so a missing MixingCabinets element throws, is
                // logged, and the method returns false.
                XElement xemcs = _xdoc.Root.Element("MixingCabinets");
                //check request param
                if (layercount <= 0 || columncount <= 0)
                {
                    XmlHelper.WriteSystemLog("New mixing cabinet:The params are out of range.");
                    // The goto leaves the try block for Done, so a rejected request returns false
                    // without touching _xdoc or the file.
                    goto Done;
                }
                //check the mc is already exists
                if (xemcs.Elements("MixingCabinet").Count(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname) > 0)
                {
                    XmlHelper.WriteSystemLog("New mixing cabinet:Mixing cabinet already exists [" + mcname + "].");
                    goto Done;
                }

                XElement xemc = new XElement("MixingCabinet");
                xemc.Add(new XElement("MixingCabinetName", mcname));
                // A new cabinet has no dispenser bound and no barrel positions;
                // AssignBarrelPositions or AssignBarrelPosition set these later.
                xemc.Add(new XElement("DispenserCode", ""));
                xemc.Add(new XElement("LayerCount", layercount));
                //init column counts element
                XElement xeccds = new XElement("ColumnCounts");
                // Layers are numbered from 1, and every layer gets the same width. For example,
                // layercount 3 and columncount 4 give "1;4", "2;4" and "3;4", which
                // GetColumnCountDict later reads as {1:4, 2:4, 3:4}.
                for (int i = 1; i <= layercount; i++)
                {
                    xeccds.Add(new XElement("ColumnCount", i.ToString() + ";" + columncount.ToString()));
                }
                xemc.Add(xeccds);
                xemc.Add(new XElement("BarrelPositions"));
                // The element joins the live document before the save. If SaveConfigFile fails,
                // its reload from disk discards this addition.
                xemcs.Add(xemc);
                result = SaveConfigFile();
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
        Done: return result;
        }

        /// <summary>
        /// Creates new a mixing cabinet
        /// </summary>
        /// <param name="mcname"></param>
        /// <param name="layercount"></param>
        /// <param name="columncounts"></param>
        /// <returns></returns>
        public bool NewMixingCabinet(string mcname, int layercount, List<int> columncounts)
        {
            bool result = false;
            try
            {
                XElement xemcs = _xdoc.Root.Element("MixingCabinets");
                //check request param
                if (layercount <= 0 || columncounts == null || columncounts.Count != layercount || columncounts.Exists(s => s <= 0))
                {
                    XmlHelper.WriteSystemLog("New mixing cabinet:The params are out of range or unqualified.");
                    goto Done;
                }
                //check the mc is already exists
                if (xemcs.Elements("MixingCabinet").Count(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname) > 0)
                {
                    XmlHelper.WriteSystemLog("New mixing cabinet:Mixing cabinet already exists [" + mcname + "].");
                    goto Done;
                }

                XElement xemc = new XElement("MixingCabinet");
                xemc.Add(new XElement("MixingCabinetName", mcname));
                xemc.Add(new XElement("DispenserCode", ""));
                xemc.Add(new XElement("LayerCount", layercount));
                //init column counts element
                XElement xeccds = new XElement("ColumnCounts");
                for (int i = 1; i <= layercount; i++)
                {
                    // Layer i takes columncounts[i - 1]. For example, [4, 6] stores "1;4" and
                    // "2;6", so layers may have different widths.
                    xeccds.Add(new XElement("ColumnCount", i.ToString() + ";" + columncounts[i - 1].ToString()));
                }
                xemc.Add(xeccds);
                xemc.Add(new XElement("BarrelPositions"));
                xemcs.Add(xemc);
                result = SaveConfigFile();
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
        Done: return result;
        }

        /// <summary>
        /// Delete a mixing cabinet
        /// </summary>
        /// <param name="mcname"></param>
        /// <returns></returns>
        public bool DelMixingCabinet(string mcname)
        {
            bool result = false;
            try
            {
                // Only the first cabinet with this name is removed. Its barrel positions and
                // dispenser binding go with it, because they are child elements.
                XElement xemc = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").FirstOrDefault(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname);
                if (xemc == null)
                {
                    XmlHelper.WriteSystemLog("Del mixing cabinet:Mixing cabinet not exists [" + mcname + "].");
                    goto Done;
                }
                xemc.Remove();
                result = SaveConfigFile();
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
        Done: return result;
        }

        /// <summary>
        /// Assign bucket positions for the mixing cabinet
        /// </summary>
        /// <param name="mcname"></param>
        /// <param name="dispensercode"></param>
        /// <param name="bpset"></param>
        /// <returns></returns>
        public bool AssignBarrelPositions(string mcname, string dispensercode, List<BarrelPosition> bpset)
        {
            bool result = false;
            try
            {
                XElement xemc = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").FirstOrDefault(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname);
                if (xemc == null)
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Mixing cabinet not exists [" + mcname + "].");
                    goto Done;
                }
                //check the params is right or not
                if (bpset == null || bpset.Count <= 0)
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Bucket position list is empty.");
                    goto Done;
                }
                // The 0 default means a cabinet with no LayerCount element fails the range check
                // for every position.
                int layercount = XmlHelper.GetItemValue(xemc, "LayerCount", 0);
                Dictionary<int, int> columncountdict = GetColumnCountDict(xemc.Element("ColumnCounts"));
                // The || short-circuits, so columncountdict is indexed only for a layer between 1
                // and layercount. If ColumnCounts has no entry for that layer, the indexer throws
                // KeyNotFoundException, which the catch turns into false. Example: with {1:4,
                // 2:6}, (layer 2, column 6) passes and (layer 1, column 5) is rejected.
                if (bpset.Exists(s => s.LayerIndex < 1 || s.LayerIndex > layercount || s.ColumnIndex < 1 || s.ColumnIndex > columncountdict[s.LayerIndex]))
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Some bucket positions are out of range.");
                    goto Done;
                }
                //check duplicate bucket id
                if (bpset.Select(s => s.CanisterId).Distinct().Count() != bpset.Count)
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Some buckets are repeatting.");
                    goto Done;
                }
                //check duplicate position index
                if (bpset.Select(s => s.LayerIndex.ToString() + ";" + s.ColumnIndex.ToString()).Distinct().Count() != bpset.Count)
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Some positions are repeatting.");
                    goto Done;
                }
                //assign bucket positions
                XElement bpsxe = xemc.Element("BarrelPositions");
                // This replaces rather than merges: every stored position of this cabinet is
                // dropped before the request list is written in its order.
                bpsxe.Elements("BarrelPosition").Remove();
                bpset.ForEach(s => bpsxe.Add(new XElement("BarrelPosition", s.CanisterId.ToString() + ";" + s.LayerIndex.ToString() + ";" + s.ColumnIndex.ToString())));
                //clear the dispensercode binding the mixing cabinet
                XmlHelper.SetItemValue(xemc, "DispenserCode", dispensercode, true);
                // Collected with ToArray before any edit, so the loop changes elements without
                // changing the query it reads from. The mcname test keeps the target cabinet out
                // of the set.
                XElement[] ownxemcs = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").Where(s => XmlHelper.GetItemValue(s, "DispenserCode", "") == dispensercode && XmlHelper.GetItemValue(s, "MixingCabinetName", "") != mcname).ToArray();
                foreach (XElement ownxemc in ownxemcs)
                {
                    // Any other cabinet that held this dispenser code loses both the code and its
                    // positions. After a successful call, only the target cabinet carries the code
                    // among the cabinets stored here.
                    XmlHelper.SetItemValue(ownxemc, "DispenserCode", "", false);
                    ownxemc.Element("BarrelPositions").Elements("BarrelPosition").Remove();
                }
                result = SaveConfigFile();
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
        Done: return result;
        }

        /// <summary>
        /// Assign bucket position for the mixing cabinet
        /// </summary>
        /// <param name="mcname"></param>
        /// <param name="dispensercode"></param>
        /// <param name="barrelpos"></param>
        /// <returns></returns>
        public bool AssignBarrelPosition(string mcname, string dispensercode, BarrelPosition barrelpos)
        {
            bool result = false;
            try
            {
                XElement xemc = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").FirstOrDefault(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname);
                if (xemc == null)
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Mixing cabinet not exists [" + mcname + "].");
                    goto Done;
                }
                //check the params is right or not
                int layercount = XmlHelper.GetItemValue(xemc, "LayerCount", 0);
                Dictionary<int, int> columncountdict = GetColumnCountDict(xemc.Element("ColumnCounts"));
                // Same range rule as the list version; a canister or slot already stored here is
                // rejected below.
                if (barrelpos.LayerIndex < 1 || barrelpos.LayerIndex > layercount || barrelpos.ColumnIndex < 1 || barrelpos.ColumnIndex > columncountdict[barrelpos.LayerIndex])
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Some bucket positions are out of range.");
                    goto Done;
                }
                //check duplicate bucket id or position index
                if (xemc.Element("BarrelPositions").Elements("BarrelPosition").Any(s => s.Value.StartsWith(barrelpos.CanisterId.ToString() + ";") || s.Value.EndsWith(";" + barrelpos.LayerIndex.ToString() + ";" + barrelpos.ColumnIndex.ToString())))
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:The bucket or position is repeatting.");
                    goto Done;
                }
                //assign bucket position
                xemc.Element("BarrelPositions").Add(new XElement("BarrelPosition", barrelpos.CanisterId.ToString() + ";" + barrelpos.LayerIndex.ToString() + ";" + barrelpos.ColumnIndex.ToString()));
                //clear the dispensercode binding the mixing cabinet
                XmlHelper.SetItemValue(xemc, "DispenserCode", dispensercode, true);
                // Same rebinding as the list version: another cabinet that holds this dispenser
                // code is cleared of its code and its positions.
                XElement[] ownxemcs = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").Where(s => XmlHelper.GetItemValue(s, "DispenserCode", "") == dispensercode && XmlHelper.GetItemValue(s, "MixingCabinetName", "") != mcname).ToArray();
                foreach (XElement ownxemc in ownxemcs)
                {
                    XmlHelper.SetItemValue(ownxemc, "DispenserCode", "", false);
                    ownxemc.Element("BarrelPositions").Elements("BarrelPosition").Remove();
                }
                result = SaveConfigFile();
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
        Done: return result;
        }

        /// <summary>
        /// Remove all the bucket positions
        /// </summary>
        public bool ClearBarrelPositions(string mcname)
        {
            bool result = false;
            try
            {
                XElement xemc = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").FirstOrDefault(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname);
                if (xemc == null)
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Mixing cabinet not exists [" + mcname + "].");
                    goto Done;
                }
                //remove all bucket positions
                xemc.Element("BarrelPositions").Elements("BarrelPosition").Remove();
                XmlHelper.SetItemValue(xemc, "DispenserCode", "", false);
                result = SaveConfigFile();
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
        Done: return result;
        }

        /// <summary>
        /// Remove the bucket by bucketid
        /// </summary>
        /// <param name="mcname"></param>
        /// <param name="caniserid"></param>
        /// <returns></returns>
        public bool RemoveBarrelPosition(string mcname, int caniserid)
        {
            bool result = false;
            try
            {
                XElement xemc = _xdoc.Root.Element("MixingCabinets").Elements("MixingCabinet").FirstOrDefault(s => XmlHelper.GetItemValue(s, "MixingCabinetName", "") == mcname);
                if (xemc == null)
                {
                    XmlHelper.WriteSystemLog("Assign barrel positions:Mixing cabinet not exists [" + mcname + "].");
                    goto Done;
                }
                //remove a bucket position
                XElement bmxe = xemc.Element("BarrelPositions").Elements("BarrelPosition").FirstOrDefault(s => s.Value.StartsWith(caniserid.ToString() + ";"));
                // When no position matches, nothing is saved and false is returned. The
                // DispenserCode binding is kept even if this removal empties the list.
                if (bmxe != null)
                {
                    bmxe.Remove();
                    result = SaveConfigFile();
                }
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
        Done: return result;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Load the xml config file
        /// </summary>
        private void LoadConfigFile()
        {
            try
            {
                // Any exception here, such as a missing or unreadable file, falls through to
                // CreateConfigFile, which builds a default document and writes it under the same
                // name.
                _xdoc = XmlHelper.LoadXDocument(Configuration.MixingCabinetsName, true);
            }
            catch (Exception e)
            {
                //create config file by default
                CreateConfigFile();
                XmlHelper.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Creates the xml config file by default value
        /// </summary>
        private void CreateConfigFile()
        {
            try
            {
                // The default file holds a General section filled from the current field values
                // and an empty MixingCabinets element.
                _xdoc = XmlHelper.CreateXDocument("MixingCabinetsConfig");
                _xdoc.Root.Add(new XElement("General",
                    new XElement("MixingCabinetEnable", _mixingcabinetenable),
                    new XElement("ShowBucketReminder", _showbucketreminder),
                    new XElement("LightUpEnable", _lightupenable),
                    new XElement("LayerOrderRule", _layerorderrule),
                    new XElement("MCWorkingCanColor", _mcworkingcancolor),
                    new XElement("MCWaitingCanColor", _mcwaitingcancolor),
                    new XElement("MCNextCanColor", _mcnextcancolor)));
                _xdoc.Root.Add(new XElement("MixingCabinets"));
                XmlHelper.SaveXDocument(_xdoc, Configuration.MixingCabinetsName);
            }
            catch (Exception e)
            {
                // If creation throws, _xdoc keeps whatever it held before, which is null during
                // construction. LoadGeneralConfigs then throws on _xdoc.Root.
                XmlHelper.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Save the xml config file
        /// </summary>
        /// <returns></returns>
        private bool SaveConfigFile()
        {
            bool result = false;
            try
            {
                // Called right before every write, so each successful save goes through
                // SetUpdateAttribute on the document first.
                XmlHelper.SetUpdateAttribute(_xdoc, true);
                XmlHelper.SaveXDocument(_xdoc, Configuration.MixingCabinetsName);
                result = true;
            }
            catch (Exception e)
            {
                //re-load config file
                LoadConfigFile();
                XmlHelper.WriteErrorLog(e);
            }
            return result;
        }

        /// <summary>
        /// Load general config
        /// </summary>
        private void LoadGeneralConfigs()
        {
            // Runs only from the constructor and has no try/catch, so a document without a General
            // element throws NullReferenceException and the instance is not created.
            XElement xeGeneral = _xdoc.Root.Element("General");
            _mixingcabinetenable = XmlHelper.GetItemValue(xeGeneral, "MixingCabinetEnable", 0);
            // Default 1 matches the field initializer, so a missing element and a new file give
            // the same value.
            _showbucketreminder = XmlHelper.GetItemValue(xeGeneral, "ShowBucketReminder", 1);
            _lightupenable = XmlHelper.GetItemValue(xeGeneral, "LightUpEnable", 0);
            _layerorderrule = XmlHelper.GetItemValue(xeGeneral, "LayerOrderRule", 0);
            _mcworkingcancolor = XmlHelper.GetItemValue(xeGeneral, "MCWorkingCanColor", "");
            _mcwaitingcancolor = XmlHelper.GetItemValue(xeGeneral, "MCWaitingCanColor", "");
            _mcnextcancolor = XmlHelper.GetItemValue(xeGeneral, "MCNextCanColor", "");
        }

        /// <summary>
        /// Set general config
        /// </summary>
        /// <param name="configname"></param>
        /// <param name="settingvalue"></param>
        /// <returns></returns>
        private bool SaveGeneralConfig(string configname, int settingvalue)
        {
            bool result = false;
            try
            {
                XElement xeGeneral = _xdoc.Root.Element("General");
                // The file is saved only when SetItemValue returns true. Otherwise false goes back
                // to the property setter, which then keeps its old field value.
                if (XmlHelper.SetItemValue(xeGeneral, configname, settingvalue, true))
                {
                    result = SaveConfigFile();
                }
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
            return result;
        }

        /// <summary>
        /// Set general config
        /// </summary>
        /// <param name="configname"></param>
        /// <param name="settingvalue"></param>
        /// <returns></returns>
        private bool SaveGeneralConfig(string configname, string settingvalue)
        {
            bool result = false;
            try
            {
                XElement xeGeneral = _xdoc.Root.Element("General");
                // String twin of the int overload with the same save-only-on-success rule.
                if (XmlHelper.SetItemValue(xeGeneral, configname, settingvalue, true))
                {
                    result = SaveConfigFile();
                }
            }
            catch (Exception e)
            {
                XmlHelper.WriteErrorLog(e);
            }
            return result;
        }

        /// <summary>
        /// Turns ColumnCount entries "layer;count" into a layer-to-width map. For example, "1;4"
        /// and "2;6" give {1:4, 2:6}. A repeated layer makes Dictionary.Add throw
        /// ArgumentException, and a missing ColumnCounts element makes the foreach throw. Both
        /// surface in the callers' catch blocks.
        /// </summary>
        private Dictionary<int, int> GetColumnCountDict(XElement ccdsxe)
        {
            Dictionary<int, int> dict = new Dictionary<int, int>();
            foreach (XElement ccdxe in ccdsxe.Elements("ColumnCount"))
            {
                string[] data = ccdxe.Value.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                // Only the first two parts are used. For example, "1;4;9" still gives {1:4}, while
                // a single part or a non-number throws.
                dict.Add(int.Parse(data[0]), int.Parse(data[1]));
            }
            return dict;
        }
        #endregion
    }
}
