/*
 * Picks one IScale driver from the configured scale set and adds retry, stop and status handling
 * around it. A constructor finds the ScaleConfig by type or name, and InitScaleDriver builds the
 * matching driver. If nothing matches, the error is logged and the driver stays null, so later
 * calls return their defaults. Weighing and taring repeat the driver call up to ReadDegree times,
 * with DelayTime waits. They stop on a non-NaN value, when the driver declines a retry, or when
 * StopScale clears scalestate. The manual driver is fed by NoticeInputWeight subscribers or a file
 * exchange.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    internal class ScaleManage
    {
        #region CONSTANTS 定义常数

        /// <summary>
        /// 等待信号文件 用于模拟称量重量
        /// </summary>
        private const String READYFILE = "ready.sig";
        /// <summary>
        /// 模拟称量反馈重量文件
        /// </summary>
        private const String WEIGHTFILLE = "readweight.wg";

        #endregion
        #region FIELDS 声明字段
        /// <summary>
        /// 称量驱动
        /// </summary>
        private IScale scaledriver = null;
        /// <summary>
        /// 天清配置参数
        /// </summary>
        private ScaleConfig config = null;
        /// <summary>
        /// 天称状态
        /// </summary>
        private bool scalestate = false;
        #endregion
        #region PROPERTIES 声明属性
        /// <summary>
        /// 天称状态码
        /// <remarks>
        /// 5:Success,no feedback;
        /// 0:Success;1:Send Error;2:Receive Error;
        /// 3:Receive EOF;4:PowerOn/PowerOff Error;10:Tare Error;
        /// 11:Zero Reset Error;12:Weight Error;13:Open Error
        /// </remarks>
        /// </summary>
        public Int32 OperationStatus { get; private set; }
        #endregion
        #region DELEGATES AND EVENTS 声明委托和事件
        /// <summary>
        /// 输入重量委托
        /// 返回重量值
        /// 如果是NaN则继续模拟
        /// </summary>
        /// <returns></returns>
        public event InputWeightHandler NoticeInputWeight;
        #endregion
        #region CONSTRUCTORS 构造方法
        public ScaleManage(ScaleType scaletype)
        {
            try
            {
                // FirstOrDefault returns null when no entry matches; config.ScaleType then throws,
                // and the catch logs it and leaves scaledriver null. With duplicate types, the
                // first entry wins.
                config = CalibratorConfig.Instance.ScaleSet.FirstOrDefault(s => s.ScaleType == scaletype);
                InitScaleDriver(config.ScaleType);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        public ScaleManage(string scalename)
        {
            try
            {
                // Same lookup by ScaleName; with duplicate names, the first entry wins.
                config = CalibratorConfig.Instance.ScaleSet.FirstOrDefault(s => s.ScaleName == scalename);
                InitScaleDriver(config.ScaleType);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        #endregion
        #region METHODS 公开的方法
        /// <summary>
        /// 打开称
        /// </summary>
        /// <param name="istare"></param>
        /// <returns></returns>
        public Boolean OpenScale(Boolean istare)
        {
            Boolean result = false;
            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    // A null port name makes the driver fall back to config.PortName.
                    result = scaledriver.OpenScale(null);
                    if (result)
                    {
                        // With power control enabled, the scale is switched on and no tare is done
                        // even when istare is true, so the result reflects only the power-on call.
                        // With neither power nor tare, OperationStatus stays 0.
                        if (config != null && config.EnablePower == 1)
                        {
                            result = scaledriver.PowerOnScale();
                            OperationStatus = scaledriver.OperationStatus;
                        }
                        else if (istare)
                        {
                            // Tare success means TareScale returned a number, so a no-feedback
                            // tare that returns 0 counts as success.
                            result = !Double.IsNaN(TareScale());
                            OperationStatus = scaledriver.OperationStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 打开称
        /// </summary>
        /// <param name="portname"></param>
        /// <param name="istare"></param>
        /// <returns></returns>
        public Boolean OpenScale(String portname, Boolean istare)
        {
            Boolean result = false;
            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    // Same sequence as OpenScale(Boolean) but with an explicit port. In And_Scale
                    // and Denver_Scale, a null or empty name still falls back to config.PortName.
                    result = scaledriver.OpenScale(portname);
                    if (result)
                    {
                        if (config != null && config.EnablePower == 1)
                        {
                            result = scaledriver.PowerOnScale();
                            OperationStatus = scaledriver.OperationStatus;
                        }
                        else if (istare)
                        {
                            result = !Double.IsNaN(TareScale());
                            OperationStatus = scaledriver.OperationStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 关闭称
        /// </summary>
        /// <returns></returns>
        public Boolean CloseScale()
        {
            Boolean result = false;
            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    // Power is switched off before the port closes, because the command needs the
                    // open port. The return value is only the close result, so a failed power-off
                    // still returns true if closing succeeds.
                    if (config != null && config.EnablePower == 1)
                    {
                        scaledriver.PowerOffScale();
                        OperationStatus = scaledriver.OperationStatus;
                    }
                    result = scaledriver.CloseScale();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 获得重量
        /// </summary>
        /// <returns></returns>
        public Double GetWeight()
        {
            Double Weight = 0;
            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    int readno = 0;
                    // scalestate is re-armed on each call, so a StopScale issued before this call
                    // has no effect; one issued during the loop stops it before the next try.
                    scalestate = true;
                    // Example: with ReadDegree 3 and DelayTime 200, three NaN reads with retry
                    // allowed sleep 600 ms in total and yield 0. With ReadDegree 0 or less, no
                    // read happens and 0 is returned.
                    while (scalestate && readno < CalibratorConfig.Instance.ReadDegree)
                    {
                        readno++;
                        // The delay comes before every read, including the first.
                        Thread.Sleep(CalibratorConfig.Instance.DelayTime);
                        Weight = scaledriver.GetWeight();
                        if (!Double.IsNaN(Weight) || !scaledriver.IsNeedRetry())
                            break;
                    }
                    //1.3.1称量返回NaN会程序异常
                    if (Double.IsNaN(Weight)) Weight = 0;
                    // Because NaN was replaced by 0 just above, OperationStatus is how callers
                    // learn that the read failed.
                    OperationStatus = scaledriver.OperationStatus;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }

            return Weight;
        }
        /// <summary>
        /// 获得重量无延迟
        /// </summary>
        /// <returns></returns>
        public Double GetWeightNoDelay()
        {
            Double Weight = 0;
            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    int readno = 0;
                    scalestate = true;
                    while (scalestate && readno < CalibratorConfig.Instance.ReadDegree)
                    {
                        readno++;
                        // Unlike GetWeight, the first read happens at once and DelayTime follows
                        // each failed try, including the last. Three NaN reads with DelayTime 200
                        // therefore still sleep 600 ms.
                        Weight = scaledriver.GetWeight();
                        if (!Double.IsNaN(Weight) || !scaledriver.IsNeedRetry())
                            break;
                        else
                            Thread.Sleep(CalibratorConfig.Instance.DelayTime);
                    }
                    //1.3.1称量返回NaN会程序异常
                    if (Double.IsNaN(Weight)) Weight = 0;
                    OperationStatus = scaledriver.OperationStatus;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }

            return Weight;
        }
        /// <summary>
        /// 去皮
        /// 去皮是和天平相关联的概念， 去皮是以按tare为起点，
        /// 当开始计算时，按零点计算， 当此期间输入物质的重量后，图形显示的重量被叠加上，
        /// 按tare后的重量则是图形的输入重量变化的增量
        /// </summary>
        /// <returns></returns>
        public Boolean ThrowTare()
        {
            Boolean result = false;
            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    // Success means TareScale produced a number. ReadDegree 0 or less skips the
                    // driver entirely and counts as success.
                    result = !Double.IsNaN(TareScale());
                    OperationStatus = scaledriver.OperationStatus;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 去皮
        /// </summary>
        /// <param name="tarevalue"></param>
        /// <returns></returns>
        public Boolean ThrowTare(out Double tarevalue)
        {
            Boolean result = false;
            tarevalue = Double.NaN;
            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    // tarevalue carries what the driver's ThrowTare returned; in And_Scale and
                    // Denver_Scale this is 0 for acknowledged and no-feedback tares.
                    tarevalue = TareScale();
                    result = !Double.IsNaN(tarevalue);
                    OperationStatus = scaledriver.OperationStatus;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 清除皮重
        /// </summary>
        /// <returns></returns>
        public Boolean ClearZero()
        {
            Boolean result = false;

            OperationStatus = 0;

            try
            {
                if (scaledriver != null)
                {
                    // Passed through once, with no retry loop.
                    result = scaledriver.ClearZero();
                    OperationStatus = scaledriver.OperationStatus;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 清空端口缓冲区
        /// </summary>
        public void ClearBuffer()
        {
            try
            {
                if (scaledriver != null)
                {
                    scaledriver.ClearBuffer();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 停止称量
        /// </summary>
        public void StopScale()
        {
            try
            {
                // Clears the flag that GetWeight, GetWeightNoDelay and TareScale check between
                // tries, then lets the driver stop its own reply waits. A read already blocking in
                // the driver still runs until its timeout.
                scalestate = false;
                //数量量不判断开关量无法停止。
                if (scaledriver != null)
                {
                    scaledriver.StopScale();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        #endregion
        #region METHODS 定义的方法
        /// <summary>
        /// Every driver except Manual_Scale receives the same config. Any type not listed falls
        /// through to T_Scale, which takes the config's CustomScaleParams, or the global ones when
        /// those are null. Only the constructors call this, after config is set.
        /// </summary>
        private void InitScaleDriver(ScaleType scaletype)
        {
            switch (scaletype)
            {
                case ScaleType.Mettler_Toledo:
                    scaledriver = new Mettler_Scale(config);
                    break;
                case ScaleType.Sartorius:
                    scaledriver = new Sartorius_Scale(config);
                    break;
                case ScaleType.Kern_Scale:
                    scaledriver = new Kern_Scale(config);
                    break;
                case ScaleType.And_Scale:
                    scaledriver = new And_Scale(config);
                    break;
                case ScaleType.Setra_Scale:
                    scaledriver = new Setra_Scale(config);
                    break;
                case ScaleType.Denver_Scale:
                    scaledriver = new Denver_Scale(config);
                    break;
                case ScaleType.Radwag_Scale:
                    scaledriver = new Radwag_Scale(config);
                    break;
                case ScaleType.Manual:
                    // The manual driver gets its weight through ScaleManage_InputWeight, connected
                    // by this subscription.
                    scaledriver = new Manual_Scale();
                    ((Manual_Scale)scaledriver).InputWeight += new InputWeightHandler(ScaleManage_InputWeight);
                    break;
                default://"通用天平"
                    //自定义天称配置代码
                    CustomScaleConfig cusconfig = (config.CustomScaleParams != null) ? config.CustomScaleParams : CalibratorConfig.Instance.CustomScaleParams;
                    scaledriver = new T_Scale(config, cusconfig);
                    break;
            }
        }
        /// <summary>
        /// 去皮
        /// </summary>
        /// <returns></returns>
        private Double TareScale()
        {
            // Starts at 0, so ReadDegree 0 or less returns 0 without calling the driver. Otherwise
            // the loop ends on a number, when the driver declines a retry, or when StopScale
            // clears scalestate, sleeping DelayTime after each NaN.
            Double tarevalue = 0;
            int readno = 0;
            scalestate = true;
            while (scalestate && readno < CalibratorConfig.Instance.ReadDegree)
            {
                readno++;
                tarevalue = scaledriver.ThrowTare();
                if (!Double.IsNaN(tarevalue) || !scaledriver.IsNeedRetry())
                    break;
                else
                    Thread.Sleep(CalibratorConfig.Instance.DelayTime);
            }
            return tarevalue;
        }
        /// <summary>
        /// 模拟天平反馈 --- 请保持与ScaleModule中的ScaleAnalog类中方法一致 ----
        /// </summary>
        /// <returns></returns>
        private Double RedSimulateWeight()
        {
            Double readweight = 0;
            try
            {
                // Removing any old weight file first ensures the wait below sees only a value
                // written after this request. The empty ready file signals whatever produces the
                // weight file.
                File.Delete(WEIGHTFILLE);
                File.WriteAllText(READYFILE, "");
                // Polls every 10 ms for ReadTimeout/10 rounds, roughly ReadTimeout milliseconds in
                // total; 1000 gives 100 checks. Integer division means a ReadTimeout under 10
                // gives no wait at all.
                int timeout = config.ReadTimeout / 10;
                while (timeout > 0 && !File.Exists(WEIGHTFILLE))
                {
                    timeout--; Thread.Sleep(10);
                }
                // If no file appeared, or reading it throws, 0 is returned.
                if (File.Exists(WEIGHTFILLE))
                    readweight = LanguageLocal.ConvertStringToDoubleWithEn(File.ReadAllText(WEIGHTFILLE), -1);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return readweight;
        }
        /// <summary>
        /// 模拟读取重量
        /// </summary>
        /// <returns></returns>
        private Double ScaleManage_InputWeight()
        {
            // Subscribers to NoticeInputWeight answer first; with several subscribers, only the
            // last one's return value is used. No subscriber or a NaN answer falls back to the
            // file exchange in RedSimulateWeight.
            Double inputweight = Double.NaN;
            if (NoticeInputWeight != null)
            {
                inputweight = NoticeInputWeight();
            }
            if (Double.IsNaN(inputweight))
            {
                inputweight = RedSimulateWeight();
            }
            return inputweight;
        }
        #endregion
    }
}
