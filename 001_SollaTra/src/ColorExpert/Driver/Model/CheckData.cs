namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// One check sample: the channel, the step count driven, and the resulting amount at the given
    /// speeds.
    /// </summary>
    class CheckData
    {
        /// <summary>
        /// 通道ID
        /// </summary>
        public int ChannelId { get; set; }
        /// <summary>
        /// 步数
        /// </summary>
        public int Step { get; set; }
        /// <summary>
        /// 容量
        /// </summary>
        public double Amount { get; set; }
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
