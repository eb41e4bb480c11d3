namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Read or write of driver parameters. SequenceParams holds the order the parameters are set
    /// in, and SimultParams holds the values.
    /// </summary>
    class DriverParamJob: BaseJob
    {
        /// <summary>
        /// 读写驱动层参数的上层命令
        /// </summary>
        public string SimultDriverCmd { get; set; }
        /// <summary>
        /// 设置参数的顺序
        /// </summary>
        public SequenceDriverParams SequenceParams { get; set; }
        /// <summary>
        /// 设置参数集合
        /// </summary>
        public SimultDriverParams SimultParams { get; set; }
    }
}
