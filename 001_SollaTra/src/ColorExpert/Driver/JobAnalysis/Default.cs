using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    /// <summary>
    /// 解析默认值
    /// </summary>
    internal static class Default
    {
        public const int ZeroInt = 0;
        public const int First = 1;
        public const int Second = 2;
        public const double ZeroFloat = 0d;
    }

    /// <summary>
    /// 泵模式(与通道配置PumpModel比较)
    /// </summary>
    enum dPumpModel
    {
        A = 2, //上泵(大步)
        B = 3, //下泵
    }

    /// <summary>
    /// 出液顺序规则(0为不排序)
    /// </summary>
    enum dDispenseOrderRule
    {
        MaxFirst = 1, //最大量先出
        MaxLast = 2,  //最大量后出
        DescSort = 3, //按量降序
        AscSort = 4,  //按量升序
    }

    /// <summary>
    /// 预先调整方式
    /// </summary>
    enum dPreRepairType
    {
        RepairAmount = 0,  //固定修正量
        RepairPercent = 1, //百分比(不含AP通道)
        AllChnPercent = 2, //所有通道百分比
        ApChnPercent = 3,  //AP通道百分比
    }

    /// <summary>
    /// 分装机类型
    /// </summary>
    internal static class dDispenserType
    {
        /// <summary>
        /// 常规机型：单头序列，出液后可回空位
        /// </summary>
        public const DispenserType Usual = DispenserType.SingleSequenceDispense;
    }
}
