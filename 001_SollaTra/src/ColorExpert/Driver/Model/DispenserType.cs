namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 分装机类型如下：
    /// 单序列
    /// 双序列
    /// 双序列差异头
    /// 单序列同步
    /// 双序列同步
    /// 双序列差异头同步
    /// 混合同步
    /// 双车同步
    /// </summary>
    enum DispenserType
    {
        /// <summary>
        /// 单头序列
        /// </summary>
        SingleSequenceDispense,
        /// <summary>
        /// 双头序列
        /// </summary>
        DoubleSequenceDispense,
        /// <summary>
        /// 双头序列差异头
        /// </summary>
        DiffSequenceDispense,
        /// <summary>
        /// 单头同步
        /// </summary>
        SingleSimultDispense,
        /// <summary>
        /// 双头同步
        /// </summary>
        DoubleSimultDispense,
        /// <summary>
        /// 差异头同步
        /// </summary>
        DiffSimultDispense,
        /// <summary>
        /// 混合同步
        /// </summary>
        MixedSimultDispense,
        /// <summary>
        /// 双车同步
        /// </summary>
        DoubleCarDispense,
        /// <summary>
        /// 未知类型
        /// </summary>
        Unknown
    }
}
