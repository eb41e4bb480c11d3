/*
 * Holds a driver's canister settings, read from two XML documents that DriverConfigFiles provides.
 * The Cca document supplies a shared BaseInfo block and one Canister element per canister, and the
 * Lev document supplies each canister's current amount. The constructor loads everything at once;
 * after that, setters and CanisterConfig objects change only memory and raise change flags.
 * SaveConfig copies just the flagged parts back into the Cca document and writes it, while
 * CancelSaveConfig re-reads them; a successful save or a cancel clears the flags. Current amounts
 * go straight into the Lev document, through SaveCurrentAmounts or the SaveCurrentAmount callback
 * each canister receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config 
{
    /// <summary>
    /// canisters
    /// </summary>
    internal class CanistersConfig
    {
        /// <summary>
        /// driver files
        /// </summary>
        private DriverConfigFiles driverfiles;

        /// <summary>
        /// whether changed
        /// </summary>
        private bool canistersbasechanged;

        /// <summary>
        /// whether new calibration
        /// </summary>
        private int _newcalibrat = 1;

        /// <summary>
        /// whether check canister position
        /// </summary>
        private int _checkcanisterpostion = 1;

        /// <summary>
        /// check valve direction
        /// </summary>
        private int _checkvalvedirection;

        /// <summary>
        /// empty position
        /// </summary>
        private int _emptyposition;

        /// <summary>
        /// dispense empty position
        /// </summary>
        private int _dispenseemptypos;

        /// <summary>
        /// not enough split
        /// </summary>
        private int _notenoughsplit;

        /// <summary>
        /// multiple outjection
        /// </summary>
        private int _multipleoutjection = 1;

        /// <summary>
        /// dispense order rule
        /// </summary>
        private int _dispenseorderrule;

        /// <summary>
        /// fill offset
        /// </summary>
        private int _filloffset = 4;

        /// <summary>
        /// clean offset
        /// </summary>
        private int _cleanoffset = 2;

        /// <summary>
        /// open big nozzle step
        /// </summary>
        private int _openbignozzlestep;

        /// <summary>
        /// close big nozzle step
        /// </summary>
        private int _closebignozzlestep;

        /// <summary>
        /// open small nozzle step
        /// </summary>
        private int _opensmallnozzlestep;

        /// <summary>
        /// close small nozzle step
        /// </summary>
        private int _closesmallnozzlestep;

        /// <summary>
        /// nozzle init step
        /// </summary>
        private int _nozzleinitstep;

        /// <summary>
        /// nozzle home step
        /// </summary>
        private int _nozzlehomestep;

        /// <summary>
        /// open backflow step
        /// </summary>
        private int _openbackflowstep;

        /// <summary>
        /// close backflow step
        /// </summary>
        private int _closebackflowstep;

        /// <summary>
        /// max barrel
        /// </summary>
        private int _maxbarrel = 2;

        /// <summary>
        /// diff max step
        /// </summary>
        private int _diffmaxstep = 25500;

        /// <summary>
        /// large define amount
        /// </summary>
        private double _largedefineamount = 10;

        /// <summary>
        /// plural min amount
        /// </summary>
        private double _pluralminamount;

        /// <summary>
        /// diff amount
        /// </summary>
        private double _diffamount = 15;

        /// <summary>
        /// critial value
        /// </summary>
        private double _critialvalue = -1;

        /// <summary>
        /// canister set
        /// </summary>
        private List<CanisterConfig> _canisterset;

        /// <summary>
        /// new calibration
        /// </summary>
        public int NewCalibrat
        {
            get { return _newcalibrat; }
            // Every setter in this class follows the same pattern: only a real change of value
            // raises canistersbasechanged, which SaveConfig and CancelSaveConfig read to decide
            // whether BaseInfo is written or re-read. Setting a value back to what was loaded does
            // not lower the flag.
            set
            {
                if (_newcalibrat != value)
                {
                    _newcalibrat = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// whether check canister position
        /// </summary>
        public int CheckCanisterPostion
        {
            get { return _checkcanisterpostion; }
            set
            {
                if (_checkcanisterpostion != value)
                {
                    _checkcanisterpostion = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// whether check valve direction
        /// </summary>
        public int CheckValveDirection
        {
            get { return _checkvalvedirection; }
            set
            {
                if (_checkvalvedirection != value)
                {
                    _checkvalvedirection = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// whether empty position
        /// </summary>
        public int EmptyPosition
        {
            get { return _emptyposition; }
            set
            {
                if (_emptyposition != value)
                {
                    _emptyposition = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// whether dispense empty position
        /// </summary>
        public int DispenseEmptyPos
        {
            get { return _dispenseemptypos; }
            set
            {
                if (_dispenseemptypos != value)
                {
                    _dispenseemptypos = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// whether not enough split
        /// </summary>
        public int NotEnoughSplit
        {
            get { return _notenoughsplit; }
            set
            {
                if (_notenoughsplit != value)
                {
                    _notenoughsplit = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// whether multiple outjection
        /// </summary>
        public int MultipleOutjection
        {
            get { return _multipleoutjection; }
            set
            {
                if (_multipleoutjection != value)
                {
                    _multipleoutjection = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// dispense order rule
        /// </summary>
        public int DispenseOrderRule
        {
            get { return _dispenseorderrule; }
            set
            {
                if (_dispenseorderrule != value)
                {
                    _dispenseorderrule = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// fill offset
        /// </summary>
        public int FillOffset
        {
            // The value 4 is also the fallback in LoadCanistersBaseDatas and the value
            // SetCanistersBaseDatas compares against, so all three places must agree if it
            // changes.
            get { return _filloffset; }
            set
            {
                if (_filloffset != value)
                {
                    _filloffset = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// clean offset
        /// </summary>
        public int CleanOffset
        {
            get { return _cleanoffset; }
            set
            {
                if (_cleanoffset != value)
                {
                    _cleanoffset = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// open big nozzle step
        /// </summary>
        public int OpenBigNozzleStep
        {
            get { return _openbignozzlestep; }
            set
            {
                if (_openbignozzlestep != value)
                {
                    _openbignozzlestep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// close big nozzle step
        /// </summary>
        public int CloseBigNozzleStep
        {
            get { return _closebignozzlestep; }
            set
            {
                if (_closebignozzlestep != value)
                {
                    _closebignozzlestep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// open small nozzle step
        /// </summary>
        public int OpenSmallNozzleStep
        {
            get { return _opensmallnozzlestep; }
            set
            {
                if (_opensmallnozzlestep != value)
                {
                    _opensmallnozzlestep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// close small nozzle step
        /// </summary>
        public int CloseSmallNozzleStep
        {
            get { return _closesmallnozzlestep; }
            set
            {
                if (_closesmallnozzlestep != value)
                {
                    _closesmallnozzlestep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// nozzle init step
        /// </summary>
        public int NozzleInitStep
        {
            get { return _nozzleinitstep; }
            set
            {
                if (_nozzleinitstep != value)
                {
                    _nozzleinitstep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// nozzle home step
        /// </summary>
        public int NozzleHomeStep
        {
            get { return _nozzlehomestep; }
            set
            {
                if (_nozzlehomestep != value)
                {
                    _nozzlehomestep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// open backflow step
        /// </summary>
        public int OpenBackFlowStep
        {
            get { return _openbackflowstep; }
            set
            {
                if (_openbackflowstep != value)
                {
                    _openbackflowstep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// close backflow step
        /// </summary>
        public int CloseBackFlowStep
        {
            get { return _closebackflowstep; }
            set
            {
                if (_closebackflowstep != value)
                {
                    _closebackflowstep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// max barrel
        /// </summary>
        public int MaxBarrel
        {
            // The value 2 appears again as the load fallback and as the comparison value in
            // SetCanistersBaseDatas.
            get { return _maxbarrel; }
            set
            {
                if (_maxbarrel != value)
                {
                    _maxbarrel = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// diff max step
        /// </summary>
        public int DiffMaxStep
        {
            get { return _diffmaxstep; }
            set
            {
                if (_diffmaxstep != value)
                {
                    _diffmaxstep = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// large define amount
        /// </summary>
        public double LargeDefineAmount
        {
            get { return _largedefineamount; }
            set
            {
                // Doubles are compared exactly, so any difference, even one left over from
                // arithmetic, raises the change flag.
                if (_largedefineamount != value)
                {
                    _largedefineamount = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// plural min amount
        /// </summary>
        public double PluralMinAmount
        {
            get { return _pluralminamount; }
            set
            {
                if (_pluralminamount != value)
                {
                    _pluralminamount = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// diff amount
        /// </summary>
        public double DiffAmount
        {
            get { return _diffamount; }
            set
            {
                if (_diffamount != value)
                {
                    _diffamount = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// critial value
        /// </summary>
        public double CritialValue
        {
            // This is the class-wide threshold GetPumpModel uses for any canister whose own
            // CritialValue is negative or that is not in the list. It loads as -1 when the item is
            // absent.
            get { return _critialvalue; }
            set
            {
                if (_critialvalue != value)
                {
                    _critialvalue = value;
                    canistersbasechanged = true;
                }
            }
        }

        /// <summary>
        /// canister set
        /// </summary>
        public List<CanisterConfig> CanisterSet
        {
            // Returns the live list rather than a copy, so callers change canisters in place. Each
            // CanisterConfig keeps its own CanisterChanged flag, which the save and cancel paths
            // inspect.
            get
            {
                return _canisterset;
            }
        }

        /// <summary>
        /// canister count
        /// </summary>
        public int CanisterCount
        {
            get
            {
                // Returns 0 instead of throwing if the list was never built.
                if (_canisterset == null)
                {
                    return 0;
                }
                else
                {
                    return _canisterset.Count;
                }
            }
        }

        /// <summary>
        /// construction function
        /// </summary>
        /// <param name="driverfiles">driverfiles</param>
        internal CanistersConfig(DriverConfigFiles driverfiles)
        {
            // Assigned before LoadDatas, which reads both documents through it. Both CcaXdoc and
            // LevXdoc need a root with a Canisters element, and the Cca one also needs BaseInfo;
            // otherwise the element lookups in the load methods throw.
            this.driverfiles = driverfiles;
            LoadDatas();
        }

        /// <summary>
        /// check amount status
        /// </summary>
        /// <param name="canisterid">canisterid</param>
        /// <param name="amount">amount</param>
        /// <returns>amount status</returns>
        public int GetPumpModel(int canisterid, double amount)
        {
            // A canister id that is not in the list leaves canisterconfig null, and the class-wide
            // CritialValue is used.
            var canisterconfig = _canisterset.FirstOrDefault(s => s.CanisterId == canisterid);

            // A negative per-canister value counts as not set. Example: canister 3 has
            // CritialValue 5 and the class value is -1; amount 4.5 returns 1 and amount 6 returns
            // 2. With both values at -1, any amount of 0 or more returns 2.
            var criticalValue = canisterconfig != null && canisterconfig.CritialValue >= 0 ? canisterconfig.CritialValue : CritialValue;

            // The boundary belongs to model 1: amount 5 against threshold 5 returns 1.
            if (amount <= criticalValue)
            {
                return 1;
            }

            return 2;
        }

        /// <summary>
        /// is Changed
        /// </summary>
        /// <returns>whether changed</returns>
        public bool ConfigIsChanged()
        {
            // This is the same test SaveConfig uses to decide whether to write. A single flagged
            // canister is enough to make the whole configuration count as changed.
            if (canistersbasechanged)
            {
                return true;
            }

            if (_canisterset.Exists(s => s.CanisterChanged))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// save the config
        /// </summary>
        /// <returns>whether save successed</returns>
        public bool SaveConfig()
        {
            bool issaved = false;

            // When nothing is flagged, the method reports success without touching the Cca
            // document or the file.
            if (!canistersbasechanged && !_canisterset.Exists(s => s.CanisterChanged))
            {
                issaved = true;
                return issaved;
            }

            // The Cca document is edited in memory first and only written by CcaSave below. A
            // failing write puts the document back as it was.
            var canistersxe = driverfiles.CcaXdoc.Root.Element("Canisters");
            // Constructing an XElement from another makes a deep copy, so the edits below reach
            // only canistersxe and not the snapshot.
            var savedcanistersxe = new XElement(canistersxe);

            // Only the flagged parts are written into the document. BaseInfo and any canister
            // elements that were not changed keep whatever the document already holds.
            if (canistersbasechanged)
            {
                SetCanistersBaseDatas(canistersxe);
            }

            if (_canisterset.Exists(s => s.CanisterChanged))
            {
                SetCanisterSetDatas(canistersxe);
            }

            // CcaSave's result alone decides success. This method has no try block, so exceptions
            // from the helpers or from CcaSave reach the caller.
            issaved = driverfiles.CcaSave();

            // After a successful save the in-memory values already match the file, so only the
            // change flags are cleared. After a failed save the edits and their flags are kept, so
            // a later save writes them again.
            if (issaved) CancelSave(false);
            else canistersxe.ReplaceWith(savedcanistersxe);

            return issaved;
        }

        /// <summary>
        /// cancel saving config
        /// </summary>
        public void CancelSaveConfig()
        {
            // Passing true makes CancelSave re-read the flagged values from the Cca document
            // before clearing the flags, which discards unsaved edits.
            CancelSave(true);
        }

        /// <summary>
        /// save current amounts
        /// </summary>
        /// <param name="amontdict">amount dict</param>
        /// <returns>whether save success</returns>
        public bool SaveCurrentAmounts(Dictionary<CanisterConfig, double> amontdict)
        {
            var issaved = false;

            try
            {
                var levcanistersxe = driverfiles.LevXdoc.Root.Element("Canisters");

                // Each pair maps a canister object to its new amount. The Lev element is found by
                // that object's CanisterId, not by the object itself.
                foreach (var kvp in amontdict)
                {
                    // Unchanged amounts are skipped, so a dictionary whose values all match leaves
                    // issaved false and causes no file write.
                    if (kvp.Key.CurrentAmount != kvp.Value)
                    {
                        // Memory is updated before the document. If LevSave later fails, the
                        // object keeps the new amount while the file keeps the old one.
                        kvp.Key.SetCurrentAmount(kvp.Value);

                        var levcanisterxe = levcanistersxe.Elements("Canister").FirstOrDefault(s => XmlHelper.GetItemValue(s, "CanisterId", 0) == kvp.Key.CanisterId);

                        if (levcanisterxe == null)
                        {
                            // A canister with no entry in the Lev document gets a new element with
                            // CurrentAmount 0, which the following SetItemValue overwrites.
                            levcanisterxe = new XElement("Canister", new XElement("CanisterId", kvp.Key.CanisterId), new XElement("CurrentAmount", 0));
                            levcanistersxe.Add(levcanisterxe);
                        }
                        XmlHelper.SetItemValue(levcanisterxe, "CurrentAmount", kvp.Value, true);

                        issaved = true;
                    }
                }

                // At this point issaved only means that something changed. With no change, the
                // result is true without a write; otherwise it is the result of one LevSave for
                // the whole batch. For example, three pairs with one changed cause exactly one
                // write.
                issaved = !issaved || driverfiles.LevSave();

            }
            catch (Exception ex)
            {
                // Any exception, including one thrown after some elements were already edited, is
                // logged and reported as false.
                issaved = false;
                XmlHelper.WriteErrorLog(ex);
            }

            return issaved;
        }

        /// <summary>
        /// load datas
        /// </summary>
        private void LoadDatas()
        {
            var ccacanistersxe = driverfiles.CcaXdoc.Root.Element("Canisters");

            var levcanistersxe = driverfiles.LevXdoc.Root.Element("Canisters");

            // Base values are loaded first. The canister list is built from the Cca elements and
            // only takes its amounts from Lev.
            LoadCanistersBaseDatas(ccacanistersxe);

            LoadCanisterSetDatas(ccacanistersxe, levcanistersxe);


        }

        /// <summary>
        /// load the base data
        /// </summary>
        /// <param name="canistersxe">canisters xe</param>
        private void LoadCanistersBaseDatas(XElement canistersxe)
        {
            var baseinfoxe = canistersxe.Element("BaseInfo");

            // Fields are assigned directly, bypassing the setters, so loading never raises
            // canistersbasechanged. The third argument is the fallback, and each matches its
            // field's initializer. CancelSave reuses this method, which overwrites every base
            // field, not only the changed ones.
            _newcalibrat = XmlHelper.GetItemValue(baseinfoxe, "NewCalibrat", 1);
            _checkcanisterpostion = XmlHelper.GetItemValue(baseinfoxe, "CheckCanisterPostion", 1);
            _checkvalvedirection = XmlHelper.GetItemValue(baseinfoxe, "CheckValveDirection", 0);
            _emptyposition = XmlHelper.GetItemValue(baseinfoxe, "EmptyPosition", 0);
            _dispenseemptypos = XmlHelper.GetItemValue(baseinfoxe, "DispenseEmptyPos", 0);
            _notenoughsplit = XmlHelper.GetItemValue(baseinfoxe, "NotEnoughSplit", 0);
            _multipleoutjection = XmlHelper.GetItemValue(baseinfoxe, "MultipleOutjection", 1);
            _dispenseorderrule = XmlHelper.GetItemValue(baseinfoxe, "DispenseOrderRule", 0);
            _filloffset = XmlHelper.GetItemValue(baseinfoxe, "FillOffset", 4);
            _cleanoffset = XmlHelper.GetItemValue(baseinfoxe, "CleanOffset", 2);
            _openbignozzlestep = XmlHelper.GetItemValue(baseinfoxe, "OpenBigNozzleStep", 0);
            _closebignozzlestep = XmlHelper.GetItemValue(baseinfoxe, "CloseBigNozzleStep", 0);
            _opensmallnozzlestep = XmlHelper.GetItemValue(baseinfoxe, "OpenSmallNozzleStep", 0);
            _closesmallnozzlestep = XmlHelper.GetItemValue(baseinfoxe, "CloseSmallNozzleStep", 0);
            _nozzleinitstep = XmlHelper.GetItemValue(baseinfoxe, "NozzleInitStep", 0);
            _nozzlehomestep = XmlHelper.GetItemValue(baseinfoxe, "NozzleHomeStep", 0);
            _openbackflowstep = XmlHelper.GetItemValue(baseinfoxe, "OpenBackFlowStep", 0);
            _closebackflowstep = XmlHelper.GetItemValue(baseinfoxe, "CloseBackFlowStep", 0);
            _maxbarrel = XmlHelper.GetItemValue(baseinfoxe, "MaxBarrel", 2);
            _diffmaxstep = XmlHelper.GetItemValue(baseinfoxe, "DiffMaxStep", 25500);
            _largedefineamount = XmlHelper.GetItemValue(baseinfoxe, "LargeDefineAmount", 10.0);
            _pluralminamount = XmlHelper.GetItemValue(baseinfoxe, "PluralMinAmount", 0.0);
            _diffamount = XmlHelper.GetItemValue(baseinfoxe, "DiffAmount", 15.0);
            _critialvalue = XmlHelper.GetItemValue(baseinfoxe, "CritialValue", -1.0);
        }

        /// <summary>
        /// load canister set datas
        /// </summary>
        /// <param name="ccacanistersxe">cca canisters xe</param>
        /// <param name="levcanistersxe">lev canisters xe</param>
        private void LoadCanisterSetDatas(XElement ccacanistersxe, XElement levcanistersxe)
        {
            // Only canisters present in the Cca document are created; Lev entries with no Cca
            // counterpart are ignored.
            var ccacannisterxes = ccacanistersxe.Elements("Canister");
            var levcanisterxes = levcanistersxe.Elements("Canister");

            _canisterset = new List<CanisterConfig>();

            foreach (var ccae in ccacannisterxes)
            {
                // Both sides read CanisterId with fallback 0, so elements lacking it are treated
                // as id 0. When no Lev element matches, levcanisterxe is null.
                var levcanisterxe = levcanisterxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "CanisterId", 0) == XmlHelper.GetItemValue(ccae, "CanisterId", 0));

                CanisterConfig c = new CanisterConfig(ccae);
                // This callback lets a CanisterConfig write its own amount to the Lev document
                // through SaveCurrentAmount further down.
                c.SaveCurrentAmount = SaveCurrentAmount;
                // The CurrentAmount that the canister took from its Cca element is the fallback
                // when Lev has no amount for it.
                c.SetCurrentAmount(XmlHelper.GetItemValue(levcanisterxe, "CurrentAmount", c.CurrentAmount));

                _canisterset.Add(c);
            }

            // Sorting fixes CanisterSet in id order regardless of element order in the file.
            // OrderBy is stable, so canisters with duplicate ids keep document order.
            _canisterset = _canisterset.OrderBy(s => s.CanisterId).ToList();
        }

        /// <summary>
        /// reload canister set datas
        /// </summary>
        /// <param name="canistersxe">canisters xe</param>
        private void ReLoadCanisterSetDatas(XElement canistersxe)
        {
            // Only flagged canisters re-read their element. The lookup is by id, so a canister
            // whose id has no Canister element passes null to ReLoadCanisterInfo.
            var canisterxes = canistersxe.Elements("Canister");

            foreach (var cc in _canisterset)
            {
                if (cc.CanisterChanged)
                {
                    var canisterxe = canisterxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "CanisterId", 0) == cc.CanisterId);

                    cc.ReLoadCanisterInfo(canisterxe);
                }
            }
        }

        /// <summary>
        /// set canister base datas
        /// </summary>
        /// <param name="canistersxe">canisters xe</param>
        private void SetCanistersBaseDatas(XElement canistersxe)
        {
            // In most calls the last argument to SetItemValue is false when the value equals its
            // load fallback, as with FillOffset 4 or MaxBarrel 2, and, for fallback-0 fields, when
            // the value is not positive. CritialValue passes true only from 0 upward, and
            // NewCalibrat and DispenseOrderRule always pass true.
            var baseinfoxe = canistersxe.Element("BaseInfo");

            XmlHelper.SetItemValue(baseinfoxe, "NewCalibrat", _newcalibrat, true);
            XmlHelper.SetItemValue(baseinfoxe, "CheckCanisterPostion", _checkcanisterpostion, _checkcanisterpostion == 1 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "CheckValveDirection", _checkvalvedirection, _checkvalvedirection > 0);
            XmlHelper.SetItemValue(baseinfoxe, "EmptyPosition", _emptyposition, _emptyposition > 0);
            XmlHelper.SetItemValue(baseinfoxe, "DispenseEmptyPos", _dispenseemptypos, _dispenseemptypos > 0);
            XmlHelper.SetItemValue(baseinfoxe, "NotEnoughSplit", _notenoughsplit, _notenoughsplit > 0);
            XmlHelper.SetItemValue(baseinfoxe, "MultipleOutjection", _multipleoutjection, _multipleoutjection == 1 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "DispenseOrderRule", _dispenseorderrule, true);
            XmlHelper.SetItemValue(baseinfoxe, "FillOffset", _filloffset, _filloffset == 4 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "CleanOffset", _cleanoffset, _cleanoffset == 2 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "OpenBigNozzleStep", _openbignozzlestep, _openbignozzlestep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "CloseBigNozzleStep", _closebignozzlestep, _closebignozzlestep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "OpenSmallNozzleStep", _opensmallnozzlestep, _opensmallnozzlestep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "CloseSmallNozzleStep", _closesmallnozzlestep, _closesmallnozzlestep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "NozzleInitStep", _nozzleinitstep, _nozzleinitstep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "NozzleHomeStep", _nozzlehomestep, _nozzlehomestep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "OpenBackFlowStep", _openbackflowstep, _openbackflowstep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "CloseBackFlowStep", _closebackflowstep, _closebackflowstep > 0);
            XmlHelper.SetItemValue(baseinfoxe, "MaxBarrel", _maxbarrel, _maxbarrel == 2 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "DiffMaxStep", _diffmaxstep, _diffmaxstep == 25500 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "LargeDefineAmount", _largedefineamount, _largedefineamount == 10 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "PluralMinAmount", _pluralminamount, _largedefineamount > 0);
            XmlHelper.SetItemValue(baseinfoxe, "DiffAmount", _diffamount, _diffamount == 15 ? false : true);
            XmlHelper.SetItemValue(baseinfoxe, "CritialValue", _critialvalue, _critialvalue >= 0);
                 
        }

        /// <summary>
        /// set canister set datas
        /// </summary>
        /// <param name="canistersxe">canisters xe</param>
        private void SetCanisterSetDatas(XElement canistersxe)
        {
            // This mirrors ReLoadCanisterSetDatas in the opposite direction: flagged canisters
            // write into their element, found by id, and unflagged ones are left alone.
            var canisterxes = canistersxe.Elements("Canister");

            foreach (var cc in _canisterset)
            {
                if (cc.CanisterChanged)
                {
                    var canisterxe = canisterxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "CanisterId", 0) == cc.CanisterId);

                    cc.SetCanisterInfo(canisterxe);
                }
            }
        }

        /// <summary>
        /// save current amount
        /// </summary>
        /// <param name="canisterid">canister id</param>
        /// <param name="amount">amount</param>
        /// <returns>whether saved</returns>
        private bool SaveCurrentAmount(int canisterid, double amount)
        {
            // This method is handed to every CanisterConfig as its SaveCurrentAmount callback.
            // Unlike SaveCurrentAmounts, each call writes the Lev file for one canister and does
            // not touch the CanisterConfig itself.
            var issaved = false;

            try
            {
                var canistersxe = driverfiles.LevXdoc.Root.Element("Canisters");

                var canxe = canistersxe.Elements("Canister").FirstOrDefault(s => XmlHelper.GetItemValue(s, "CanisterId", 0) == canisterid);

                if (canxe == null)
                {
                    canxe = new XElement("Canister", new XElement("CanisterId", canisterid), new XElement("CurrentAmount", 0));
                    canistersxe.Add(canxe);
                }

                // The Lev file is written only when SetItemValue returns true; otherwise the
                // method returns false without writing.
                if (XmlHelper.SetItemValue(canxe, "CurrentAmount", amount, true))
                {
                    issaved = driverfiles.LevSave();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the canister receives false instead of an exception.
                XmlHelper.WriteErrorLog(ex);
            }

            return issaved;
        }

        /// <summary>
        /// cancel saving
        /// </summary>
        /// <param name="flsg">whether clear</param>
        private void CancelSave(bool flsg)
        {
            // With flsg false (after a successful save), memory already matches the document, so
            // only the flags are reset. With true, the flagged parts are first re-read from the
            // Cca document. That must happen before the reset below, because the flags decide what
            // gets reloaded.
            if (flsg)
            {
                var canistersxe = driverfiles.CcaXdoc.Root.Element("Canisters");

                if (canistersbasechanged)
                {
                    LoadCanistersBaseDatas(canistersxe);
                }

                if (_canisterset.Exists(s => s.CanisterChanged))
                {
                    ReLoadCanisterSetDatas(canistersxe);
                }
            }

            // Cleared last, so ConfigIsChanged returns false until a setter or a canister raises a
            // flag again.
            canistersbasechanged = false;

            _canisterset.ForEach(s => { s.CanisterChanged = false; });
        }


    }
}
