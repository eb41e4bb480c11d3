namespace SollaTra.ColorExpert.Driver.Common
{
    /// <summary>
    /// 虚拟加样器的工作模式(WM命令的模式号，其它值按基本指令处理)
    /// </summary>
    enum VirtualWorkerModel
    {
        Dispense = 0,//加样
        Calibrator = 1,//校定
        Purge = 2,//冲洗
        ExhaustAir = 3,//排气
    }
}
