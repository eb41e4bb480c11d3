namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    /// <summary>
    /// Supplies a weight value on demand, for example when no scale reading is taken.
    /// </summary>
    delegate double InputWeightHandler();
    /// <summary>
    /// 电子称接口
    /// </summary>
    interface IScale
    {
        /// <summary>
        /// 获取电子称操作状态
        /// </summary>
        int OperationStatus { get; }

        /// <summary>
        /// 打开电子称通信
        /// </summary>
        /// <returns>是否成功</returns>
        bool OpenScale(string portname);

        /// <summary>
        /// 关闭电子称通信
        /// </summary>
        /// <returns>是否成功</returns>
        bool CloseScale();

        /// <summary>
        /// 打开电子称
        /// </summary>
        /// <returns>是否成功</returns>
        bool PowerOnScale();
        
        /// <summary>
        /// 关闭电子称
        /// </summary>
        /// <returns>是否成功</returns>
        bool PowerOffScale();

        /// <summary>
        /// 获取重量
        /// </summary>
        /// <returns>重量</returns>
        double GetWeight();

        /// <summary>
        /// 进入去皮状态
        /// </summary>
        /// <returns>去皮重量</returns>
        double ThrowTare();

        /// <summary>
        /// 清零
        /// </summary>
        /// <returns>是否成功</returns>
        bool ClearZero();

        /// <summary>
        /// 判断是否清毛重
        /// </summary>
        /// <returns></returns>
        bool IsNeedRetry();

        /// <summary>
        /// 清除电子称缓存
        /// </summary>
        void ClearBuffer();

        /// <summary>
        /// 停止称重
        /// </summary>
        void StopScale();
    }
}
