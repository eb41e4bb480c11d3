namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Single debug job: drives one canister through RoundCount cycles using the given step counts
    /// and speeds.
    /// </summary>
    class SingleDebugJob : BaseJob
    {
        /// <summary>
        /// 单个调试类型
        /// </summary>
        public DebugType DebugType { get; set; }
        /// <summary>
        /// 罐体号
        /// </summary>
        public int CanisterId { get; set; }
        /// <summary>
        /// 上升速度
        /// </summary>
        public int UpSpeed { get; set; }
        /// <summary>
        /// 压缩速度
        /// </summary>
        public int DownSpeed { get; set; }
        /// <summary>
        /// 上升步数
        /// </summary>
        public int UpSetp { get; set; }
        /// <summary>
        /// 压缩步数
        /// </summary>
        public int DownStep { get; set; }
        /// <summary>
        /// 动作次数
        /// </summary>
        public int RoundCount { get; set; }
        /// <summary>
        /// 校验任务容许断程
        /// </summary>
        public int TaskAllowBreak { get; set; }
    }
}
