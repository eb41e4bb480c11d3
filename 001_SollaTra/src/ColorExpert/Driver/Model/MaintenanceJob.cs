namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Shared job model for purge, backflow, exhaust, agitator, fan, cleaning, valve and humidor
    /// jobs; each job type reads only the fields it needs.
    /// </summary>
    class MaintenanceJob: BaseJob
    {
        /// <summary>
        /// 选定罐体列表
        /// </summary>
        public int[] CanisterIds { get; set; }
        /// <summary>
        /// 马达搅拌时间
        /// </summary>
        public int AgitationTime { get; set; }
        /// <summary>
        /// 排气次数
        /// </summary>
        public int ExhaustAirTimes { get; set; }
        /// <summary>
        /// 偏移值标识
        /// </summary>
        public int OffsetFlag { get; set; }
        /// <summary>
        /// 可在柜体外的
        /// </summary>
        public bool CanOutside { get; set; }
        /// <summary>
        /// 不能回吸的罐
        /// </summary>
        public bool CanNotBack { get; set; }
    }
}
