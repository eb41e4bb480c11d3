/*
 * Shared data models and event-argument types for the dispenser driver. CanisterModel describes
 * one paint canister and its level thresholds, and ComponentInfo carries the target and actual
 * amounts of one formula component. The EventArgs subclasses report the outcome of registration,
 * generic operations, dispensing, maintenance, user-facing messages and progress. Every EventArgs
 * property has a private setter and is assigned only in its constructor, so receivers see fixed
 * values. The List and array instances passed in are stored by reference, so they stay shared with
 * whoever created them.
 */
using System;
using System.Collections.Generic;

namespace SollaTra.Driver.Dispensers
{
    /// <summary>
    /// 存放颜料信息的Model类
    /// </summary>
    public class CanisterModel
    {
        /// <summary>
        /// 瓶罐号[1,6]
        /// </summary>
        public int CanisterId { get; set; }
        /// <summary>
        /// 颜料色相编码
        /// </summary>
        public string ComponentCode { get; set; }
        /// <summary>
        /// 颜料色相名字
        /// </summary>
        public string ComponentName { get; set; }
        /// <summary>
        /// 颜料色相RGB值
        /// </summary>
        public string ComponentRGB { get; set; }
        /// <summary>
        /// 颜料密度
        /// </summary>
        public double ComponentDensity { get; set; }
        /// <summary>
        /// 颜料最低液位
        /// </summary>
        public double MinLevel { get; set; }
        /// <summary>
        /// 颜料最高液位
        /// </summary>
        public double MaxLevel { get; set; }
        /// <summary>
        /// 颜料报警液位
        /// </summary>
        public double WarnLevel { get; set; }
        /// <summary>
        /// 当前颜料液位
        /// </summary>
        public double CurrentAmount { get; set; }
    }

    /// <summary>
    /// One component line of a dispense, carried in the ComponentInfoSet lists of
    /// DispenseDoneEventArgs and DriverProgressEventArgs to report target and measured amounts side
    /// by side.
    /// </summary>
    public class ComponentInfo
    {
        /// <summary>
        /// 颜料编码
        /// </summary>
        public string ComponentCode { get; set; }
        /// <summary>
        /// 配方重量
        /// </summary>
        public double TargetAmount { get; set; }
        /// <summary>
        /// 配方体积
        /// </summary>
        public double TargetWeight { get; set; }
        /// <summary>
        /// 实际重量（g）
        /// </summary>
        public double ActualAmount { get; set; }
        /// <summary>
        /// 实际体积（ul）
        /// </summary>
        public double ActualWeight { get; set; }
    }

    //------------------------------------------
    // 自定义事件定义
    //------------------------------------------

    /// <summary>
    /// 飞行管道装置注册结果事件参数
    /// </summary>
    public class RegResultEventArgs : EventArgs
    {
        /// <summary>
        /// Holds one RegResult value (for example RegSuccess, RegOver, DateError or RegFailed), the
        /// same type LimitManager returns from CheckSDKLimit and RegisterSDK.
        /// </summary>
        public RegResult RegResult
        {
            get;
            private set;
        }

        public RegResultEventArgs(RegResult result)
        {
            this.RegResult = result;
        }
    }

    /// <summary>
    /// 返回结果事件参数
    /// </summary>
    public class ResultEventArgs : EventArgs
    {
        public bool IsSuccess
        {
            get;
            private set;
        }
        public string ErrorCode
        {
            get;
            private set;
        }
        public string ErrorText
        {
            get;
            private set;
        }

        /// <summary>
        /// Arguments are stored without checks, so a null code or message reaches the receiver
        /// unchanged.
        /// </summary>
        public ResultEventArgs(bool success, string code, string message)
        {
            this.IsSuccess = success;
            this.ErrorCode = code;
            this.ErrorText = message;
        }
    }

    /// <summary>
    /// 调色完成事件参数
    /// </summary>
    public class DispenseDoneEventArgs : EventArgs
    {
        /// <summary>
        /// Overall outcome of the dispense; ErrorCode and ErrorText carry the details when it is
        /// false.
        /// </summary>
        public bool IsSuccess
        {
            get;
            private set;
        }
        /// <summary>
        /// Only the six-argument constructor assigns this, so it stays 0 when the five-argument one
        /// is used and a receiver cannot tell job 0 from no job id.
        /// </summary>
        public int DispenserJobId
        {
            get;
            private set;
        }
        public string DispenserName
        {
            get;
            private set;
        }
        public string ErrorCode
        {
            get;
            private set;
        }
        public string ErrorText
        {
            get;
            private set;
        }
        /// <summary>
        /// The list reference passed to the constructor is kept as is, so it may be null, and later
        /// changes by the sender are visible through this property.
        /// </summary>
        public List<ComponentInfo> ComponentInfoSet
        {
            get;
            private set;
        }

