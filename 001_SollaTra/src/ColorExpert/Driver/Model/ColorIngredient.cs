namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 配方成份模型类
    /// </summary>
    [System.Serializable]
    class ColorIngredient
    {
        /// <summary>
        /// 任务Id
        /// </summary>
        public int TaskId { get; set; }
        /// <summary>
        /// 罐体Id
        /// </summary>
        public int CanisterId { get; set; }

        /// <summary>
        /// Position of the secondary pump when IsManyPos is set.
        /// </summary>
        public int PosId { get; set; }
        /// <summary>
        /// 配方成份代码
        /// </summary>
        public string ComponentCode { get; set; }
        /// <summary>
        /// 配方成份显示代码
        /// </summary>
        public string DisplayComponentCode { get; set; }
        /// <summary>
        /// 配方成份的RGB值
        /// </summary>
        public string RGB { get; set; }
        /// <summary>
        /// 配方成份的密度
        /// </summary>
        public double Density { get; set; }
        /// <summary>
        /// 配方成份的预期容量
        /// </summary>
        public double PreferredAmount { get; set; }
        /// <summary>
        /// 实际加入容量
        /// </summary>
        public double DispensedAmount { get; set; }
        /// <summary>
        /// 累计加入容量
        /// </summary>
        public double CumulativeAmount { get; set; }
        /// <summary>
        /// 当前加色量
        /// </summary>
        public double CurrentAmount { get; set; }
        /// <summary>
        /// 当前称量
        /// </summary>
        public double PreferredWeighing { get; set; }
        /// <summary>
        /// 实际称量
        /// </summary>
        public double ActualWeighing { get; set; }
        /// <summary>
        /// 是否需补加
        /// </summary>
        public int PreRepairStatus { get; set; }
        /// <summary>
        /// 进度比率
        /// </summary>
        public double Percentage
        {
            get
            {
                // Progress is 0 when PreferredAmount is zero or negative, which avoids dividing by
                // zero. Example: 12.5 dispensed of 10 preferred gives 1.25, which is capped to 1;
                // 5 of 10 gives 0.5.
                double percent= (PreferredAmount > 0) ? DispensedAmount / PreferredAmount : 0;
                if (percent > 1) percent = 1;
                return percent;
            }
        }
        /// <summary>
        /// 是否是大泵(副泵)
        /// </summary>
        public bool IsManyPos { get; set; }
    }
}
