namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Default template for a dispenser model: pump type, standard pump count and image path.
    /// </summary>
    class DriverTempInfo
    {
        /// <summary>
        /// 设备型号
        /// </summary>
        public string DispenserModel { get; set; }
        /// <summary>
        /// 泵类型
        /// </summary>
        public string DefPumpType { get; set; }
        /// <summary>
        /// 标准泵数
        /// </summary>
        public int DefCanisterCount { get; set; }
        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImgPath { get; set; }
    }
}
