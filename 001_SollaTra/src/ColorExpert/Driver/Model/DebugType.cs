namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Each value selects one single-step debug action; numbering is explicit from 0 to 11, so new
    /// actions should append rather than insert.
    /// </summary>
    enum DebugType
    {
        /// <summary>
        /// 位置归零
        /// </summary>
        InitializeValve = 0,
        /// <summary>
        /// 步进电机归零
        /// </summary>
        InitializeStepMotor = 1,
        /// <summary>
        /// 轨道归位
        /// </summary>
        InitializeGrail = 2,
        /// <summary>
        /// 开阀
        /// </summary>
        OpenValve = 3,
        /// <summary>
        /// 关阀
        /// </summary>
        CloseValve = 4,
        /// <summary>
        /// 步进电机上升
        /// </summary>
        StepMotorAscend = 5,
        /// <summary>
        /// 步进电机下降
        /// </summary>
        StepMotorDescend = 6,
        /// <summary>
        /// 轨道电机转动
        /// </summary>
        GrailCircumrotate = 7,
        /// <summary>
        /// 将桶放到驱动对应的位置
        /// </summary>
        CanisterToPosition = 8,
        /// <summary>
        /// 将桶放到驱动对应的后部无机头位置
        /// </summary>
        CanisterToEmptyPosition = 9,
        /// <summary>
        /// 顶桶
        /// </summary>
        PressingBarrel = 10,
        /// <summary>
        /// 松桶
        /// </summary>
        LoosenBucket = 11,
    }
}
