/*
 * Mutable record for one device: identity and version fields are public, while gains and the three
 * register values are internal and set by NanoStore from nanos.xml or its defaults. State starts
 * as disconnected.
 */
namespace Drasator
{
    public class CxColorcatch
    {
        public string CpldVersion;
        public int SoftwareVersion;
        public int HardwareVersion;
        public string ModelName;
        public int ModelVersion;
        public string SerialNumber;
        public string LastTimeCalibration;
        internal double RedGain;
        internal double GreenGain;
        internal double BlueGain;
        internal int RegisterValue300C;
        internal int RegisterValue3012;
        internal int RegisterValue3014;
        public CxDefinitions.DeviceState State = CxDefinitions.DeviceState.DeviceStateDisconnected;

        public CxColorcatch()
        {
        }
    }
}
