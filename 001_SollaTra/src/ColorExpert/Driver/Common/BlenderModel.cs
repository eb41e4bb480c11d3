namespace SollaTra.ColorExpert.Driver.Common
{
    /// <summary>
    /// 虚拟双车道加样器的工作模式(WM命令的模式号)
    /// </summary>
    enum BlenderModel
    {
        Dispense = 0,//加样
        Calibrator = 1,//校定
        Purge = 2,//冲洗
        ExhaustAir = 3,//排气
        BaseDisposal = 4,//基本指令
    }
}
