/*
 * Sensor numbers start at one, not zero, so a default zero value matches no member.
 */
namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 传感器编号
    /// </summary>
    enum SensorNum
    {
        Stop = 1,
        Door = 2,
        Can = 3,
        Valve = 4,
        Postion = 5,
        CanisterOrigin = 6,
        ChannelOrigin = 7,
    }
}
