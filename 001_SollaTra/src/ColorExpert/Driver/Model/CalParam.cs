namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Per-canister calibration values, one entry in MultiCalibratorJob.CalParamDict.
    /// PreferredAmount is the commanded amount and ActualAmount the measured result.
    /// </summary>
    class CalParam
    {
        /// <summary>
        /// 罐体ID号
        /// </summary>
        public int CanisterId { get; set; }
        /// <summary>
        /// 通道ID号
        /// </summary>
        public int ChannelId { get; set; }
        /// <summary>
        /// 泵型号
        /// </summary>
        public int PumpModel { get; set; }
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
    }
}
