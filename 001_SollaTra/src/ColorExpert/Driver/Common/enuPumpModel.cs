namespace SollaTra.ColorExpert.Driver.Common
{
    /// <summary>
    /// 泵类型(与ChannelConfig.PumpModel及CanistersConfig.GetPumpModel的值一致)
    /// </summary>
    enum enuPumpModel
    {
        Syringe = 1,//小阀门(小量)
        Pump = 2,//大阀门(大量)
    }
}
