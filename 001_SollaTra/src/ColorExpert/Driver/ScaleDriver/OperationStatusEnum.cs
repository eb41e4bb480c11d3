namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    /// <summary>
    /// 电子称操作状态(OperationStatus代码)
    /// </summary>
    enum OperationStatusEnum
    {
        Success = 0,       //成功
        SendCmd = 1,       //发送错误
        WaitForResult = 2, //接收错误
        RecieveResult = 3, //接收结束
        NoResult = 5,      //成功,无反馈
    }
}
