namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 通信方式
    /// </summary>
    enum PortType
    {
        /// <summary>
        /// Explicit values 0 to 2 select the transport when opening a port.
        /// </summary>
        VirtualPort=0,//虚拟串口
        SerialPort=1,//物理串口
        WifiPort=2,//WIFI通信
    }
}
