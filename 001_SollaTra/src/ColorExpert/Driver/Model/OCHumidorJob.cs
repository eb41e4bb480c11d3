namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 开关加湿器
    /// </summary>
    class OCHumidorJob:BaseJob
    {
        /// <summary>
        /// 加湿器状态1打开0关闭
        /// </summary>
        public int HumidorState { get; set; }
    }
}
