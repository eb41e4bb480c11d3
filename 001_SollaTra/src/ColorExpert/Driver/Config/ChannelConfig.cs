/*
 * Holds one dispensing channel's settings and its calibration points, each pairing a motor step
 * count with a liquid amount, and reads them from and writes them back to two XML elements.
 * Property setters raise channelchanged only when a value really changes, so the owner can tell
 * when SetChannelInfo needs to run. The calibration list is kept sorted by Step.
 * GetStepsByCalibration and GetAmountByCalibration convert between amount and steps along a
 * straight line through two points picked by GetLinePrams, and GetSpeedsByStep picks speeds from
 * the same list. New point sets go through CheckCalibratorData and are then stored by
 * SetCalibratorData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// 通道配置信息类
    /// 2016-11-15 第一次重构
    /// </summary>
    internal class ChannelConfig
    {
        //通道属性是否有被更改
        private bool channelchanged = false;

        /// <summary>
        /// Numeric settings loaded by LoadChannelDatas with 0 as fallback; SetChannelInfo passes
        /// each one with a flag that is true only when the value is above zero.
        /// </summary>
        private int _dripdelay = 0;		//滴累延迟
        private int _motordelay = 0;		//电机延迟
        private double _ratingamount = 0;	//校准液体积
        private int _ratingstep = 0;		//校准液步数
        private double _purgeamount = 0;	//养生液体积
        private int _purgeinterval = 0;		//养生间隔小时
        //FC1 2016.3.6
        private int _extrasteps = 0;     //复位步数
        private int _homesteps = 0;	//拷贝目标步数
        private int _suckbackstep = 0;  //回吸步数
        private int _vacuumminstep = 0; //最小真空步数
        //FC1 2016/2/1 每个通道最近一次排放时间
        private DateTime _lastdispensetime = DateTime.Now;
        //每个通道矫正时间
        private DateTime _calibrationdate= DateTime.Now;
        //每个矫正数据
        private List<CheckData> _calibrationdatas;

        #region 构造函数  
        /// <summary>
        /// 构造函数
        /// </summary>
        internal ChannelConfig(XElement channelxe, XElement calibratorxe)
        {
            // Channel data must load first: CreateCheckData stamps every parsed point with
            // _channelid, which only LoadChannelDatas sets.
            LoadChannelDatas(channelxe);
            LoadCalibratorData(calibratorxe);
        }
        #endregion

        #region 属性字段
        //2016-11-15 改变为只读属性
        /// <summary>  通道ID   </summary>
        public int ChannelId { get { return _channelid; } }
        /// <summary>
        /// Read-only from outside; only LoadChannelDatas assigns it, with 1 when the element is
        /// absent.
        /// </summary>
        private int _channelid = 1;

        //2016-11-15 属性或者方法能修改通道属性值，必须标记属性被更改，插入，保存的时候再做属性
        /// <summary>  罐ID   </summary>
        public int CanisterId
        {
            get { return _canisterid; }
            set
            {
                // Comparing before assigning keeps an unchanged value from raising channelchanged;
                // every settable property below follows the same pattern.
                if (_canisterid != value)
                {
                    _canisterid = value;
                    channelchanged = true;
                }
            }
        }
        private int _canisterid = 1;

        /// <summary>  通道罐的位置   </summary>
        public int Pos
        {
            get { return _pos; }
            set
            {
                if (_pos != value)
                {
                    _pos = value;
                    channelchanged = true;
                }
            }
        }
        private int _pos = 1;

        /// <summary>  通道使用的泵的类型  P1-200  P1-20  专用泵：P2  </summary>
        public string PumpType 
        {
            get { return _pumptype; }
            set
            {
                if (_pumptype != value)
                {
                    _pumptype = value;
                    channelchanged = true;
                }
            }
        }
        private string _pumptype = "P1-200";

        /// <summary> 阀门使用旧阀门，还是新阀门，7，斜阀； 0老阀门，10新阀门  
        /// 20150408：存储数据库是的值为0 1了；应该改为：0旧阀门新阀门 13 14 ；实际值应该为13 14，通过int转化一下</summary>
        public int PumpModel
        {
            get { return _pumpmodel; }
            set
            {
                if (_pumpmodel != value)
                {
                    _pumpmodel = value;
                    channelchanged = true;
                }
            }
        }
        /// <summary>
        /// Default matches the fallback in LoadChannelDatas; CheckCalibratorData looks this value
        /// up in addzeropumpmodels to decide whether a (0,0) point is added.
        /// </summary>
        private int _pumpmodel = 2;   

        /// <summary>  校正方案FIC1   </summary>
        public string CorrectionScheme
        {
            get { return _correctionscheme; }
            set
            {
                if (_correctionscheme != value)
                {
                    _correctionscheme = value;
                    channelchanged = true;
                }
            }
        }
        private string _correctionscheme = "";

        /// <summary>  滴累延迟   </summary>
        public int DripDelay
        {
            get { return _dripdelay; }
            set
            {
                if (_dripdelay != value)
                {
                    _dripdelay = value;
                    channelchanged = true;
                }
            }
        }

        //FC1 取消不用 2016/2/25 (旧版本 ：07/10/2013增加)电机延迟
        public int MotorDelay
        {
            get { return _motordelay; }
            set 
            {
                if (_motordelay != value)
                {
                    _motordelay = value;
                    channelchanged = true;
                }
            }
        }

        //FC1 取消不用 2016/2/25 校准液体积
        public double RatingAmount
        {
            get { return _ratingamount; }
            set
            {
                if (_ratingamount != value)
                {
                    _ratingamount = value;
                    channelchanged = true;
                }
            }
        }

        //FC1 取消不用 2016/2/25
        public int RatingStep
        {
            get { return _ratingstep; }
            set 
            {
                if (_ratingstep != value)
                {
                    _ratingstep = value;
                    channelchanged = true;
                }
            }
        }

        //FC1 取消不用 2016/2/25
        public double PurgeAmount
        {
            get { return _purgeamount; }
            set 
            {
                if (_purgeamount != value)
                {
                    _purgeamount = value;
                    channelchanged = true;
                }
            }
        }

        //FC1 取消不用 2016/2/25
        public int PurgeInterval
        {
            get { return _purgeinterval; }
            set
            {
                if (_purgeinterval != value)
                {
                    _purgeinterval = value;
                    channelchanged = true;
                }
            }
        }

        //FC1 bychange
        public int ExtraSteps
        {
            get { return _extrasteps; }
            set 
            {
                if (_extrasteps != value)
                {
                    _extrasteps = value;
                    channelchanged = true;
                }
            }
        }
        //FC1 bychange
        public int HomeSteps
        {
            get { return _homesteps; }
            set 
            {
                if (_homesteps != value)
                {
                    _homesteps = value;
                    channelchanged = true;
                }
            }
        }

        //FC1
        public int SuckBackStep
        {
            get { return _suckbackstep; }
            set 
            {
                if (_suckbackstep != value)
                {
                    _suckbackstep = value;
                    channelchanged = true;
                }
            }
        }

        //FC1
        public int VacuumMinStep
        {
            get { return _vacuumminstep; }
            set 
            {
                if (_vacuumminstep != value)
                {
                    _vacuumminstep = value;
                    channelchanged = true;
                }
            }
        }


        //FC1最近一次排放时间（矫正时间）2016/2/1
        public DateTime LastDispenseTime 
        {
            get { return _lastdispensetime; }
            set
            {
                // Short-circuit order matters: the callback is called only for a different time,
                // and the field changes only when a callback is assigned and returns true for
                // (channel id, new time); otherwise the assignment is silently dropped.
                if (_lastdispensetime != value && SaveLastDispenseTime != null && SaveLastDispenseTime(_channelid, value))
                {
                    _lastdispensetime = value;
                }
            }
        }
        /// <summary>  通道矫正时间  </summary>
        public DateTime CalibrationDate
        {
            // Changed only by LoadCalibratorData (stored value) and SetCalibratorData (current
            // time).
            get { return _calibrationdate; }
        }

        //FC1 每个通道矫正数据 2016-11-21
        public List<CheckData> CalibrationDatas
        {
            // Hands out the field itself, so edits by a caller change the data used for
            // conversions; SetCalibratorData refills this same instance, while a reload swaps in a
            // new one.
            get { return _calibrationdatas; }
        }
        #endregion

        #region 外部接口
        //FC1 2016-11-6 通道设置最近一次排放时间
        internal Func<int, DateTime, bool> SaveLastDispenseTime { get; set; }

        //FC1 通道属性是否被更改 
        internal bool ChannelChanged
        {
            // Nothing in this class clears the flag, not even a reload; only this setter resets
            // it.
            get { return channelchanged; }
            set { channelchanged = value; }
        }

        //FC1 根据通道矫正数据计算实际添加的步数
        public int GetStepsByCalibration(double amount)
        {
            // Example with points (amount 0, step 0), (1.0, 100), (2.0, 180) and amount 1.5:
            // GetLinePrams picks (1.0,100) and (2.0,180), so a = 80 and b = 20, and the result is
            // 80 × 1.5 + 20 = 140.
            double steps = 0;
            // A zero or negative amount, or a channel with no points, gives 0 steps.
            if (amount <= 0 || _calibrationdatas == null || _calibrationdatas.Count <= 0)
                steps = 0;
            else
            {
                double a, b;
                //获取矫正数据所生成直线的参数y=a*x+b  a：斜率 b：截距
                GetLinePrams(amount, out a, out b);
                // Math.Round defaults to rounding halves to even, so 140.5 becomes 140 and 141.5
                // becomes 142.
                steps = Math.Round(a * amount + b);
                // A non-positive result, for example when extrapolating below the first point,
                // falls back to the first point's ratio: with first point (0.5, 40) and amount
                // 0.25 this gives round(0.25 × 40 / 0.5) = 20. If the first point is (0,0), the
                // result is 0.
                if (steps <= 0)
                {
                    //计算步数错误，则按第一个点的数据计算
                    CheckData first = _calibrationdatas.First();
                    if (first.Amount > 0 && first.Step > 0)
                        steps = Math.Round(amount * first.Step / first.Amount);
                    else
                        steps = 0;
                }
            }
            return (int)steps;
        }

        //FC1 根据通道矫正数据计算实际添加的液体量
        public double GetAmountByCalibration(int step)
        {
            // Inverse of GetStepsByCalibration. With the same points and step 140, the step-keyed
            // GetLinePrams picks (100, 1.0) and (180, 2.0), so a = 0.0125 and b = −0.25, and the
            // amount is 0.0125 × 140 − 0.25 = 1.5.
            double quantity = 0;
            if (step <= 0 || _calibrationdatas == null || _calibrationdatas.Count <= 0)
                quantity = 0;
            else
            {
                double a, b;
                //获取矫正数据所生成直线的参数y=a*x+b  a：斜率 b：截距
                GetLinePrams(step, out a, out b);
                quantity = a * step + b;
                // Same fallback as for steps: the first point's amount-per-step ratio, or 0 when
                // that point has a zero amount or step.
                if (quantity <= 0)
                {
                    //计算容量错误，则按第一个点的数据计算
                    CheckData first = _calibrationdatas.First();
                    if (first.Amount > 0 && first.Step > 0)
                        quantity = step * first.Amount / first.Step;
                    else
                        quantity = 0;
                }
            }
            // Three decimals, the same precision CreatePoint writes to XML.
            return Math.Round(quantity, 3);
        }

        //FC1 根据指定步数获取速度值 2016-11-22
        public KeyValuePair<int, int> GetSpeedsByStep(int step)
        {
            // Key is UpSpeed and Value is DownSpeed; (5,5) is returned when the channel has no
            // points.
            KeyValuePair<int, int> output = new KeyValuePair<int, int>(5, 5);
            if (_calibrationdatas != null && _calibrationdatas.Count > 0)
            {
                //最大值
                CheckData max = _calibrationdatas.Last();
                // A step beyond the largest calibrated step uses the last point's speeds.
                // Otherwise the first point with Step ≥ step wins: with points at 0, 100 and 180,
                // step 120 takes the 180 point and step 100 takes the 100 point.
                if (max.Step < step)
                    output = new KeyValuePair<int, int>(max.UpSpeed, max.DownSpeed);
                else
                {
                    foreach (CheckData item in _calibrationdatas)
                    {
                        if (item.Step >= step)
                        {
                            output = new KeyValuePair<int, int>(item.UpSpeed, item.DownSpeed);
                            break;
                        }
                    }
                }
            }
            return output;
        }

        //FC1 检查并合并矫正数据 2016/11/10 最后一行下排时：假如已存在（最后一行 ，最后一行+1），则不检查
        internal FuncResult CheckCalibratorData(ref List<CheckData> chechdatas, double minamount, bool isnewall, int[] addzeropumpmodels)
        {
            // Starts as success; each check below overwrites the result with its own error code
            // and text, and stops at the first failure.
            FuncResult fr = new FuncResult();
            fr.IsSuccess = true;
            // When not replacing the whole set, existing points are merged unless the new set
            // already has the same step or that step + 1. Example: existing steps 100 and 180 with
            // a new point at 101 keeps 180 but drops 100.
            if (!isnewall)
            {
                //合并原有数据
                //如果原矫正数据在新数据的下一步骤也在检查数据里，这样计算出的矫正关系将异常，需要删除
                foreach (CheckData data in _calibrationdatas)
                {
                    if (!chechdatas.Exists(s => s.Step == data.Step || s.Step == data.Step + 1))
                        chechdatas.Add(data);
                }
                //排序 
                chechdatas = chechdatas.OrderBy(s => s.Step).ToList();
            }
            //泵型号为0时（蠕动泵），只用人工添加 2016-10-11
            if (addzeropumpmodels.Contains(_pumpmodel))
            {
                //蠕动泵增加：第一个点为添加（0，0） 2016-10-08
                if (!chechdatas.Exists(s => s.Amount == 0 && s.Step == 0))
                {
                    CheckData adddata = new CheckData()
                    {
                        ChannelId = _channelid,
                        Step = 0,
                        Amount = 0,
                        UpSpeed = chechdatas[0].UpSpeed,
                        DownSpeed = chechdatas[0].DownSpeed
                    };
                    chechdatas.Insert(0, adddata);
                }
            }

            // Fewer than two points after merging and insertion can't define a line, so the set is
            // rejected.
            if (chechdatas.Count <= 1)
            {
                fr.IsSuccess = false;
                fr.ErrorCode = SollaTra.ColorExpert.LanguageKeys.DACCValidKeys.ChechDataCountMustGreatOne;
                fr.ErrorText = "Check calibrator data failed:a new correction, there should be at least two calibration points."; 
                XmlHelper.WriteSystemLog("Check calibrator data failed:a new correction, there should be at least two calibration points.");
            }
            else
            {
                for (int i = 0; i < chechdatas.Count; i++)
                {
                    // Only a (0,0) point at index 0 is exempt from the minimum-amount check; a
                    // (0,0) point anywhere else fails it.
                    if (i == 0 && chechdatas[i].Amount == 0 && chechdatas[i].Step == 0)
                    {
                        //第一步骤为（0，0）时不检查 2016-03-18 
                        continue;
                    }
                    // Every other amount must be strictly above minamount; an amount equal to it
                    // fails.
                    if (chechdatas[i].Amount <= minamount)
                    {
                        fr.IsSuccess = false;
                        fr.ErrorCode = SollaTra.ColorExpert.LanguageKeys.DACCValidKeys.ChechDataAmountMustGreatZero;
                        fr.ErrorText = "Check calibrator data failed:amount<=minamount.";
                        XmlHelper.WriteSystemLog("Check calibrator data failed:amount<=minamount.");
                        break;
                    }
                    else if (i + 1 < chechdatas.Count)
                    {
                        if (chechdatas[i].Amount >= chechdatas[i + 1].Amount || chechdatas[i].Step >= chechdatas[i + 1].Step)
                        {
                            fr.IsSuccess = false;
                            fr.ErrorCode = SollaTra.ColorExpert.LanguageKeys.DACCValidKeys.ChechDataStepAmount;
                            fr.ErrorText = "[(" + chechdatas[i].ChannelId + ";" + chechdatas[i].Step + ";" + chechdatas[i].Amount.ConvertDoubleToStringWithCurent() + ");(" + chechdatas[i + 1].ChannelId + ";" + chechdatas[i + 1].Step + ";" + chechdatas[i + 1].Amount.ConvertDoubleToStringWithCurent() + ")]";
                            XmlHelper.WriteSystemLog("Check calibrator data failed:amount for small step>=amount for big step.");
                            break;
                        }
                    }
                }
            }
            return fr;
        }

        //FC1 设置最近排放时间（矫正时间）2016/2/1
        internal void SetLastDispenseTime(DateTime lasttime)
        {
            // Sets the time directly, bypassing the SaveLastDispenseTime callback and the changed
            // flag.
            _lastdispensetime = lasttime;
        }

        /// <summary>
        /// 2016-11-15 设置通道信息
        /// </summary>
        /// <param name="channelxe"></param>
        internal void SetChannelInfo(XElement channelxe)
        {
            // Writes the in-memory values into the channel element. The first five are always
            // flagged true, the numeric ones only when positive. channelchanged is left as it is.
            XmlHelper.SetItemValue(channelxe, "CanisterId", _canisterid, true);
            XmlHelper.SetItemValue(channelxe, "Pos", _pos, true);
            XmlHelper.SetItemValue(channelxe, "PumpType", _pumptype, true);
            XmlHelper.SetItemValue(channelxe, "PumpModel", _pumpmodel, true);
            XmlHelper.SetItemValue(channelxe, "CorrectionScheme", _correctionscheme, true);
            XmlHelper.SetItemValue(channelxe, "DripDelay", _dripdelay, _dripdelay > 0);
            XmlHelper.SetItemValue(channelxe, "MotorDelay", _motordelay, _motordelay > 0);
            XmlHelper.SetItemValue(channelxe, "RatingAmount", _ratingamount, _ratingamount > 0);
            XmlHelper.SetItemValue(channelxe, "RatingStep", _ratingstep, _ratingstep > 0);
            XmlHelper.SetItemValue(channelxe, "PurgeAmount", _purgeamount, _purgeamount > 0);
            XmlHelper.SetItemValue(channelxe, "PurgeInterval", _purgeinterval, _purgeinterval > 0);
            //FC1
            XmlHelper.SetItemValue(channelxe, "ExtraSteps", _extrasteps, _extrasteps > 0);
            XmlHelper.SetItemValue(channelxe, "HomeSteps", _homesteps, _homesteps > 0);
            XmlHelper.SetItemValue(channelxe, "SuckBackStep", _suckbackstep, _suckbackstep > 0);
            XmlHelper.SetItemValue(channelxe, "VacuumMinStep", _vacuumminstep, _vacuumminstep > 0);
        }
        /// <summary>
        /// 2016-11-15 设置校准信息
        /// </summary>
        /// <param name="calibratorxe"></param>
        internal void SetCalibratorData(XElement calibratorxe, List<CheckData> chechdatas)
        {
            //设置修改时间
            _calibrationdate = DateTime.Now;

            //设置值
            _calibrationdatas.Clear();
            // The list is cleared and refilled rather than replaced, so references obtained from
            // CalibrationDatas see the new points. Each point is rebuilt as a new CheckData, so
            // later edits to the caller's items don't reach the stored data. No validation happens
            // here; CheckCalibratorData is where increasing steps and amounts are checked.
            List<CheckData> datas = chechdatas.OrderBy(s => s.Step).Select(s => new CheckData() { ChannelId = s.ChannelId, Step = s.Step, Amount = s.Amount, UpSpeed = s.UpSpeed, DownSpeed = s.DownSpeed }).ToList();
            _calibrationdatas.AddRange(datas);
            //写入数据库
            XmlHelper.SetItemValue(calibratorxe, "CalibrationDate", _calibrationdate, true);
            // The calibrator element must already contain a Calibration child: Element returns
            // null otherwise, and RemoveAll would then throw before any points are written.
            XElement calibrationxe = calibratorxe.Element("Calibration");
            calibrationxe.RemoveAll();
            // Points are written in step order, so a later LoadCalibratorData reads back the same
            // sequence.
            foreach (CheckData item in _calibrationdatas)
	        {
                calibrationxe.Add(CreatePoint(item));
	        }
        }

        /// <summary>
        /// 2016-11-15 重新加载通道信息
        /// </summary>
        /// <param name="channelxe"></param>
        internal void ReLoadChannelInfo(XElement channelxe)
        {
            // Re-reads every channel field from XML but leaves channelchanged untouched, so an
            // earlier change flag survives the reload.
            LoadChannelDatas(channelxe);
        }
        /// <summary>
        /// 2016-11-15 重新加载校准信息
        /// </summary>
        /// <param name="calibratorxe"></param>
        internal void ReLoadCalibratorData(XElement calibratorxe)
        {
            // Assigns a new list instance, so a list obtained earlier from CalibrationDatas no
            // longer follows the stored data.
            LoadCalibratorData(calibratorxe);
        }
        #endregion

        #region 内部私有方法
        /// <summary>
        /// 2016-11-21 加载通道属性信息
        /// </summary>
        /// <param name="channelxe"></param>
        private void LoadChannelDatas(XElement channelxe)
        {
            // The fallback values passed here match the field initialisers, so a missing element
            // leaves a field at its initial value.
            _channelid = XmlHelper.GetItemValue(channelxe, "ChannelId", 1);
            _canisterid = XmlHelper.GetItemValue(channelxe, "CanisterId", 1);
            _pos = XmlHelper.GetItemValue(channelxe, "Pos", 1);
            _pumptype = XmlHelper.GetItemValue(channelxe, "PumpType", "P1-200");
            _pumpmodel = XmlHelper.GetItemValue(channelxe, "PumpModel", 2);
            _correctionscheme = XmlHelper.GetItemValue(channelxe, "CorrectionScheme", ""); 
            _dripdelay = XmlHelper.GetItemValue(channelxe, "DripDelay", 0); 
            _motordelay = XmlHelper.GetItemValue(channelxe, "MotorDelay", 0); 
            _ratingamount = XmlHelper.GetItemValue(channelxe, "RatingAmount", 0.0); 
            _ratingstep = XmlHelper.GetItemValue(channelxe, "RatingStep", 0); 
            _purgeamount = XmlHelper.GetItemValue(channelxe, "PurgeAmount", 0.0); 
            _purgeinterval = XmlHelper.GetItemValue(channelxe, "PurgeInterval", 0);
            //FC1
            _extrasteps = XmlHelper.GetItemValue(channelxe, "ExtraSteps", 0);
            _homesteps = XmlHelper.GetItemValue(channelxe, "HomeSteps", 0);
            _suckbackstep = XmlHelper.GetItemValue(channelxe, "SuckBackStep", 0);
            _vacuumminstep = XmlHelper.GetItemValue(channelxe, "VacuumMinStep", 0);
        }
        /// <summary>
        /// 2016-11-21  加载校准属性信息
        /// </summary>
        /// <param name="calibratorxe"></param>
        private void LoadCalibratorData(XElement calibratorxe)
        {
            // A missing date falls back to new DateTime(), which is DateTime.MinValue.
            _calibrationdate = XmlHelper.GetItemValue(calibratorxe, "CalibrationDate", new DateTime());
            XElement calibrationxe = calibratorxe.Element("Calibration");
            // Each Point child's text becomes one CheckData. Sorting by Step restores the order
            // that the interpolation and speed lookup depend on.
            _calibrationdatas = calibrationxe.Elements("Point").Select(s => CreateCheckData(s.Value)).OrderBy(x=>x.Step).ToList();
        }

        /// <summary>
        /// 2016-12-1 点矫正数据字符串转化为一个点数据实体，数据格式："0,5.001,8,8
        /// </summary>
        /// <param name="datasstr"></param>
        /// <returns></returns>
        private CheckData CreateCheckData(string datasstr)
        {
            CheckData point = new CheckData();
            // Text such as "120,1.250,6,7" gives Step 120, Amount 1.25, UpSpeed 6 and DownSpeed 7.
            // Empty entries are removed, so a doubled comma shifts the later fields. Fewer than
            // four fields throws IndexOutOfRangeException, and non-integer steps or speeds make
            // Int32.Parse throw.
            string[] strs = datasstr.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            point.ChannelId = _channelid;
            point.Step = Int32.Parse(strs[0]);
            point.Amount = strs[1].ConvertStringToDoubleWithEn(3);
            point.UpSpeed = Int32.Parse(strs[2]);
            point.DownSpeed = Int32.Parse(strs[3]);
            return point;
        }

        /// <summary>
        /// 矫正点数据换为字符串
        /// </summary>
        /// <returns></returns>
        private XElement CreatePoint(CheckData data)
        {
            //20160720与A8一致修改,之前是使用一位小数存储。现要3位小数存储
            return new XElement("Point", data.Step.ToString() + "," + data.Amount.ConvertDoubleToStringWithEn(3) + "," + data.UpSpeed.ToString() + "," + data.DownSpeed.ToString());
        }

        /// <summary>
        /// 2016-9-18 获取矫正数据生成的直线的参数
        /// </summary>
        private void GetLinePrams(double amount, out double a, out double b)
        {
            // x is the amount and y is the step. With one point, the line runs from the origin
            // through it. Below the first amount the first two points are used, above the last
            // amount the last two, and inside the range the bracketing pair. An exact match uses
            // the origin and that point, so the result equals its step: amount 1.0 on point (1.0,
            // 100) gives a = 100, b = 0, which yields 100.
            double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
            if (_calibrationdatas.Count == 1)
            {
                x1 = 0;
                y1 = 0;
                x2 = _calibrationdatas[0].Amount;
                y2 = _calibrationdatas[0].Step;
            }
            else if (_calibrationdatas[0].Amount > amount)
            {
                x1 = _calibrationdatas[0].Amount;
                y1 = _calibrationdatas[0].Step;
                x2 = _calibrationdatas[1].Amount;
                y2 = _calibrationdatas[1].Step;
            }
            else if (_calibrationdatas[_calibrationdatas.Count - 1].Amount < amount)
            {
                x1 = _calibrationdatas[_calibrationdatas.Count - 2].Amount;
                y1 = _calibrationdatas[_calibrationdatas.Count - 2].Step;
                x2 = _calibrationdatas[_calibrationdatas.Count - 1].Amount;
                y2 = _calibrationdatas[_calibrationdatas.Count - 1].Step;
            }
            else
            {
                for (int i = 0; i < _calibrationdatas.Count; i++)
                {
                    if (_calibrationdatas[i].Amount > amount)
                    {
                        x1 = _calibrationdatas[i - 1].Amount;
                        y1 = _calibrationdatas[i - 1].Step;
                        x2 = _calibrationdatas[i].Amount;
                        y2 = _calibrationdatas[i].Step;
                        break;
                    }
                    else if (_calibrationdatas[i].Amount == amount)
                    {
                        x1 = 0;
                        y1 = 0;
                        x2 = _calibrationdatas[i].Amount;
                        y2 = _calibrationdatas[i].Step;
                        break;
                    }
                }
            }
            // Slope in steps per unit amount, with the intercept taken through (x1, y1).
            a = (y2 - y1) / (x2 - x1);
            b = y1 - a * x1;
        }
        /// <summary>
        /// 2016-9-18 获取矫正数据生成的直线的参数
        /// </summary>
        private void GetLinePrams(int step, out double a, out double b)
        {
            // Same point selection, keyed by step instead of amount; it yields amount = a × step +
            // b, so x and y swap roles in the formulas at the end.
            double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
            if (_calibrationdatas.Count == 1)
            {
                x1 = 0;
                y1 = 0;
                x2 = _calibrationdatas[0].Amount;
                y2 = _calibrationdatas[0].Step;
            }
            else if (_calibrationdatas[_calibrationdatas.Count - 1].Step < step)
            {
                x1 = _calibrationdatas[_calibrationdatas.Count - 2].Amount;
                y1 = _calibrationdatas[_calibrationdatas.Count - 2].Step;
                x2 = _calibrationdatas[_calibrationdatas.Count - 1].Amount;
                y2 = _calibrationdatas[_calibrationdatas.Count - 1].Step;
            }
            else if (_calibrationdatas[0].Step > step)
            {
                x1 = _calibrationdatas[0].Amount;
                y1 = _calibrationdatas[0].Step;
                x2 = _calibrationdatas[1].Amount;
                y2 = _calibrationdatas[1].Step;
            }
            else
            {
                for (int i = 0; i < _calibrationdatas.Count; i++)
                {
                    // The first point whose step exceeds the target closes the bracket with its
                    // predecessor. The target is at least the first step here, so i − 1 is valid
                    // whenever this branch runs.
                    if (_calibrationdatas[i].Step > step)
                    {
                        x1 = _calibrationdatas[i - 1].Amount;
                        y1 = _calibrationdatas[i - 1].Step;
                        x2 = _calibrationdatas[i].Amount;
                        y2 = _calibrationdatas[i].Step;
                        break;
                    }
                    else if (_calibrationdatas[i].Step == step)
                    {
                        x1 = 0;
                        y1 = 0;
                        x2 = _calibrationdatas[i].Amount;
                        y2 = _calibrationdatas[i].Step;
                        break;
                    }
                }
            }
            // Amount per step with the intercept taken through (y1, x1); for the bracket (100,
            // 1.0)–(180, 2.0) this gives a = 0.0125 and b = −0.25.
            a = (x2 - x1) / (y2 - y1);
            b = x1 - a * y1;
        }
        #endregion
    }
}
