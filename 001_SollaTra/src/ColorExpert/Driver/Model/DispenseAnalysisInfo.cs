namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Per-ingredient breakdown of a dispense. DispenserSteps is the total number of steps;
    /// ExtraSteps and HomeSteps are the compensation part and the part that returns to the origin.
    /// </summary>
    class DispenseAnalysisInfo
    {
        /// <summary>
        /// 任务Id
        /// </summary>
        public int TaskId { get; set; }
        /// <summary>
        /// 罐体号
        /// </summary>
        public int CanisterId { get; set; }
        /// <summary>
        /// 罐位号
        /// </summary>
        public int PosId { get; set; }
        /// <summary>
        /// 通道号
        /// </summary>
        public int ChannelId { get; set; }
        /// <summary>
        /// 泵类型
        /// </summary>
        public int PumpModel { get; set; }
        /// <summary>
        /// 成份代码
        /// </summary>
        public string ComponentCode { get; set; }
        /// <summary>
        /// 预设量
        /// </summary>
        public double PreferredAmount { get; set; }
        /// <summary>
        /// 理论加入量
        /// </summary>
        public double DispenserAmount { get; set; }
        /// <summary>
        /// 命令加入量
        /// </summary>
        public double CurrentAmount { get; set; }
        /// <summary>
        /// 加色总步数
        /// </summary>
        public int DispenserSteps { get; set; }
        /// <summary>
        /// 额外补偿步数
        /// </summary>
        public int ExtraSteps { get; set; }
        /// <summary>
        /// 预排包含回原点所耗步数
        /// </summary>
        public int HomeSteps { get; set; }
        /// <summary>
        /// 上升速度
        /// </summary>
        public int UpSpeed { get; set; }
        /// <summary>
        /// 压缩速度
        /// </summary>
        public int DownSpeed { get; set; }
    }
}
