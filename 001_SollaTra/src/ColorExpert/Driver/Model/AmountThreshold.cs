namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Pairs a volume in litres with the threshold that applies to it.
    /// </summary>
    class AmountThreshold
    {
        /// <summary>
        /// 容量（单位：L）
        /// </summary>
        public double Amount { get; set; }
        /// <summary>
        /// 阈值
        /// </summary>
        public double Threshold { get; set; }
    }
}
