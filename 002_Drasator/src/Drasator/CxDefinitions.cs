namespace Drasator
{
    /// <summary>
    /// Enumerations shared by the device code. DeviceState reaches the host as its int value in
    /// NanoStateChangedEventArgs.
    /// </summary>
    public class CxDefinitions
    {
        public enum DeviceState
        {
            DeviceStateDisconnected,
            DeviceStateConnecting,
            DeviceStateConnected,
            DeviceStateAlreadyConnected,
            DeviceStateFree,
            DeviceStateBusy,
            DeviceStateCalibrating,
            DeviceStateCalibrated,
            DeviceStateNotCalibrated
        }

        /// <summary>
        /// The values match LoadImageValues' comparison with the image object: raw 0, RGB 1.
        /// </summary>
        public enum ImageType
        {
            ImageTypeRaw = 0,
            ImageTypeRGB = 1
        }

        public enum CalibrationFailedReason
        {
            CalibrationFailedReasonUnderExposedStartingExpositionCalibration,
            CalibrationFailedReasonRegister300CToMax,
            CalibrationFailedReasonUnderExposedDuringColorGainCalibration,
            CalibrationFailedReasonToLongToCalibrate
        }
    }
}
