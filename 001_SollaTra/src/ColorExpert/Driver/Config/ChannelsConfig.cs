/*
 * Keeps the driver's channel settings in memory, loaded from three XML documents held by
 * DriverConfigFiles. Shared base values and per-channel entries come from the Cca document, last
 * dispense times from the Lev document and calibration points from the Cal document. The base
 * property setters raise one shared change flag only when a value really differs, while each
 * ChannelConfig tracks its own flag. SaveChannelsConfig writes the flagged data into the Cca XML
 * and saves it, and CancelSaveChannelsConfig reloads the flagged data from that XML instead.
 * Calibration points and dispense times are saved to the Cal and Lev documents by separate paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using System.Xml.Linq;
using SollaTra.ColorExpert.LanguageKeys;

namespace SollaTra.ColorExpert.Driver.Config
{
    internal class ChannelsConfig
    {
        private DriverConfigFiles driverfiles;
        /// <summary>
        /// Raised by any base property setter that receives a new value. It is cleared only in
        /// CancelSaveChannels, which runs after a successful save or on cancel. Loading writes the
        /// backing fields directly, so a freshly loaded object reports no change.
        /// </summary>
        private bool channelsbasechanged = false;
        /// <summary>
        /// Each base property below follows the same pattern. The setter returns early on an equal
        /// value, so assigning the current value again leaves the change flag untouched. Each
        /// initializer matches the fallback that LoadChannelsBaseDatas passes for the same key.
        /// </summary>
        private int _checkpumppostion = 1;
        public int CheckPumpPostion
        {
            get { return _checkpumppostion; }
            set
            {
                if (_checkpumppostion == value) return;
                _checkpumppostion = value;
                channelsbasechanged = true;
            }
        }

        private int _recirculationtimes = 1;
        public int RecirculationTimes
        {
            get { return _recirculationtimes; }
            set
            {
                if (_recirculationtimes == value) return;
                _recirculationtimes = value;
                channelsbasechanged = true;
            }
        }

        private int _recirculationstep = 0;
        public int RecirculationStep
        {
            get { return _recirculationstep; }
            set
            {
                if (_recirculationstep == value) return;
                _recirculationstep = value;
                channelsbasechanged = true;
            }
        }

        private int _recirculationspeed = 0;
        public int RecirculationSpeed
        {
            get { return _recirculationspeed; }
            set
            {
                if (_recirculationspeed == value) return;
                _recirculationspeed = value;
                channelsbasechanged = true;
            }
        }

        private int _exhaustingairtimes = 0;
        public int ExhaustingAirTimes
        {
            get { return _exhaustingairtimes; }
            set
            {
                if (_exhaustingairtimes == value) return;
                _exhaustingairtimes = value;
                channelsbasechanged = true;
            }
        }

        private int _exhaustingairspeed = 0;
        public int ExhaustingAirSpeed
        {
            get { return _exhaustingairspeed; }
            set
            {
                if (_exhaustingairspeed == value) return;
                _exhaustingairspeed = value;
                channelsbasechanged = true;
            }
        }

        private int _dripdelay = 10;
        public int DripDelay
        {
            get { return _dripdelay; }
            set
            {
                if (_dripdelay == value) return;
                _dripdelay = value;
                channelsbasechanged = true;
            }
        }

        private int _motordelay = 10;
        public int MotorDelay
        {
            get { return _motordelay; }
            set
            {
                if (_motordelay == value) return;
                _motordelay = value;
                channelsbasechanged = true;
            }
        }

        private double _diffvolume = 0;
        public double DiffVolume
        {
            get { return _diffvolume; }
            set
            {
                // The comparison is exact, so a double that differs only by rounding still counts
                // as a change.
                if (_diffvolume == value) return;
                _diffvolume = value;
                channelsbasechanged = true;
            }
        }

        private int _diffspeed = 0;
        public int DiffSpeed
        {
            get { return _diffspeed; }
            set
            {
                if (_diffspeed == value) return;
                _diffspeed = value;
                channelsbasechanged = true;
            }
        }

        private double _ratingamount = 0;
        public double RatingAmount
        {
            get { return _ratingamount; }
            set
            {
                if (_ratingamount == value) return;
                _ratingamount = value;
                channelsbasechanged = true;
            }
        }

        private int _ratingstep = 0;
        public int RatingStep
        {
            get { return _ratingstep; }
            set
            {
                if (_ratingstep == value) return;
                _ratingstep = value;
                channelsbasechanged = true;
            }
        }

        private double _purgeamount = 0.3;
        public double PurgeAmount
        {
            get { return _purgeamount; }
            set
            {
                if (_purgeamount == value) return;
                _purgeamount = value;
                channelsbasechanged = true;
            }
        }

        private int _purgeinterval = 72;
        public int PurgeInterval
        {
            get { return _purgeinterval; }
            set
            {
                if (_purgeinterval == value) return;
                _purgeinterval = value;
                channelsbasechanged = true;
            }
        }

        private int _extrasteps = 0;
        public int ExtraSteps
        {
            get { return _extrasteps; }
            set
            {
                if (_extrasteps == value) return;
                _extrasteps = value;
                channelsbasechanged = true;
            }
        }

        private int _homesteps = 0;
        public int HomeSteps
        {
            get { return _homesteps; }
            set
            {
                if (_homesteps == value) return;
                _homesteps = value;
                channelsbasechanged = true;
            }
        }

        private int _suckbackstep = 0;
        public int SuckBackStep
        {
            get { return _suckbackstep; }
            set
            {
                if (_suckbackstep == value) return;
                _suckbackstep = value;
                channelsbasechanged = true;
            }
        }

        private int _vacuumminstep = 0;
        public int VacuumMinStep
        {
            get { return _vacuumminstep; }
            set
            {
                if (_vacuumminstep == value) return;
                _vacuumminstep = value;
                channelsbasechanged = true;
            }
        }

        private int _isapchannel = 0;
        public int IsAPChannel
        {
            get { return _isapchannel; }
            set
            {
                if (_isapchannel == value) return;
                _isapchannel = value;
                channelsbasechanged = true;
            }
        }

        /// <summary>
        /// Rebuilt by LoadChannelSetDatas and sorted ascending by ChannelId.
        /// ChannelsConfigIsChanged, the save methods and CancelSaveChannels use it without a null
        /// check; the constructor always assigns it.
        /// </summary>
        private List<ChannelConfig> _channelset;
        public List<ChannelConfig> ChannelSet { get { return _channelset; } }
        public int ChannelCount { get { return _channelset == null ? 0 : _channelset.Count; } }

        /// <summary>
        /// Loads at once from the documents already held by driverfiles. Each
        /// Root.Element("Channels") and BaseInfo lookup is used without a null check, so those
        /// elements must exist.
        /// </summary>
        internal ChannelsConfig(DriverConfigFiles driverfiles)
        {
            this.driverfiles = driverfiles;
            LoadDatas();
        }

        #region public functions
        /// <summary>
        /// Returns the distinct Pos values of every channel that has the given canister id, in
        /// first-seen order. Returns an empty list when no channel matches.
        /// </summary>
        public List<int> GetPosIds(int canisterid)
        {
            List<int> poslist = new List<int>();
            if (_channelset != null)
            {
                poslist = _channelset.Where(s => s.CanisterId == canisterid).Select(s => s.Pos).Distinct().ToList();
            }
            return poslist;
        }

        /// <summary>
        /// Takes the smallest calibration Amount over all channels of the canister. The 0.015 value
        /// is only a fallback and not a cap: points 0.05 and 0.1 give 0.05, while points 0.02, 0.5
        /// and 0.01 give 0.01.
        /// </summary>
        public double GetMinCalPoint(int canisterid)
        {
            double minamount = 0.015;
            if (_channelset != null)
            {
                // When no channel has this canister id or those channels have no calibration
                // points, the 0.015 fallback is returned.
                minamount = _channelset.Where(s => s.CanisterId == canisterid).SelectMany(s => s.CalibrationDatas).Select(s => s.Amount).DefaultIfEmpty(minamount).Min();
            }
            return minamount;
        }

        /// <summary>
        /// True when a base value or any single channel has an unsaved change.
        /// </summary>
        public bool ChannelsConfigIsChanged()
        {
            if (channelsbasechanged) return true;
            return _channelset.Exists(s => s.ChannelChanged);
        }

        /// <summary>
        /// Returns true without touching the file when nothing is flagged. Otherwise it edits the
        /// live Cca Channels element and then saves the document.
        /// </summary>
        public bool SaveChannelsConfig()
        {
            bool result = false;
            if (!channelsbasechanged && !_channelset.Exists(s => s.ChannelChanged))
            {
                result = true;
                return result;
            }
            XElement channelsxe = driverfiles.CcaXdoc.Root.Element("Channels");
            // The XElement copy constructor makes a deep copy. That copy is the only way back to
            // the pre-edit XML if the save fails.
            XElement savedchannelsxe = new XElement(channelsxe);
            if (channelsbasechanged) SetChannelsBaseDatas(channelsxe);
            if (_channelset.Exists(s => s.ChannelChanged)) SetChannelSetDatas(channelsxe);
            // If CcaSave fails, the document is put back as it was and the changed values and
            // their change flags are kept, so a later save writes them again.
            result = driverfiles.CcaSave();
            // On success the XML already matches memory, so CancelSaveChannels(false) only clears
            // the base flag and every channel flag.
            if (result) CancelSaveChannels(false);
            else channelsxe.ReplaceWith(savedchannelsxe);
            return result;
        }

        public void CancelSaveChannelsConfig()
        {
            CancelSaveChannels(true);
        }

        /// <summary>
        /// Same as SaveCalibratorDatas with an empty addzeropumpmodels array.
        /// </summary>
        public FuncResult SaveCalibratorData(List<CheckData> chechdatas, double minamount, bool isnewall)
        {
            return SaveCalibratorDatas(chechdatas, minamount, isnewall);
        }
        /// <summary>
        /// Checks every channel's points before writing any of them, so one invalid channel leaves
        /// the Cal document unchanged. Any exception, including one from a missing channel id, is
        /// logged and returned as a failure with an empty ErrorCode.
        /// </summary>
        public FuncResult SaveCalibratorDatas(List<CheckData> chechdatas, double minamount, bool isnewall, params int[] addzeropumpmodels)
        {
            FuncResult funcresult = new FuncResult();

            try
            {
                if (chechdatas == null || chechdatas.Count <= 0)
                {
                    funcresult.IsSuccess = false;
                    funcresult.ErrorCode = DACCValidKeys.CanNotSaveDutToNoCalibratData;
                    funcresult.ErrorText = "Check calibrator data failed:calibrator data count=0.";
                    XmlHelper.WriteSystemLog("Check calibrator data failed:calibrator data count=0");
                    return funcresult;
                }
                Dictionary<ChannelConfig, List<CheckData>> configdict = new Dictionary<ChannelConfig, List<CheckData>>();

                // The input is grouped by channel. Each group is sorted by Step before it is
                // checked; for example, steps 300, 100 and 200 become 100, 200 and 300.
                List<int> chsidlist = chechdatas.Select(s => s.ChannelId).Distinct().ToList();
                foreach (var chsid in chsidlist)
                {
                    List<CheckData> calibratorlist = chechdatas.Where(s => s.ChannelId == chsid).OrderBy(s => s.Step).ToList();
                    // First throws when no configured channel has this id, and that exception
                    // lands in the catch below.
                    ChannelConfig channelconfig = _channelset.First(s => s.ChannelId == chsid);
                    // The list goes in by ref, so CheckCalibratorData may replace it. The list it
                    // hands back is the one stored and written. Its FuncResult becomes the
                    // returned object.
                    funcresult = channelconfig.CheckCalibratorData(ref calibratorlist, minamount, isnewall, addzeropumpmodels);
                    if (!funcresult.IsSuccess) return funcresult;
                    configdict.Add(channelconfig, calibratorlist);
                }

                // Written only after all channels have passed their checks.
                SetCalibratorData(configdict);
                // IsSuccess is overwritten with the file save result. Any other fields set by the
                // last check are kept.
                funcresult.IsSuccess = driverfiles.CalSave();
                if (!funcresult.IsSuccess)
                {
                    // On failure, each affected channel reads its calibration data again from the
                    // current Cal document.
                    ReLoadCalibratorData(configdict);
                }
            }
            catch (Exception exc)
            {
                funcresult.IsSuccess = false;
                funcresult.ErrorCode = "";
                funcresult.ErrorText = exc.Message;
                XmlHelper.WriteErrorLog(exc);
            }
            return funcresult;
        }

        /// <summary>
        /// Sets the same time on every given channel and adds a Lev Channel element for any channel
        /// that lacks one. All of it is saved at once. An empty list returns true without saving;
        /// otherwise the result is that of LevSave. A null list is caught and returns false.
        /// </summary>
        public bool SaveLastDispenseTimes(List<ChannelConfig> channels, DateTime datetime)
        {
            bool result = false;
            try
            {
                XElement channelsxe = driverfiles.LevXdoc.Root.Element("Channels");
                channels.ForEach(s =>
                {
                    s.SetLastDispenseTime(datetime);
                    XElement channelxe = channelsxe.Elements("Channel").FirstOrDefault(c => XmlHelper.GetItemValue(c, "ChannelId", 0) == s.ChannelId);
                    if (channelxe == null)
                    {
                        channelxe = new XElement("Channel", new object[] {
                            new XElement("ChannelId", s.ChannelId),
                            new XElement("LastDispenseTime", "")
                        });
                        channelsxe.Add(channelxe);
                    }
                    XmlHelper.SetItemValue(channelxe, "LastDispenseTime", datetime, true);
                    result = true;
                });
                // When result is still false no channel was touched, so the save is skipped and
                // true is returned.
                result = !result || driverfiles.LevSave();
            }
            catch (Exception exc)
            {
                result = false;
                XmlHelper.WriteErrorLog(exc);
            }
            return result;
        }
        #endregion public functions

        #region load datas
        /// <summary>
        /// Reads the three documents. Base values come first, then channels, each joined to its Lev
        /// and Cal entries by ChannelId.
        /// </summary>
        private void LoadDatas()
        {
            XElement ccachannelsxe = driverfiles.CcaXdoc.Root.Element("Channels");
            XElement levchannelsxe = driverfiles.LevXdoc.Root.Element("Channels");
            XElement calchannelsxe = driverfiles.CalXdoc.Root;
            LoadChannelsBaseDatas(ccachannelsxe);
            LoadChannelSetDatas(ccachannelsxe, levchannelsxe, calchannelsxe);
        }
        /// <summary>
        /// Assigns the backing fields, not the properties, so the change flag is not raised.
        /// CancelSaveChannels also relies on this to discard edits. A missing key takes the
        /// fallback given here.
        /// </summary>
        private void LoadChannelsBaseDatas(XElement channelsxe)
        {
            XElement baseinfoxe = channelsxe.Element("BaseInfo");
            _checkpumppostion = XmlHelper.GetItemValue(baseinfoxe, "CheckPumpPostion", 1);
            _recirculationtimes = XmlHelper.GetItemValue(baseinfoxe, "RecirculationTimes", 1);
            _recirculationstep = XmlHelper.GetItemValue(baseinfoxe, "RecirculationStep", 0);
            _recirculationspeed = XmlHelper.GetItemValue(baseinfoxe, "RecirculationSpeed", 0);
            _exhaustingairtimes = XmlHelper.GetItemValue(baseinfoxe, "ExhaustingAirTimes", 0);
            _exhaustingairspeed = XmlHelper.GetItemValue(baseinfoxe, "ExhaustingAirSpeed", 0);
            _dripdelay = XmlHelper.GetItemValue(baseinfoxe, "DripDelay", 10);
            _motordelay = XmlHelper.GetItemValue(baseinfoxe, "MotorDelay", 10);
            _diffvolume = XmlHelper.GetItemValue(baseinfoxe, "DiffVolume", 0.0);
            _diffspeed = XmlHelper.GetItemValue(baseinfoxe, "DiffSpeed", 0);
            _ratingamount = XmlHelper.GetItemValue(baseinfoxe, "RatingAmount", 0.0);
            _ratingstep = XmlHelper.GetItemValue(baseinfoxe, "RatingStep", 0);
            _purgeamount = XmlHelper.GetItemValue(baseinfoxe, "PurgeAmount", 0.3);
            _purgeinterval = XmlHelper.GetItemValue(baseinfoxe, "PurgeInterval", 72);
            _extrasteps = XmlHelper.GetItemValue(baseinfoxe, "ExtraSteps", 0);
            _homesteps = XmlHelper.GetItemValue(baseinfoxe, "HomeSteps", 0);
            _suckbackstep = XmlHelper.GetItemValue(baseinfoxe, "SuckBackStep", 0);
            _vacuumminstep = XmlHelper.GetItemValue(baseinfoxe, "VacuumMinStep", 0);
            _isapchannel = XmlHelper.GetItemValue(baseinfoxe, "IsAPChannel", 0);
        }
        /// <summary>
        /// Only Cca channels create entries. Lev and Cal elements whose ChannelId has no Cca
        /// channel are ignored. A missing ChannelId reads as 0, so two unnumbered elements would
        /// match each other.
        /// </summary>
        private void LoadChannelSetDatas(XElement ccachannelsxe, XElement levchannelsxe, XElement calchannelsxe)
        {
            IEnumerable<XElement> ccachannelxes = ccachannelsxe.Elements("Channel");
            IEnumerable<XElement> levchannelxes = levchannelsxe.Elements("Channel");
            IEnumerable<XElement> calchannelxes = calchannelsxe.Elements("Channel");
            _channelset = new List<ChannelConfig>();
            foreach (XElement ccachannelxe in ccachannelxes)
            {
                XElement levchannelxe = levchannelxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "ChannelId", 0) == XmlHelper.GetItemValue(ccachannelxe, "ChannelId", 0));
                XElement calchannelxe = calchannelxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "ChannelId", 0) == XmlHelper.GetItemValue(ccachannelxe, "ChannelId", 0));
                ChannelConfig channelconfig = new ChannelConfig(ccachannelxe, calchannelxe);
                // Lets each channel save its own dispense time through SaveLastDispenseTime
                // without going through this class's public methods.
                channelconfig.SaveLastDispenseTime = SaveLastDispenseTime;
                // The channel's current LastDispenseTime is passed as the fallback, so it is kept
                // when the Lev document has no value.
                channelconfig.SetLastDispenseTime(XmlHelper.GetItemValue(levchannelxe, "LastDispenseTime", channelconfig.LastDispenseTime));
                _channelset.Add(channelconfig);
            }
            // Sorting makes the channel order independent of element order in the Cca file.
            _channelset = _channelset.OrderBy(s => s.ChannelId).ToList();
        }
        /// <summary>
        /// Called on cancel. Only flagged channels read their values back from the Cca Channels
        /// element, matched by ChannelId.
        /// </summary>
        private void ReLoadChannelSetDatas(XElement channelsxe)
        {
            IEnumerable<XElement> channelxes = channelsxe.Elements("Channel");
            foreach (ChannelConfig cc in _channelset)
            {
                if (!cc.ChannelChanged) continue;
                XElement channelxe = channelxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "ChannelId", 0) == cc.ChannelId);
                cc.ReLoadChannelInfo(channelxe);
            }
        }
        /// <summary>
        /// Reads calibration data again from the Cal document for each channel in the dictionary,
        /// matching elements by ChannelId.
        /// </summary>
        private void ReLoadCalibratorData(Dictionary<ChannelConfig, List<CheckData>> configdict)
        {
            IEnumerable<XElement> channelxes = driverfiles.CalXdoc.Root.Elements("Channel");
            foreach (var pair in configdict)
            {
                XElement channelxe = channelxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "ChannelId", 0) == pair.Key.ChannelId);
                pair.Key.ReLoadCalibratorData(channelxe);
            }
        }
        #endregion load datas

        #region set datas
        /// <summary>
        /// The last argument is true only when a value differs from the fallback
        /// LoadChannelsBaseDatas uses for the same key. That is != for CheckPumpPostion,
        /// RecirculationTimes, DripDelay, MotorDelay, PurgeAmount and PurgeInterval, and &gt; 0 for
        /// the rest, so a negative value passes false just as zero does.
        /// </summary>
        private void SetChannelsBaseDatas(XElement channelsxe)
        {
            XElement baseinfoxe = channelsxe.Element("BaseInfo");
            XmlHelper.SetItemValue(baseinfoxe, "CheckPumpPostion", _checkpumppostion, _checkpumppostion != 1);
            XmlHelper.SetItemValue(baseinfoxe, "RecirculationTimes", _recirculationtimes, _recirculationtimes != 1);
            XmlHelper.SetItemValue(baseinfoxe, "RecirculationStep", _recirculationstep, _recirculationstep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "RecirculationSpeed", _recirculationspeed, _recirculationspeed > 0);
            XmlHelper.SetItemValue(baseinfoxe, "ExhaustingAirTimes", _exhaustingairtimes, _exhaustingairtimes > 0);
            XmlHelper.SetItemValue(baseinfoxe, "ExhaustingAirSpeed", _exhaustingairspeed, _exhaustingairspeed > 0);
            XmlHelper.SetItemValue(baseinfoxe, "DripDelay", _dripdelay, _dripdelay != 10);
            XmlHelper.SetItemValue(baseinfoxe, "MotorDelay", _motordelay, _motordelay != 10);
            XmlHelper.SetItemValue(baseinfoxe, "DiffVolume", _diffvolume, _diffvolume > 0);
            XmlHelper.SetItemValue(baseinfoxe, "DiffSpeed", _diffspeed, _diffspeed > 0);
            XmlHelper.SetItemValue(baseinfoxe, "RatingAmount", _ratingamount, _ratingamount > 0);
            XmlHelper.SetItemValue(baseinfoxe, "RatingStep", _ratingstep, _ratingstep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "PurgeAmount", _purgeamount, _purgeamount != 0.3);
            XmlHelper.SetItemValue(baseinfoxe, "PurgeInterval", _purgeinterval, _purgeinterval != 72);
            XmlHelper.SetItemValue(baseinfoxe, "ExtraSteps", _extrasteps, _extrasteps > 0);
            XmlHelper.SetItemValue(baseinfoxe, "HomeSteps", _homesteps, _homesteps > 0);
            XmlHelper.SetItemValue(baseinfoxe, "SuckBackStep", _suckbackstep, _suckbackstep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "VacuumMinStep", _vacuumminstep, _vacuumminstep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "IsAPChannel", _isapchannel, _isapchannel > 0);
        }
        /// <summary>
        /// Writes only flagged channels into their Cca Channel elements, matched by ChannelId.
        /// </summary>
        private void SetChannelSetDatas(XElement channelsxe)
        {
            IEnumerable<XElement> channelxes = channelsxe.Elements("Channel");
            foreach (ChannelConfig cc in _channelset)
            {
                if (!cc.ChannelChanged) continue;
                XElement channelxe = channelxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "ChannelId", 0) == cc.ChannelId);
                cc.SetChannelInfo(channelxe);
            }
        }
        
        /// <summary>
        /// Writes each checked and sorted list into the Cal element whose ChannelId matches its
        /// channel. It does not save the file; SaveCalibratorDatas calls CalSave afterwards.
        /// </summary>
        private void SetCalibratorData(Dictionary<ChannelConfig, List<CheckData>> configdict)
        {
            IEnumerable<XElement> channelxes = driverfiles.CalXdoc.Root.Elements("Channel");
            foreach (var pair in configdict)
            {
                XElement channelxe = channelxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "ChannelId", 0) == pair.Key.ChannelId);
                pair.Key.SetCalibratorData(channelxe, pair.Value);
            }
        }
        #endregion set datas


        #region save datas
        /// <summary>
        /// Given to each ChannelConfig as its SaveLastDispenseTime delegate. It finds or creates
        /// the Lev Channel element for the id and saves the document only when SetItemValue returns
        /// true. Otherwise, or on an exception that is logged, it returns false.
        /// </summary>
        private bool SaveLastDispenseTime(int channelid, DateTime lasttime)
        {
            bool result = false;
            try
            {
                XElement levXdoc_Channels = driverfiles.LevXdoc.Root.Element("Channels");
                XElement chXe = levXdoc_Channels.Elements("Channel").FirstOrDefault(s => XmlHelper.GetItemValue(s, "ChannelId", 0) == channelid);
                if (chXe == null)
                {
                    chXe = new XElement("Channel", new object[] {
                        new XElement("ChannelId", channelid),
                        new XElement("LastDispenseTime", "")
                    });
                    levXdoc_Channels.Add(chXe);
                }
                if (XmlHelper.SetItemValue(chXe, "LastDispenseTime", lasttime, true))
                {
                    result = driverfiles.LevSave();
                }
            }
            catch (System.Exception exc)
            {
                XmlHelper.WriteErrorLog(exc);
            }
            return result;
        }
        #endregion save datas

        #region private functions
        /// <summary>
        /// With flag true, any flagged data is reloaded from the current Cca Channels element,
        /// which drops the in-memory edits. With flag false, the data is left as it is. Both cases
        /// then clear every flag.
        /// </summary>
        private void CancelSaveChannels(bool flag)
        {
            if (flag)
            {
                XElement channelsxe = driverfiles.CcaXdoc.Root.Element("Channels");
                if (channelsbasechanged)
                {
                    LoadChannelsBaseDatas(channelsxe);
                }
                if (_channelset.Exists(s => s.ChannelChanged))
                {
                    ReLoadChannelSetDatas(channelsxe);
                }
            }
            // The flags are cleared only after the reload, because the reload checks them to
            // choose what to reload. Clearing them first would skip the reload.
            channelsbasechanged = false;
            _channelset.ForEach(s => s.ChannelChanged = false);
        }
        #endregion private functions
    }
}
