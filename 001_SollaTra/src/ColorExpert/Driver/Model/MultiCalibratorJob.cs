using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 多罐体校准任务模型类
    /// </summary>
    class MultiCalibratorJob : BaseJob
    {
        /// <summary>
        /// 校准模式(体积 密度)
        /// </summary>
        public bool IsDensity { get; set; }
        /// <summary>
        /// 是否是首次标定
        /// </summary>
        public bool IsFirstJob { get; set; }
        /// <summary>
        /// 是否是末次标定
        /// </summary>
        public bool IsLastJob { get; set; }
        /// <summary>
        /// 是否是轮次不够增加轮次
        /// </summary>
        public bool IsRound { get; set; }
        /// <summary>
        /// 校准参数集合
        /// </summary>
        public Dictionary<int, CalParam> CalParamDict { get; set; }
    }
}