        public DispenseDoneEventArgs(bool issuccess, string dispensername, string errorcode, string errormessage, List<ComponentInfo> components)
        {
            this.IsSuccess = issuccess;
            this.DispenserName = dispensername;
            this.ErrorCode = errorcode;
            this.ErrorText = errormessage;
            this.ComponentInfoSet = components;
        }
        /// <summary>
        /// Same as the constructor above, plus the dispenser job id, which lets a receiver match
        /// the result to a specific job.
        /// </summary>
        public DispenseDoneEventArgs(bool issuccess, int djobid, string dispensername, string errorcode, string errormessage, List<ComponentInfo> components)
        {
            this.IsSuccess = issuccess;
            this.DispenserJobId = djobid;
            this.DispenserName = dispensername;
            this.ErrorCode = errorcode;
            this.ErrorText = errormessage;
            this.ComponentInfoSet = components;
        }
    }

    /// <summary>
    /// 仪器维护事件参数
    /// </summary>
    public class MaintenanceDoneEventArgs : EventArgs
    {
        /// <summary>
        /// Tells the receiver which maintenance operation finished, so a single event type can
        /// report every maintenance kind.
        /// </summary>
        public MaintainType MaintainType
        {
            get;
            private set;
        }
        public bool IsSuccess
        {
            get;
            private set;
        }
        public string DispenserName
        {
            get;
            private set;
        }
        public string ErrorCode
        {
            get;
            private set;
        }
        public string ErrorText
        {
            get;
            private set;
        }
        /// <summary>
        /// Null when built with the five-argument constructor; only the six-argument constructor
        /// fills it, so receivers must check for null before iterating.
        /// </summary>
        public int[] CanisterIds
        {
            get;
            private set;
        }

        /// <summary>
        /// Use this overload for maintenance that does not target specific canisters; CanisterIds
        /// is set to null explicitly.
        /// </summary>
        public MaintenanceDoneEventArgs(MaintainType maintaintype, bool success, string dispensername, string code, string message)
        {
            this.MaintainType = maintaintype;
            this.IsSuccess = success;
            this.DispenserName = dispensername;
            this.ErrorCode = code;
            this.ErrorText = message;
            this.CanisterIds = null;
        }
        public MaintenanceDoneEventArgs(MaintainType maintaintype, bool success, string dispensername, string code, string message, int[] canisterids)
        {
            this.MaintainType = maintaintype;
            this.IsSuccess = success;
            this.DispenserName = dispensername;
            this.ErrorCode = code;
            this.ErrorText = message;
            this.CanisterIds = canisterids;
        }
    }

    /// <summary>
    /// 仪器消息反馈事件参数
    /// </summary>
    public class MessageFeedbackEventArgs : EventArgs
    {
        /// <summary>
        /// Together with MessageType and ButtonType, this tells the receiver whether and how to
        /// present NoticeText; the combination is not validated here.
        /// </summary>
        public bool ShowMessage
        {
            get;
            private set;
        }
        public MessageType MessageType
        {
            get;
            private set;
        }
        public ButtonTypeEnum ButtonType
        {
            get;
            private set;
        }
        public string DispenserName
        {
            get;
            private set;
        }
        public string NoticeCode
        {
            get;
            private set;
        }
        public string NoticeText
        {
            get;
            private set;
        }

        /// <summary>
        /// All six values are stored exactly as given, with no defaults and no null checks.
        /// </summary>
        public MessageFeedbackEventArgs(bool showmessage, MessageType messagetype, ButtonTypeEnum buttontype, string dispensername, string noticecode, string noticetext)
        {
            this.ShowMessage = showmessage;
            this.MessageType = messagetype;
            this.ButtonType = buttontype;
            this.DispenserName = dispensername;
            this.NoticeCode = noticecode;
            this.NoticeText = noticetext;
        }
    }

    /// <summary>
    /// 更新调色没赶
    /// </summary>
    public class DriverProgressEventArgs : EventArgs
    {
        public string DispenserName
        {
            get;
            private set;
        }
        public List<ComponentInfo> ComponentInfoSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Carries an in-progress snapshot of component amounts for one dispenser, using the same
        /// ComponentInfo list shape as DispenseDoneEventArgs so a receiver can reuse its handling.
        /// </summary>
        public DriverProgressEventArgs(string dispensername, List<ComponentInfo> components)
        {
            this.DispenserName = dispensername;
            this.ComponentInfoSet = components;
        }
    }
}
