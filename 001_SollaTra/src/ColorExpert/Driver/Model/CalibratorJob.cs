namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Calibration job for a single canister. IsFirstJob and IsLastJob mark the ends of a
    /// calibration run, and IsRound marks an extra round added because there were too few. PosId
    /// and IsManyPos pick out the secondary pump of a multi-colour canister.
    /// </summary>
    class CalibratorJob :BaseJob
    {
        /// <summary>
        /// 罐体Id
        /// </summary>
        public int CanisterId { get; set; }
        /// <summary>
        /// 通道Id
        /// </summary>
        public int ChannelId { get; set; }
        /// <summary>
        /// 泵类型
        /// </summary>
        public int PumpModel { get; set; }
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
        /// 步数
        /// </summary>
        public int RequenstStep { get; set; }
        /// <summary>
        /// 命令容量
        /// </summary>
        public double PreferredAmount { get; set; }
        /// <summary>
        /// 实际加入量
        /// </summary>
        public double ActualAmount { get; set; }
        /// <summary>
        /// 校准上升速度
        /// </summary>
        public int UpSpeed { get; set; }
        /// <summary>
        /// 校准下降速度
        /// </summary>
        public int DownSpeed { get; set; }
        /// <summary>
        /// 多色泵(副泵)标识
        /// </summary>
        public bool IsManyPos { get; set; }
        /// <summary>
        /// PosId号
        /// </summary>
        public int PosId { get; set; }
    }
}
