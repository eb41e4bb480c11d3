/*
 * Drives a USB camera through CyUSB bulk endpoints and exposes it to COM clients. Public methods
 * enqueue string commands into _nanoPacket. A background task started by StartScheduling runs
 * Scheduler_DoWork, which dequeues the commands and exchanges hex-text frames with the device
 * through ExecuteStatement; the last bytes sent or received stay in the shared _answer and
 * _answernumber fields. Captured Bayer frames are demosaiced by CxImage, profiled through
 * CxColorManager, stored in the image properties and announced by events. Calibration tunes three
 * 16-bit sensor registers and RGB gains and saves them per serial number in NanoStore, while
 * DeviceDetector events stop or restart the scheduler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.VisualBasic.Logging;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using CyUSB;
using System.Threading;
using System.Globalization;
using Checksums;

namespace Drasator
{
    /// <summary>
    /// No class interface is generated, so COM clients reach this class only through IDrasator; the
    /// ProgId and Guid identify it in the registry.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("Drasator.Drasator")]
    [Guid("E52AC92D-309B-428F-AA3F-652D53898F7A")]
    [Description("Drasator")]
    public class Drasator : IDrasator
    {
        /// <summary>
        /// Command bytes placed after the counter and image-type pairs in each request frame, each
        /// written as one two-digit hex token.
        /// </summary>
        private const string GetImageCommand = "83";
        private const string GetInfoCommand = "80";
        private const string SetRegister16Command = "91";
        private const string SetRegister8Command = "92";

        /// <summary>
        /// Step sizes for the exposure search in CalibrationTreatmentBayer2: _cameraExpositionLimit
        /// is subtracted from register 3012, _cameraIncreaseImLimit moves register 300C and
        /// _cameraIncreaseIpLimit moves register 3014. QueueInit and the saturation branch of
        /// CalibrationTreatmentBayer set them to 1, 20 and 174.
        /// </summary>
        private int _cameraExpositionLimit;
        private int _cameraIncreaseImLimit;
        private int _cameraIncreaseIpLimit;
        /// <summary>
        /// True while StartCalibrationOnTask runs. It blocks push-button handling in the scheduler
        /// and in AskImageBytesManual, and adds a further Thread.Sleep(500) after each LED switch.
        /// </summary>
        private bool _CameraIsCalibrating;
        private string _CalibrationDate;
        /// <summary>
        /// _isWeakerExposure is set when the search lowers register 300C, and _isStrongerExposure
        /// when it lowers 3014. Once set, each later raise of the same register halves its step
        /// first, so the steps shrink after a change of direction.
        /// </summary>
        private bool _isWeakerExposure;
        private bool _isStrongerExposure;
        /// <summary>
        /// Set to 2 when register 300C would pass 858. After that, an underexposed center in
        /// CalibrationTreatmentBayer resets the registers and reports under-exposure instead of a
        /// timeout; only QueueInit sets it back to 0.
        /// </summary>
        private int _typeReferenceColor;
        /// <summary>
        /// Fixed by the constructor. When it is false, InitializeFileLogger adds no listener and
        /// Log returns at once.
        /// </summary>
        private readonly bool _toLog = true;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Static, so it is shared by every instance in the process. StartCalibrationOnTask and
        /// NotifyCalibrationUnsucceed clear it; SetDidCalibrateThisCall sets it after the gains are
        /// saved.
        /// </summary>
        private static bool _didcalibratethiscall;
        private CxDefinitions.ImageType _imagetype;
        private CxDefinitions.CalibrationFailedReason _failedReason;
        /// <summary>
        /// _answer and _answernumber hold the bytes and length of the last frame ExecuteStatement
        /// sent or received, and become an empty array and 0 after a failed or empty transfer.
        /// Helpers read replies through these fields instead of return values, so each exchange
        /// overwrites the previous reply.
        /// </summary>
        private byte[] _answer;
        private int _answernumber;
        /// <summary>
        /// Tracked LED state. SetLed sets it before the device confirms and flips it back if no
        /// acknowledgment or matching reply arrives.
        /// </summary>
        private bool _isledon;
        /// <summary>
        /// Queue between the public methods and Scheduler_DoWork. Each entry is a string array: [0]
        /// names the command, [1] is an optional frame, and [2] is "true" to read from the IN
        /// endpoint or "false" to write [1] out.
        /// </summary>
        private MessageQueue _nanoPacket;
        private List<CxColorcatchColor> _lstColors;
        /// <summary>
        /// The matched USB device. It stays null until SetNanoDevice finds a device with the
        /// expected name.
        /// </summary>
        private UsbDeviceWrapper _cyUSBDevice;
        private BulkEndpoint _currentEndpoint;
        /// <summary>
        /// Bitmaps built from the raw and the profiled byte arrays. Each bitmap setter rebuilds the
        /// other bitmap from its bytes.
        /// </summary>
        private Bitmap _OriginalImage;
        private Bitmap _ProfiledImage;
        /// <summary>
        /// Raw and ICC-profiled ARGB bytes of the latest image, four bytes per pixel with alpha
        /// first.
        /// </summary>
        private byte[] _rgbintarray2;
        private byte[] _rgbintarray2b;
        /// <summary>
        /// Counts push-button presses. The code only ever increments it.
        /// </summary>
        private int _pushButtonStatus;
        /// <summary>
        /// Formatted by GetImageType as the image-type pair of every request frame; it stays 1
        /// after QueueInit.
        /// </summary>
        private int _dim;
        /// <summary>
        /// Frame counter. Compteur_Increase runs before each GetCompteur use, so starting from 3 in
        /// QueueInit, the first counted frame carries "00 04".
        /// </summary>
        private int _compteur;
        /// <summary>
        /// Reused CxImage for demosaicing and for center-color sampling during calibration.
        /// StartCalibrationOnTask replaces it with a fresh raw image.
        /// </summary>
        private CxImage _yuv;
        /// <summary>
        /// Counts calibration captures. GetClonedRGBMediumColorFromMeasure stores sample n at index
        /// n-1.
        /// </summary>
        private int _yuvimagecounter;
        /// <summary>
        /// Buffer of 224*224 = 50176 bytes that AskImageBytesManual fills and returns. Each capture
        /// overwrites the array that earlier callers still hold.
        /// </summary>
        private byte[] _yuvintarray2;
        /// <summary>
        /// The four center-color samples that are averaged into the gains.
        /// </summary>
        private CxRGBColor[] _yuvrgbmediumcolors;
        private CxColorManager _icc;
        /// <summary>
        /// Raises the insert and remove events that restart or stop the scheduler. Its DeviceList
        /// supplies the candidates for SetNanoDevice.
        /// </summary>
        private DeviceDetector _deviceDetector;
        private readonly string _resourcePath;
        private readonly string loggerPath;
        /// <summary>
        /// If QueueInit did not initialize a device, or after an insert event, Scheduler_DoWork
        /// searches for and initializes the device again before looping.
        /// </summary>
        private bool _nanoAlreadyInit = false;
        private bool _deviceChangeDetected = false;
        /// <summary>
        /// Hidden from debugger views; this is the backing field of NanoDevice.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CxColorcatch _colorcatchdevice;

        /// <summary>
        /// Per-device records matched by serial number, created from the resource path in
        /// QueueInit.
        /// </summary>
        private NanoStore Store { get; set; }

        /// <summary>
        /// Order matters here. The logger path and file listener are set before the first Log call.
        /// NanoDevice is created before QueueInit, because QueueInit may change State and start the
        /// scheduler. A logger path of "./" becomes the current directory, and resourcePath is made
        /// absolute.
        /// </summary>
        public Drasator(bool logger = true, string loggerPath = "./", string resourcePath = "Resources")
        {
            _toLog = logger;
            this.loggerPath = loggerPath;
            if (this.loggerPath.Equals("./"))
            {
                this.loggerPath = Directory.GetCurrentDirectory();
            }
            _resourcePath = Path.GetFullPath(resourcePath);
            InitializeFileLogger();
            LogInit(_toLog);
            _pushButtonStatus = 0;
            _lstColors = new List<CxColorcatchColor>();
            _OriginalImage = null;
            _rgbintarray2 = null;
            _rgbintarray2b = null;
            _icc = CxColorManager.Instance;
            _icc.SetResourcePath(_resourcePath);
            NanoDevice = new CxColorcatch();
            QueueInit();
            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
        }

        /// <summary>
        /// Every assignment, even of the same value, raises PushButtonStatusChanged.
        /// Scheduler_DoWork and AskImageBytesManual increment it once per detected press.
        /// </summary>
        [Description("Current PushButton Status")]
        [ComVisible(true)]
        public int PushButtonStatus
        {
            get { return _pushButtonStatus; }
            set
            {
                _pushButtonStatus = value;
                OnPushButtonChanged(new PushButtonChangedEventArgs(_pushButtonStatus));
            }
        }


        /// <summary>
        /// The getter returns a copy. The setter copies the array into _lstColors and raises
        /// ColorsChanged; a null array throws from ToList.
        /// </summary>
        [Description(
            "Get latest colors list [Raw RGB, Profiled RGB, Profiled LAB, Profiled CMYK] from CxColorcatchColor class")]
        [ComVisible(true)]
        public CxColorcatchColor[] Colors
        {
            get { return _lstColors.ToArray(); }
            set
            {
                _lstColors = value.ToList();
                OnColorsChanged(new ColorsChangedEventArgs(_lstColors));
            }
        }


        /// <summary>
        /// Flattens each color into 16 consecutive doubles in the order below. Two colors give 32
        /// values, and color k starts at index 16*k.
        /// </summary>
        [Description(
            "Get lastest colors - (array) Raw RGB, Profiled RGB, Profiled LAB, Profiled CMYK and Profiled LCH")]
        [ComVisible(true)]
        public double[] ColorsArray
        {
            get
            {
                var value = new List<double>();

                foreach (var cxcolor in _lstColors)
                {
                    value.Add(cxcolor.Red);
                    value.Add(cxcolor.Green);
                    value.Add(cxcolor.Blue);
                    value.Add(cxcolor.ProfiledRed);
                    value.Add(cxcolor.ProfiledGreen);
                    value.Add(cxcolor.ProfiledBlue);
                    value.Add(cxcolor.ProfiledL);
                    value.Add(cxcolor.ProfiledA);
                    value.Add(cxcolor.ProfiledB);
                    value.Add(Convert.ToDouble(cxcolor.ProfiledC));
                    value.Add(Convert.ToDouble(cxcolor.ProfiledM));
                    value.Add(Convert.ToDouble(cxcolor.ProfiledY));
                    value.Add(Convert.ToDouble(cxcolor.ProfiledK));
                    value.Add(cxcolor.ProfiledLCHL);
                    value.Add(cxcolor.ProfiledLCHC);
                    value.Add(cxcolor.ProfiledLCHH);
                }
                return value.ToArray();
            }
        }


        /// <summary>
        /// Setting this also rebuilds _ProfiledImage from _rgbintarray2b, so ImageBytes must be set
        /// first. The event receives copies of both bitmaps. If the profiled bytes are null, the
        /// build throws, the error is logged and no event is raised.
        /// </summary>
        [Description("Get lastest raw bitmap image - 224x224 image size")]
        [ComVisible(true)]
        public Bitmap ImageBitmap
        {
            get { return _OriginalImage; }

            set
            {
                _OriginalImage = value;
                try
                {
                    _ProfiledImage = GetBitmapOfImageFromByte(_rgbintarray2b);
                    OnImageBitmapChanged(new ImageBitmapChangedEventArgs(new Bitmap(_OriginalImage),
                        new Bitmap(_ProfiledImage)));
                }
                catch (Exception e)
                {
                    Log("[ImageBitmap] Error: " + e, 3);
                }
            }
        }


        /// <summary>
        /// Mirror of ImageBitmap: setting the profiled bitmap rebuilds the raw one from
        /// _rgbintarray2, and logs the same way on failure.
        /// </summary>
        [Description("Get lastest profiled bitmap image - 224x224 image size")]
        [ComVisible(true)]
        public Bitmap ImageBitmapProfiled
        {
            get { return _ProfiledImage; }

            set
            {
                _ProfiledImage = value;
                try
                {
                    _OriginalImage = GetBitmapOfImageFromByte(_rgbintarray2);
                    OnImageBitmapChanged(new ImageBitmapChangedEventArgs(new Bitmap(_OriginalImage),
                        new Bitmap(_ProfiledImage)));
                }
                catch (Exception e)
                {
                    Log("[ImageBitmap] Error: " + e, 3);
                }
            }
        }


        /// <summary>
        /// Setting the raw bytes recomputes the profiled array through _icc for a 224-pixel square,
        /// with NanoDevice.ModelVersion passed to the transform. It then forces alpha and raises
        /// ImageBytesChanged with both arrays.
        /// </summary>
        [Description("Get lastest raw image byte array - ARGB format - 224x224 image size - Integer values")]
        [ComVisible(true)]
        public byte[] ImageBytes
        {
            get { return _rgbintarray2; }

            set
            {
                _rgbintarray2 = value;
                try
                {
                    _rgbintarray2b = _icc.transformNanoImageToICCProfiledImage(_rgbintarray2, 224, NanoDevice.ModelVersion);

                    // Byte 4*i is the alpha channel, as GetBitmapOfImageFromByte reads it. A
                    // 200704-byte array runs this loop 50176 times.
                    for (var i = 0; i < _rgbintarray2b.Length / 4; i++)
                        _rgbintarray2b[4 * i] = 255;//force alpha before bitmap call

                    OnImageBytesChanged(new ImageByteChangedEventArgs(_rgbintarray2, _rgbintarray2b));
                }
                catch (Exception e)
                {
                    Log("[ImageBytes] Error: " + e, 3);
                }
            }
        }

        /// <summary>
        /// This only replaces the profiled array and raises the event; the raw array and the
        /// bitmaps are not recomputed.
        /// </summary>
        [Description("Get lastest profiled image byte array - ARGB format - 224x224 image size - Integer values")]
        [ComVisible(true)]
        public byte[] ImageBytesProfiled
        {
            get { return _rgbintarray2b; }
            set
            {
                _rgbintarray2b = value;

                try
                {
                    OnImageBytesChanged(new ImageByteChangedEventArgs(_rgbintarray2, _rgbintarray2b));
                }
                catch (Exception e)
                {
                    Log("[ImageBytes] Error: " + e, 3);
                }
            }
        }


        /// <summary>
        /// Only enqueues. The capture and color extraction run later on the scheduler thread, and
        /// results arrive through ImageBytesChanged, ImageBitmapChanged and ColorsChanged.
        /// </summary>
        [Description("Get Colors from Nano")]
        [ComVisible(true)]
        public void GetColors()
        {
            _nanoPacket.Enqueue(new[] { "GetColors" });
        }

        /// <summary>
        /// The constructor creates NanoDevice, so the fallback text appears only if a caller sets
        /// it to null. The values are filled in when Scheduler_DoWork processes GetNanoInfos.
        /// </summary>
        [Description("Get CPLD  values")]
        [ComVisible(true)]
        public string GetCpldInfo()
        {
            return NanoDevice != null ? NanoDevice.CpldVersion : "Device not available";
        }

        [Description("Get Hardware Version")]
        [ComVisible(true)]
        public string GetHardwareVersion()
        {
            return NanoDevice != null ? NanoDevice.HardwareVersion.ToString() : "Device not available";
        }

        [Description("Get ColorCatch Nano model information")]
        [ComVisible(true)]
        public string GetModelInfo()
        {
            return NanoDevice != null ? NanoDevice.ModelName : "Device not available";
        }


        [Description("Get ColorCatch Nano Serial number")]
        [ComVisible(true)]
        public string GetSerialNumber()
        {
            return NanoDevice != null ? NanoDevice.SerialNumber : "Device not available";
        }

        [Description("Get ColorCatch Nano Software Version")]
        [ComVisible(true)]
        public string GetSoftwareVersion()
        {
            return NanoDevice != null ? NanoDevice.SoftwareVersion.ToString() : "Device not available";
        }

        /// <summary>
        /// Enqueues one capture. The scheduler runs GetImage_job, which switches the LED on,
        /// retries until an image arrives, switches the LED off and raises the image events.
        /// </summary>
        [Description("Get image from nano")]
        [ComVisible(true)]
        public void GetImage()
        {
            _nanoPacket.Enqueue(new[] { "GetImage" });
        }

        /// <summary>
        /// The LED is switched on directly, on the caller's thread, before the command is queued.
        /// The scheduler re-enqueues StartStreaming after every frame, so frames keep coming until
        /// StopStreaming.
        /// </summary>
        [Description("Start ColorCatch image streaming")]
        [ComVisible(true)]
        public void StartStreaming()
        {
            SetLed(true);
            _nanoPacket.Enqueue(new[] { "StartStreaming" });
        }

        /// <summary>
        /// When the scheduler reaches this entry, RemoveByKey deletes the queued StartStreaming
        /// entries, which ends the self-renewing loop, and the LED is switched off.
        /// </summary>
        [Description("Stop ColorCatch image streaming")]
        [ComVisible(true)]
        public void StopStreaming()
        {
            _nanoPacket.Enqueue(new[] { "StopStreaming" });
        }

        /// <summary>
        /// Disposes the detector and the USB device, then after a pause sets State to Disconnected.
        /// That raises NanoStateChanged and makes Scheduler_DoWork leave its loop at its next
        /// check. Errors are logged, not thrown.
        /// </summary>
        [Description("Dispose your Nano")]
        [ComVisible(true)]
        public void DisposeNano()
        {
            try
            {
                if (_deviceDetector != null)
                {
                    Log("[DisposeNano] _deviceDetector disposed", 1);
                    _deviceDetector.Dispose();
                }

                if (_cyUSBDevice != null)
                {
                    _cyUSBDevice.Dispose();
                }
                else
                {
                    Log("[DisposeNano] _curCyUsbDev already disposed", 0);
                }

                Thread.Sleep(500);
                State = CxDefinitions.DeviceState.DeviceStateDisconnected;
                Log("[DisposeNano] Dispose Completed", 0);
            }
            catch (Exception e)
            {
                Log("[DisposeNano] Error when removing nano: " + e, 3);
            }
        }


        [Description("Information about the nano in use")]
        [ComVisible(true)]
        public CxColorcatch NanoDevice
        {
            get { return _colorcatchdevice; }
            set { _colorcatchdevice = value; }
        }


        /// <summary>
        /// The scheduler runs up to four StartCalibrationOnTask attempts and ends in
        /// DeviceStateCalibrated or DeviceStateNotCalibrated; subscribers see the result through
        /// NanoStateChanged.
        /// </summary>
        [Description("Calibrate ColorCatch Nano")]
        [ComVisible(true)]
        public void CalibrateNano()
        {

            _nanoPacket.Enqueue(new[] { "CalibrateNano" });

        }


        /// <summary>
        /// Creates an array whose elements are new instances of the specified type.
        /// </summary>
        /// <typeparam name="T">Type of array</typeparam>
        /// <param name="count">Number of elements</param>
        /// <returns>Initialized array of specified length and type</returns>
        private T[] InitializeDefaultArray<T>(int count) where T : new()
        {
            var result = new T[count];
            for (var i = 0; i < count; i++)
            {
                result[i] = new T();
            }
            return result;
        }

        /// <summary>
        /// Event fired when "ColorCatckNano" button state changes
        /// </summary>
        public event EventHandler<PushButtonChangedEventArgs> PushButtonStatusChanged;

        /// <summary>
        /// Event fired when image colors changes
        /// </summary>
        public event EventHandler<ColorsChangedEventArgs> ColorsChanged;

        /// <summary>
        /// Event fired when raw and profiled images change 
        /// </summary>
        public event EventHandler<ImageBitmapChangedEventArgs> ImageBitmapChanged;

        /// <summary>
        /// Event fired when raw and profiled image bytes change 
        /// </summary>
        public event EventHandler<ImageByteChangedEventArgs> ImageBytesChanged;

        /// <summary>
        /// Event fired when nano state changes
        /// </summary>
        public event EventHandler<NanoStateChangedEventArgs> NanoStateChanged;


        /// <summary>
        /// Filter for Store entries, comparing serial numbers by string equality.
        /// </summary>
        private bool IsSameSerial(CxColorcatch nano)
        {
            return nano.SerialNumber == NanoDevice.SerialNumber;
        }

        /// <summary>
        /// Stored on NanoDevice. Every set raises NanoStateChanged, even when the value is
        /// unchanged, so setting Connected and then Free reports both.
        /// </summary>
        private CxDefinitions.DeviceState State
        {
            get { return NanoDevice.State; }
            set
            {
                NanoDevice.State = value;
                OnNanoStateChanged(new NanoStateChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber does not break into
        /// the scheduler loop or the caller that changed the state.
        /// </summary>
        protected virtual void OnNanoStateChanged(NanoStateChangedEventArgs e)
        {
            try
            {
                NanoStateChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log(ex.ToString(), 3);
            }
        }


        /// <summary>
        /// Same log-and-swallow pattern as OnNanoStateChanged, applied to the push-button event.
        /// </summary>
        protected virtual void OnPushButtonChanged(PushButtonChangedEventArgs e)
        {
            try
            {
                PushButtonStatusChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log(ex.ToString(), 3);
            }
        }


        /// <summary>
        /// Raised from the Colors setter, whether it runs on the scheduler thread or on a caller's
        /// thread.
        /// </summary>
        protected virtual void OnColorsChanged(ColorsChangedEventArgs e)
        {
            try
            {

                ColorsChanged?.Invoke(this, e);


            }
            catch (Exception ex)
            {
                Log(ex.ToString(), 3);
            }
        }


        /// <summary>
        /// Raised from both bitmap setters with fresh bitmap copies, so handlers may keep or
        /// dispose them.
        /// </summary>
        protected virtual void OnImageBitmapChanged(ImageBitmapChangedEventArgs e)
        {
            try
            {
                ImageBitmapChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log(ex.ToString(), 3);
            }
        }

        /// <summary>
        /// Raised from both byte-array setters. The arrays are passed as they are, not copied.
        /// </summary>
        protected virtual void OnImageBytesChanged(ImageByteChangedEventArgs e)
        {
            try
            {
                ImageBytesChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log("[ImageByte.OnValueChanged] ERROR:" + ex, 3);
            }
        }


        /// <summary>
        /// Single-shot capture. AskImageBytes handles the LED and the retries, and
        /// ConvertByteArrayToBitmap publishes the bytes and bitmaps.
        /// </summary>
        private void GetImage_job()
        {

            var image = AskImageBytes();
            if (image != null)
            {
                ConvertByteArrayToBitmap(image);
            }
            else
            {
                Log("[GetImage_job] Image null", 1);
            }
        }


        /// <summary>
        /// Runs calibration procedure in non real-time
        /// </summary>
        /// <returns>Calibration result</returns>
        private bool StartCalibrationOnTask()
        {
            Log("[calibrate_thread] Calibration start", 1);
            // The static flag starts false on each attempt. Only
            // GetClonedRGBMediumColorFromMeasure sets it, so an attempt that returns early or
            // fails is reported as failed.
            _didcalibratethiscall = false;
            _CameraIsCalibrating = true;
            AddOrUpdateNanoInStore();

            // With no stored record, the register defaults are reset and written; otherwise
            // NanoDevice's current register values are written to the sensor.
            if (!Store.HasMatch)
            {
                Log("New Nano - Add to XML", 1);
                CalibrationInitialization();
            }
            else
            {
                Log("Nano already in XML", 1);
                // With the defaults 434, 9 and 153, this builds "0C_30,01_B2 12_30,00_09
                // 14_30,00_99", which is three 16-bit writes.
                RegisterParser("0C_30," + ConvertToHexa(NanoDevice.RegisterValue300C, 4) + " 12_30," +
                               ConvertToHexa(NanoDevice.RegisterValue3012, 4) + " 14_30," +
                               ConvertToHexa(NanoDevice.RegisterValue3014, 4));
            }


            byte[] byteImage;

            // Retries until an image arrives, the device is disposed or State becomes
            // Disconnected. A null result skips loading, but the center-color check below still
            // runs.
            do
            {
                byteImage = AskImageBytesManual();
            } while (byteImage == null && !_cyUSBDevice.AlreadyDisposed &&
                     State != CxDefinitions.DeviceState.DeviceStateDisconnected);

            // A fresh raw 224x224 image with GRBG Bayer order and the device's current gains, so
            // no sample from a previous capture is reused.
            _yuv = new CxImage();
            _yuv.InitEmptyRawImageWithRegGain(NanoDevice.BlueGain, NanoDevice.GreenGain, NanoDevice.RedGain, 224,
                224, CxImage.RawMatrixStartType.RawMatrixStartTypeGrbg);
            try
            {
                if (byteImage != null)
                {


                    // Each byte is widened to int for LoadImageValues, which writes the first
                    // 224*224 values as gray samples.
                    var arrayofInt = new int[byteImage.Length];
                    for (int j = 0; j < byteImage.Length; j++)
                        arrayofInt[j] = byteImage.ElementAt(j);

                    LoadImageValues(arrayofInt);
                }

                // Checks the exposure of the center window. It then fails, runs the register
                // search, or samples and saves the gains.
                CalibrationTreatmentBayer();


                SetLed(false);
                _CameraIsCalibrating = false;
                // This is the static flag set by this call's successful gain step.
                return _didcalibratethiscall;
            }
            catch (Exception ex)
            {
                Log("[calibrate_thread] error : " + ex, 3);
                return false;
            }
        }


        /// <summary>
        /// Banner written once by the constructor, at information level.
        /// </summary>
        private void LogInit(bool toLog)
        {
            Log("-------------------------------------", 1);
            Log("DRASATOR DLL version " + GetAssemblyVersion(), 1);
            Log("-------------------------------------", 1);
            Log("Resources path: " + _resourcePath, 1);
            Log("Logger: " + toLog, 1);
            Log("Logger path: " + loggerPath, 1);
        }

        /// <summary>
        /// Clears every Trace listener in the process before adding the file listener, so all later
        /// Trace output goes to "drasator" log files under loggerPath. The files are appended to,
        /// flushed on each write, '|'-delimited and timestamped. MaxFileSize is 1,000,000 bytes,
        /// and messages are discarded when disk space runs out.
        /// </summary>
        private void InitializeFileLogger()
        {
            if (!_toLog)
                return;
            Trace.Listeners.Clear();
            var listener = new FileLogTraceListener
            {
                Location = LogFileLocation.Custom,
                CustomLocation = loggerPath,
                BaseFileName = "drasator",
                Append = true,
                DiskSpaceExhaustedBehavior = DiskSpaceExhaustedOption.DiscardMessages,
                Delimiter = "|",
                AutoFlush = true,
                TraceOutputOptions = TraceOptions.DateTime,
                MaxFileSize = 1000000L,
                Name = "drasator"
            };

            Trace.Listeners.Add(listener);
        }

        /// <summary>
        /// Type 1 is information, 2 warning, 3 error; any other value, such as the 0 used in
        /// places, is logged as information. Listener exceptions are swallowed.
        /// </summary>
        private void Log(string message, int type)
        {
            try
            {
                if (!_toLog)
                    return;

                switch (type)
                {
                    case 1:
                        Trace.TraceInformation(message);
                        break;
                    case 2:
                        Trace.TraceWarning(message);
                        break;
                    case 3:
                        Trace.TraceError(message);
                        break;
                    default:
                        Trace.TraceInformation(message);
                        break;
                }
            }
            catch (Exception)
            {
                //The app can't log for some reason
            }
        }


        /// <summary>
        /// Hooked in the constructor, so Dispose also runs when the process exits.
        /// </summary>
        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Dispose();
        }


        /// <summary>
        /// Builds the info request "55 07 00 43 cc cc tt tt 80 cs" and queues it as GetNanoInfos
        /// with "false", so the scheduler writes it. State is set to Busy first, and
        /// Scheduler_DoWork parses the reply.
        /// </summary>
        private void RequestModelInfo()
        {
            Log("[GetModelInfo] init", 1);
            try
            {
                State = CxDefinitions.DeviceState.DeviceStateBusy;
                Compteur_Increase();

                string checkSumModelVersion = ChecksumCalculator.ComputeChecksum("55 07 00 43 " + GetCompteur() +
                                                                        " " + GetImageType() + " " + GetInfoCommand);

                string ScriptModelVersion = "55 07 00 43 " + GetCompteur() +
                                                " " + GetImageType() + " " + GetInfoCommand + " " + checkSumModelVersion;

                _nanoPacket.Enqueue(new[] { "GetNanoInfos", ScriptModelVersion, "false" });
            }
            catch (Exception ex)
            {
                Log("[GetModelInfo] " + ex, 3);
            }
        }

        /// <summary>
        /// async void, so the caller continues at once. Each call creates a new
        /// CancellationTokenSource, which replaces the one the device handlers cancel. Any
        /// exception from the task, including the OperationCanceledException raised on
        /// cancellation, is logged at information level.
        /// </summary>
        private async void StartScheduling()
        {
            try
            {
                _cts = new CancellationTokenSource();
                var cancellationToken = _cts.Token;
                await Task.Run(() => Scheduler_DoWork(cancellationToken), cancellationToken);
            }
            catch (Exception e)
            {
                Log("[SetBackgroundWorker] " + e.Message, 1);
            }
        }

        /// <summary>
        /// Runs on a pool thread. After a one-second pause it finds and initializes the device if
        /// needed, then dequeues one command per pass until State becomes Disconnected or the token
        /// is cancelled.
        /// </summary>
        private void Scheduler_DoWork(CancellationToken cancellationToken)
        {
            Thread.Sleep(1000);
            if (!_nanoAlreadyInit || _deviceChangeDetected)
            {
                Log("[Scheduler_DoWork] CyUSBDevice not instanciated", 1);
                SetNanoDevice();
                // With no matching device, the task ends and State is left unchanged.
                if (_cyUSBDevice == null) return;
                Log("[Scheduler_DoWork] CyUSBDevice is now found and instanciated", 1);
                // This only enqueues the init frames and the info request. They run in this loop,
                // so State stays Connecting until GetNanoInfos sets Connected and then Free.
                InitCyUSBDevice();
                _deviceChangeDetected = false;
                State = CxDefinitions.DeviceState.DeviceStateConnecting;
            }
            else
            {
                State = CxDefinitions.DeviceState.DeviceStateAlreadyConnected;
            }

            while (State != CxDefinitions.DeviceState.DeviceStateDisconnected)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Log("[Scheduler_DoWork] Cancel Task requested", 1);
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // A missing device ends the loop, because Disconnected fails the while condition.
                if (_cyUSBDevice == null)
                {
                    State = CxDefinitions.DeviceState.DeviceStateDisconnected;
                    continue;
                }
                if ((!_cyUSBDevice.AlreadyDisposed &&
                     State != CxDefinitions.DeviceState.DeviceStateDisconnected) ||
                    State == CxDefinitions.DeviceState.DeviceStateConnecting)
                {
                    // An empty queue gets a "wait" entry, so each pass still reads the IN
                    // endpoint; that read is how push-button presses are noticed.
                    if (_nanoPacket.Count() <= 0)
                        _nanoPacket.Enqueue(new[] { "wait", "", "true" });
                    var dequeueInput = _nanoPacket.Dequeue();

                    var waitAnswer = true;
                    // One-element entries default to a read. Three-element entries carry "true"
                    // for a read, or "false" to send element [1].
                    if (dequeueInput.Length > 1)
                    {
                        waitAnswer = dequeueInput[2] == "true";
                    }
                   
                    switch (dequeueInput[0])
                    {
                        case "CalibrateNano":
                            if (State == CxDefinitions.DeviceState.DeviceStateDisconnected)
                                continue;
                            var retryCalibrationCount = 0;
                            var result = false;

                            State = CxDefinitions.DeviceState.DeviceStateCalibrating;

                            // The post-increment compares before counting, so attempts run with
                            // counts 1 to 4 and the "failed" log appears on the fourth. The loop
                            // stops at the first true result.
                            while (!result && retryCalibrationCount++ < 4)
                            {
                                if (retryCalibrationCount > 3)
                                {
                                    Log("Calibration failed (" + retryCalibrationCount + ")", 1);
                                }

                                Log("Calibration start (" + retryCalibrationCount + ")", 1);
                                result = StartCalibrationOnTask();
                                Log("Calibration temp (" + result + ")", 1);
                            }

                            Log("Calibration ended (" + result + ")", 1);
                            State = result ? CxDefinitions.DeviceState.DeviceStateCalibrated : CxDefinitions.DeviceState.DeviceStateNotCalibrated;
                            break;
                        // Self-renewing: after each frame, or each failed try, the command
                        // re-enqueues itself.
                        case "StartStreaming":

                            if (State != CxDefinitions.DeviceState.DeviceStateDisconnected)
                            {
                                var bytes = AskImageBytesManual();
                                if (bytes == null)
                                {
                                    _nanoPacket.Enqueue(new[] { "StartStreaming" });
                                    continue;
                                }
                                else
                                {
                                    ConvertByteArrayToBitmap(bytes);
                                }

                                _nanoPacket.Enqueue(new[] { "StartStreaming" });
                            }
                            break;
                        case "StopStreaming":
                            if (State != CxDefinitions.DeviceState.DeviceStateDisconnected)
                            {
                                _nanoPacket.RemoveByKey("StartStreaming");
                                SetLed(false);
                            }
                            break;
                        case "GetImage":
                            if (State != CxDefinitions.DeviceState.DeviceStateDisconnected)
                            {
                                GetImage_job();
                            }
                            break;
                        case "GetColors":
                            if (State != CxDefinitions.DeviceState.DeviceStateDisconnected)
                            {
                                var image = AskImageBytes();
                                if (image != null)
                                {
                                    GetColorFromListofBytes(image);
                                }
                                else
                                {
                                    Log("[Task - GetColors] Image null", 1);
                                }
                            }

                            break;
                        // Init frames come from InitCyUSBDevice. An empty frame with "true" reads
                        // one reply; the others are written out.
                        case "init":

                            ExecuteStatement(dequeueInput[1], waitAnswer);

                            break;
                        case "wait":
                            if (State != CxDefinitions.DeviceState.DeviceStateDisconnected)
                            {
                                ExecuteStatement(dequeueInput[1], waitAnswer);
                                /* Naneye button pressed from device */
                                if (_answer != null && _answer.Length != 0 && _answer[_answer.Length - 2] == 2 &&
                                    !_CameraIsCalibrating)
                                {
                                    // The device reports a press with 2 as the reply's
                                    // second-to-last byte; the reply's bytes 4 and 5 are echoed
                                    // back and the press is counted. The echo overwrites _answer
                                    // with the sent frame, whose second-to-last byte is 0x42, so
                                    // the same press is not counted twice.
                                    AdditionalCommand("00", "42",
                                        _answer[4].ToString("X2") + " " + _answer[5].ToString("X2"));
                                    PushButtonStatus++;
                                    State = CxDefinitions.DeviceState.DeviceStateFree;
                                }
                            }

                            break;
                        case "GetNanoInfos":
                            // Writes the info request, reads the acknowledgment (second-to-last
                            // byte 67, which is 0x43) and checks its checksum. It then reads until
                            // the byte 31 from the end is 66 (0x42). A failed step drops the entry
                            // without a retry.
                            if (State == CxDefinitions.DeviceState.DeviceStateDisconnected) continue;

                            var identityMarkerOffset = "31";
                            var ListReverseIndex = new List<int>
                            {
                                4,
                                5
                            };

                            ExecuteStatement(dequeueInput[1], waitAnswer);
                            ExecuteStatement("", true);

                            if (_answernumber == 0) continue;

                            if (_answer[_answernumber - 2].ToString() != "67") continue;

                            if (!CheckConformChecksum(_answer))
                            {
                                Log("[GetNanoInfos] ERROR : Checksum incorrect", 3);
                                continue;
                            }

                            var answerversion = WaitOnAnswerFromDevice(66, Convert.ToInt32(identityMarkerOffset));

                            if (answerversion == null)
                            {
                                Log("[GetNanoInfos] ERROR : Did not get the right answer from Device", 3);
                                continue;
                            }

                            // Acknowledges the identity reply by echoing its bytes 4 and 5, as
                            // other exchanges do.
                            AdditionalCommand("00", "42",
                                answerversion[ListReverseIndex[0]].ToString("X2") + " " +
                                answerversion[ListReverseIndex[1]].ToString("X2"));

                            // Each version is built from three bytes in reverse order with {0:X},
                            // which adds no padding: bytes 17, 16, 15 = 0x01, 0x0A, 0x02 give
                            // "1A2".
                            var versionCamCPLD = string.Format("{0:X}", (answerversion[17])) +
                                                 string.Format("{0:X}", (answerversion[16])) +
                                                 string.Format("{0:X}", (answerversion[15]));

                            var versionCamHardware = string.Format("{0:X}", (answerversion[11])) +
                                                     string.Format("{0:X}", (answerversion[10])) +
                                                     string.Format("{0:X}", (answerversion[9]));

                            // The model name is four bytes written as hex text, then decoded two
                            // hex digits per character: 0x41 0x42 0x43 0x44 gives "ABCD".
                            var myModelName = string.Format("{0:X}", (answerversion[18])) +
                                              string.Format("{0:X}", (answerversion[19])) +
                                              string.Format("{0:X}", (answerversion[20])) +
                                              string.Format("{0:X}", (answerversion[21]));
                            var sb = new StringBuilder();
                            for (var i = 0; i < myModelName.Length; i += 2)
                            {
                                var twoCharacter = myModelName.Substring(i, 2);
                                sb.Append(Convert.ToChar(Convert.ToUInt32(twoCharacter, 16)));
                            }

                            myModelName = sb.ToString();
                            // The serial number is bytes 23 to 31, decoded the same way into nine
                            // characters.
                            var mySerialNumber = string.Format("{0:X}", (answerversion[23])) +
                                                 string.Format("{0:X}", (answerversion[24])) +
                                                 string.Format("{0:X}", (answerversion[25])) +
                                                 string.Format("{0:X}", (answerversion[26])) +
                                                 string.Format("{0:X}", (answerversion[27])) +
                                                 string.Format("{0:X}", (answerversion[28])) +
                                                 string.Format("{0:X}", (answerversion[29])) +
                                                 string.Format("{0:X}", (answerversion[30])) +
                                                 string.Format("{0:X}", (answerversion[31]));
                            var sb2 = new StringBuilder();
                            for (var i = 0; i < mySerialNumber.Length; i += 2)
                            {
                                var twoCharacter = mySerialNumber.Substring(i, 2);
                                sb2.Append(Convert.ToChar(Convert.ToUInt32(twoCharacter, 16)));
                            }

                            mySerialNumber = sb2.ToString();


                            string versionCamSoftware = string.Format("{0:X}", (answerversion[14])) +
                                                        string.Format("{0:X}", (answerversion[13])) +
                                                        string.Format("{0:X}", (answerversion[12]));

                            NanoDevice.CpldVersion = versionCamCPLD;
                            // The hex digits are parsed as decimal: bytes 14, 13, 12 = 0x01, 0x02,
                            // 0x03 give "123", which is version 123. A hex letter in the text
                            // makes int.Parse throw.
                            NanoDevice.SoftwareVersion = int.Parse(versionCamSoftware);
                            NanoDevice.HardwareVersion = int.Parse(versionCamHardware);
                            NanoDevice.SerialNumber = mySerialNumber;
                            NanoDevice.ModelName = myModelName;
                            // A hardware version of 362 or more selects model version 2, which
                            // changes the ICC transform, the color extraction and the calibration
                            // red limit. For example, bytes 11, 10, 9 = 0x03, 0x06, 0x02 give 362,
                            // so model 2.
                            NanoDevice.ModelVersion = NanoDevice.HardwareVersion >= 362 ? 2 : 1;
                            
                            Log(NanoDevice.CpldVersion, 1);
                            Log(NanoDevice.SoftwareVersion.ToString(), 1);
                            Log(NanoDevice.HardwareVersion.ToString(), 1);
                            Log(NanoDevice.SerialNumber, 1);
                            Log(NanoDevice.ModelName, 1);
                            Log(NanoDevice.ModelVersion.ToString(), 1);
                            
                            // Two sets raise two NanoStateChanged events, Connected and then Free.
                            State = CxDefinitions.DeviceState.DeviceStateConnected;
                            State = CxDefinitions.DeviceState.DeviceStateFree;

                            break;
                    }
                }
            }

            // Reached once State is Disconnected. The final check throws only if cancellation was
            // also requested.
            Log("Task cancelled", 1);
            if (State != CxDefinitions.DeviceState.DeviceStateDisconnected)
            {
                State = CxDefinitions.DeviceState.DeviceStateDisconnected;
            }

            Log("[Scheduler_DoWork] Cancel Task requested (out of loop)", 1);

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Given an array of bytes, transform them into a RGB cloned image and extract its colors
        /// </summary>
        /// <param name="value">Bytes to be transformed</param>
        /// <returns>Did the transformation occur ?</returns>
        private bool GetColorFromListofBytes(byte[] value)
        {
            // The conversion also stores the image bytes and bitmaps and raises their events
            // before any colors are extracted.
            var bitm = ConvertByteArrayToBitmap(value);

            if (bitm == null)
            {
                return false;
            }
            
            try
            {
                // Assigning Colors raises ColorsChanged with the new list.
                Colors = CxImage.GetMainColorsFromUiImage(bitm,NanoDevice.ModelVersion).ToArray();
            }
            catch (Exception e)
            {
                Log("[GetColorFromListofBytes] Error: " + e, 3);
                return false;
            }


            return true;
        }


        /// <summary>
        /// Resets the protocol and calibration state, creates the store and queue, and replaces any
        /// existing detector. When a device is already present, one reply decides between the full
        /// init frames and the info request alone; the scheduler then starts.
        /// </summary>
        private void QueueInit()
        {
            Log("[Init] Called", 1);
            _imagetype = CxDefinitions.ImageType.ImageTypeRaw;
            _typeReferenceColor = 0;
            _yuvimagecounter = 0;

            Store = new NanoStore(_resourcePath);
            _nanoPacket = new MessageQueue();
            _currentEndpoint = null;
            _cyUSBDevice = null;
            _isledon = false;
            // 224*224 bytes, the size of one raw frame.
            _yuvintarray2 = new byte[50176];

            _yuvrgbmediumcolors = InitializeDefaultArray<CxRGBColor>(4);

            // Starting steps of the exposure search. The same values are restored when calibration
            // sees a saturated center.
            _cameraExpositionLimit = 1;
            _cameraIncreaseIpLimit = 174;
            _cameraIncreaseImLimit = 20;
            _isStrongerExposure = false;
            _isWeakerExposure = false;
            _dim = 1;
            _compteur = 3;
          
           
            if (_deviceDetector == null)
            {
                Log("[Init] _deviceDetector worker will be created", 1);
                _deviceDetector = new DeviceDetector();
                _deviceDetector.DeviceInserted += _deviceDetector_DeviceInserted;
                _deviceDetector.DeviceRemoved += _deviceDetector_DeviceRemoved;
            }
            else
            {
                Log("[Init] _deviceDetector worker already created", 1);
                _deviceDetector.Dispose();
                _deviceDetector = new DeviceDetector();
                _deviceDetector.DeviceInserted += _deviceDetector_DeviceInserted;
                _deviceDetector.DeviceRemoved += _deviceDetector_DeviceRemoved;
            }

            if (_deviceDetector.isColorcatchConnected())
            {
                Log("[Init] A colorcatch nano is already connected", 1);
                SetNanoDevice();
                if (_cyUSBDevice == null) return;
                ExecuteStatement("", true);
                // A 7-byte reply whose fourth byte is 0x38, the same length and command byte as
                // the metadata request, leads to the full init sequence. Any other reply,
                // including an empty one, which fails the length test first, only requests model
                // info.
                if (_answer.Length == 7 && _answer[3].ToString().Equals("56"))
                {
                    Log("[Init] CyUSBDevice not instanciated", 1);
                    InitCyUSBDevice();
                }
                else
                {
                    Log("[Init] CyUSBDevice already instanciated -> getNanoInfos", 1);
                    RequestModelInfo();
                }

                // Marks the device as ready, so Scheduler_DoWork skips discovery and reports
                // AlreadyConnected.
                _nanoAlreadyInit = true;
                StartScheduling();
            }
            else
            {
                _nanoAlreadyInit = false;
            }
        }

        /// <summary>
        /// Demosaics a raw frame with _yuv, clamps it with FixOverflowIntArray, forces alpha and
        /// publishes. ImageBytes is set before ImageBitmap, because the ImageBitmap setter builds
        /// the profiled bitmap from the bytes ImageBytes computes. Returns a copy of the raw
        /// bitmap, or null after logging an error.
        /// </summary>
        private Bitmap ConvertByteArrayToBitmap(byte[] value)
        {
            try
            {
                var result = _yuv.DemosaicImageBest(value);

                result = CxImage.FixOverflowIntArray(result);

                for (int i = 0; i < result.Length / 4; i++)
                    result[4 * i] = 255; //force alpha before bitmap call

                ImageBytes = result;

                ImageBitmap = GetBitmapOfImageFromByte(result);
            }
            catch (Exception e)
            {
                Log("[GetColoredImageBitmapFromBytesFast] Error: " + e, 3);
                return null;
            }

            return new Bitmap(ImageBitmap);
        }
        
        
        
        /// <summary>
        /// One capture attempt with no retry. It sends the get-image frame, expects an
        /// acknowledgment with a valid checksum, and waits for a reply whose second-to-last byte is
        /// 0. It then gathers packets into a 50188-byte frame until a packet of six bytes or fewer.
        /// Every failure frees the device, pauses and returns null; success returns the shared
        /// _yuvintarray2.
        /// </summary>
        private byte[] AskImageBytesManual()
        {
            if (!_isledon)
                SetLed(true);
            if (_cyUSBDevice != null && State != CxDefinitions.DeviceState.DeviceStateDisconnected)
            {
                State = CxDefinitions.DeviceState.DeviceStateBusy;


                // A press pending in the previous reply is acknowledged and counted first. This
                // attempt then returns null, and the retrying callers try again.
                if (_answer != null && _answer.Length != 0 && _answer[_answer.Length - 2] == 2 &&
                    !_CameraIsCalibrating)
                {
                    AdditionalCommand("00", "42",
                        _answer[4].ToString("X2") + " " + _answer[5].ToString("X2"));
                    PushButtonStatus++;
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    return null;
                }
                // With counter 4 and _dim 1, the frame is "55 07 00 43 00 04 00 01 83 cs"; 07
                // counts the bytes between the length byte and the checksum.
                Compteur_Increase();
                // Demande d'image sous format Bayer
                string imageCheckSum = ChecksumCalculator.ComputeChecksum("55 07 00 43 " + GetCompteur() +
                                                                 " " + GetImageType() + " " + GetImageCommand);
                ExecuteStatement("55 07 00 43 " + GetCompteur() +
                    " " + GetImageType() + " " + GetImageCommand + " " + imageCheckSum, false);


                // Waiting for ack from device after asking for an image
                if (!WaitAckFromDevice())
                {
                    Log("[GetImageBytesManual] ERROR : Did not received ACK from Device", 3);
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(100);
                    return null;
                }

                if (!CheckConformChecksum(_answer))
                {
                    Log("[GetImageBytesManual] ERROR : Checksum incorrect", 3);
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(100);
                    return null;
                }

                var answerimage = WaitOnAnswerFromDevice(0, 2);

                if (answerimage == null)
                {
                    Log("[GetImageBytesManual] ERROR : Did not get the right answer from Device", 3);
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(100);
                    return null;
                }



                var tampon = new byte[50188];
                //We know that the image is 50188 bytes length in hexa string (224x224 + 12 meta information)
                var localoffsetimagecompteur = 0;


                // The first pass copies the reply that matched WaitOnAnswerFromDevice, and each
                // later packet longer than six bytes is appended. A packet of six bytes or fewer
                // ends the loop.
                do
                {
                    if (_answernumber <= 6)
                    {
                        continue;
                    }
                    for (var iwhile = 0; iwhile < _answernumber; iwhile++)
                    {
                        if (_answer != null) tampon[localoffsetimagecompteur] = _answer[iwhile];
                        localoffsetimagecompteur++;
                    }

                    ExecuteStatement("", true);

                } while (_answernumber > 6);


                // The short closing packet is placed at the end of the frame, so its
                // second-to-last byte lands at index 50186, the status byte checked below.
                for (var i2 = 0; i2 < _answernumber; i2++)
                    if (_answer != null)
                        tampon[tampon.Length - _answernumber + i2] = _answer[i2];



                // The pixels are bytes 10 to 50185: 50176 values, skipping 10 leading bytes and 2
                // trailing bytes.
                for (var i = 10; i < tampon.Length - 2; i++)
                {
                    _yuvintarray2[i - 10] = tampon[i];
                }


                // check if everything is fine with the answer
                if (tampon[tampon.Length - 2] == 85) // Timeout ? 0x55 reçu
                {
                    Log("[GetImageBytesManual] Image timeout : 0x55", 2);
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(100);
                    return null;
                }
                // Unlike a timeout, a bad checksum or a corrupted status still sends the
                // acknowledgment with frame bytes 6 and 7 before returning null.
                if (!CheckConformChecksum(tampon))
                {
                    Log("[GetImageBytesManual] Bad checksum for image byte", 2);
                    AdditionalCommand("00", "42",
                        tampon[6].ToString("X2") + " " + tampon[7].ToString("X2"));
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(100);
                    return null;
                }
                if (tampon[tampon.Length - 2] == 170) // Image corrompue
                {
                    Log("[GetImageBytesManual] Image Corrupted : 0xAA", 2);
                    AdditionalCommand("00", "42",
                        tampon[6].ToString("X2") + " " + tampon[7].ToString("X2"));
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(100);
                    return null;
                }
                // Success is acknowledged the same way, then the device is freed.
                AdditionalCommand("00", "42", tampon[6].ToString("X2") + " " + tampon[7].ToString("X2"));

                State = CxDefinitions.DeviceState.DeviceStateFree;

                if (tampon.Length == 0) return null;
                if (tampon.Length < 50176) return null;

                return _yuvintarray2;
            }

            State = CxDefinitions.DeviceState.DeviceStateDisconnected;

            Log("[GetImageBytesManual] Cannot perform : GetImageBytesManual action because Nano is not connected", 2);
            return null;
        }



        /// <summary>
        /// Cleanup for process exit and the finalizer. It disposes only the detector; the USB
        /// device is left to DisposeNano.
        /// </summary>
        private void Dispose()
        {
            Log("Close connection", 1);
            _deviceDetector?.Dispose();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// The counter advances even when the LED already matches and nothing is sent. The flag is
        /// set before confirmation and flipped back if no acknowledgment arrives, or if the reply's
        /// second-to-last byte is not 4 (on) or 34 (off). Without a device, it only logs.
        /// </summary>
        private void SetLed(bool ledstate)
        {
            if (_cyUSBDevice != null)
            {
                State = CxDefinitions.DeviceState.DeviceStateBusy;
                Compteur_Increase();
                if (_isledon == ledstate)
                {
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    return;
                }

                if (ledstate)
                {
                    // LED ON
                    string checkSumLedOn = ChecksumCalculator.ComputeChecksum("55 08 00 43 " + GetCompteur() +
                                                                     " " + GetImageType() + " A1 04");
                    // The on frame carries A1 04, hence length 08; the off frame carries A2 alone,
                    // hence length 07.
                    ExecuteStatement("55 08 00 43 " + GetCompteur() + " " + GetImageType() + " A1 04 " +
                        checkSumLedOn, false);
                    _isledon = true;
                }
                else
                {
                    // LED OFF
                    string checkSumLedOff = ChecksumCalculator.ComputeChecksum("55 07 00 43 " + GetCompteur() +
                                                                      " " + GetImageType() + " A2");
                    ExecuteStatement("55 07 00 43 " + GetCompteur() + " " + GetImageType() + " A2 " + checkSumLedOff, false);
                    _isledon = false;
                }

                if (!WaitAckFromDevice())
                {
                    Log("[LedOnOff] ERROR : Did not received ACK from Device", 2);
                    _isledon = !_isledon;
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(300);
                    return;
                }

                var answerled = WaitOnAnswerFromDevice(ledstate ? (byte)4 : (byte)34, 2);

                if (answerled == null)
                {
                    Log("[LedOnOff] ERROR : Led did not switch OFF or ON", 2);
                    _isledon = !_isledon;
                    State = CxDefinitions.DeviceState.DeviceStateFree;
                    Thread.Sleep(300);
                    return;
                }

                // Echoes bytes 4 and 5 of the matching reply to acknowledge it, then frees the
                // device.
                AdditionalCommand("00", "42", _answer[4].ToString("X2") + " " + _answer[5].ToString("X2"));
                if (_CameraIsCalibrating)
                {
                    Thread.Sleep(500);
                }

                State = CxDefinitions.DeviceState.DeviceStateFree;
            }
            else
                Log("[LedOnOff] Cannot perform : LedOnOFF action because Nano is not connected", 2);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Drasator">Drasator</see>
        /// </summary>
        ~Drasator()
        {
            Log("[Destructor Drasator] called", 1);
            Dispose();
        }

        /// <summary>
        /// Queues the start-up exchange, with reads and writes alternating as the flags say. Each
        /// written frame ends with the two's complement of its byte sum after 55:
        /// 06+00+02+00+00+80+38 = 0xC0 gives 40. The info request follows, so the identity is read
        /// right after init.
        /// </summary>
        private void InitCyUSBDevice()
        {
            Log("Init started", 1);
            _nanoPacket.Enqueue(new[] { "init", "", "true" });
            _nanoPacket.Enqueue(new[] { "init", "55 06 00 02 00 00 80 38 40", "false" });
            _nanoPacket.Enqueue(new[] { "init", "", "true" });
            _nanoPacket.Enqueue(new[] { "init", "55 06 00 12 00 01 FF F9 EF", "false" });
            _nanoPacket.Enqueue(new[] { "init", "55 07 00 3F 00 02 00 01 01 B6", "false" });
            _nanoPacket.Enqueue(new[] { "init", "", "true" });
            Log("Init complete", 1);
            RequestModelInfo();
        }

        /// <summary>
        /// One transfer with the USB device. A read uses the IN endpoint and a 512-byte buffer and
        /// ignores text. A write uses the OUT endpoint and one byte per space-separated hex token.
        /// Afterwards the buffer is cut to the reported length; a failed or zero-length transfer
        /// leaves an empty array and 0. Empty text means the 7-byte metadata request.
        /// </summary>
        private void ExecuteStatement(string text, bool fromIn)
        {
            if (text.Length == 0) text = "55 04 00 38 00 00 C4"; // Get Camera MetaData

            _currentEndpoint = fromIn ? _cyUSBDevice.InEndPt : _cyUSBDevice.OutEndPt;

            _answernumber = fromIn ? 512 : text.Split(' ').Length;

            _answer = new byte[_answernumber];

            if (!_currentEndpoint.IsIn())
            {
                var valeursArray = text.Split(' ');
                var offset = 0;

                foreach (var valeur in valeursArray)
                {
                    if (valeur.Length <= 0)
                        continue;

                    try
                    {
                        // The index is taken before parsing, so a bad token is logged and leaves a
                        // zero byte in its slot. Empty tokens from doubled spaces are skipped and
                        // leave trailing zeros.
                        _answer[offset++] = (byte)Convert.ToInt32(valeur, 16);
                    }
                    catch (Exception ex)
                    {
                        Log("[ExecuteStatement] Error: " + ex.Message, 3);
                    }
                }
            }

            _currentEndpoint.SetTimeOut(800u);

            var xfer = false;
            try
            {
                xfer = _currentEndpoint.Write(ref _answer, ref _answernumber);
            }
            catch (Exception e)
            {
                Log("[ExecuteStatement] Error: " + e, 3);
            }

            Array.Resize(ref _answer, _answernumber);

            // An empty reply is what the wait loops use as their stop signal.
            if (_answernumber == 0 || !xfer)
            {
                _answer = new byte[0];
                _answernumber = 0;
            }
        }

        /// <summary>
        /// Reads one packet. An acknowledgment has 67 (0x43) as its second-to-last byte; a one-byte
        /// packet makes the index -1, and the exception path returns false.
        /// </summary>
        private bool WaitAckFromDevice()
        {
            ExecuteStatement("", true);
            if (_answernumber == 0)
                return false;

            try
            {
                return _answer[_answernumber - 2].ToString() == "67";
            }
            catch (Exception ex)
            {
                Log("[WaitAckFromDevice] Exception raised in WaitAckFromDevice" + ex.Message, 3);
                return false;
            }
        }

        /// <summary>
        /// Keeps reading until the byte at _answernumber - position equals expected; packets
        /// shorter than position are skipped. Position 2 looks at the second-to-last byte, so (0,
        /// 2) waits for an image header and (66, 31) for the identity reply. Returns the shared
        /// _answer array, or null on an empty read or an exception.
        /// </summary>
        private byte[] WaitOnAnswerFromDevice(byte expected, int position = 2)
        {
            try
            {
                // An empty reply (the read timed out) ends the wait with a null result.
                while (_answernumber != 0 && (_answernumber < position || _answer[_answernumber - position] != expected))
                {
                    ExecuteStatement("", true);
                }
            }
            catch (Exception ex)
            {
                Log("[WaitOnAnswerFromDevice] Exception raised in WaitOnAnswerFromDevice" + ex.Message, 3);
                return null;
            }

            if (_answernumber == 0 || _answer[_answernumber - position] != expected)
                return null;
            return _answer;
        }

        /// <summary>
        /// Returns the Compteur in hexa, as two bytes separated by a space
        /// </summary>
        /// <returns>formatted integer compteur</returns>
        private string GetCompteur()
        {
            // Counter 4 gives "4", padded to "0004" and split into "00 04". Above 0xFFFF the text
            // has more than four digits: 0x10000 gives "10 000".
            var temp = _compteur.ToString("X");
            return temp.PadLeft(4, '0').Insert(2, " ");
        }

        /// <summary>
        /// Returns the CameraType in hexa, as two bytes separated by a space
        /// </summary>
        /// <returns>Camera type</returns>
        private string GetImageType()
        {
            // _dim 1 gives "00 01".
            var temp = _dim.ToString("X");
            return temp.PadLeft(4, '0').Insert(2, " ");
        }

        /// <summary>
        /// Increments the message counter
        /// </summary>
        private void Compteur_Increase()
        {
            _compteur = _compteur + 1;
        }


        /// <summary>
        /// Notifies of an unsucceeded calibration
        /// </summary>
        private void NotifyCalibrationUnsucceed()
        {
            // Any other reason throws ArgumentOutOfRangeException, which reaches the catch in
            // StartCalibrationOnTask and makes the attempt return false.
            switch (_failedReason)
            {
                case CxDefinitions.CalibrationFailedReason.CalibrationFailedReasonUnderExposedStartingExpositionCalibration:
                    Log("[NotifyCalibrationUnsucceed] Under Exposed starting exposition calibration", 3);
                    break;
                case CxDefinitions.CalibrationFailedReason.CalibrationFailedReasonRegister300CToMax:
                    Log("[NotifyCalibrationUnsucceed] Register 300CToMax", 3);
                    break;
                case CxDefinitions.CalibrationFailedReason.CalibrationFailedReasonUnderExposedDuringColorGainCalibration:
                    Log("[NotifyCalibrationUnsucceed] Under Exposed during Color gain Calibration", 3);
                    break;
                case CxDefinitions.CalibrationFailedReason.CalibrationFailedReasonToLongToCalibrate:
                    Log("[NotifyCalibrationUnsucceed] Calibration taking to much time", 3);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _didcalibratethiscall = false;
        }

        /// <summary>
        /// One calibration capture: it retries until an image arrives or the device is gone, loads
        /// the image into _yuv and counts it. If no image arrives, the counter does not advance.
        /// </summary>
        private void CalibrationTreatment()
        {
            byte[] image;
            do
            {
                image = AskImageBytesManual();
            } while (image == null && !_cyUSBDevice.AlreadyDisposed &&
                     State != CxDefinitions.DeviceState.DeviceStateDisconnected);

            if (image == null) return;
            var arrayofInt = new int[image.Length];
            for (int j = 0; j < image.Length; j++)
                arrayofInt[j] = image.ElementAt(j);
            LoadImageValues(arrayofInt);

            _yuvimagecounter = _yuvimagecounter + 1;
        }

        /// <summary>
        /// Retrying capture for single-shot commands. It returns null at once when disconnected,
        /// and returns null with the LED left on if the loop ends without an image. On success it
        /// switches the LED off before returning the shared buffer.
        /// </summary>
        private byte[] AskImageBytes()
        {
            if (State == CxDefinitions.DeviceState.DeviceStateDisconnected) return null;
            if (!_isledon)
                SetLed(true);
            byte[] image;
            do
            {
                image = AskImageBytesManual();
            } while (image == null && !_cyUSBDevice.AlreadyDisposed &&
                     State != CxDefinitions.DeviceState.DeviceStateDisconnected);

            if (image == null) return null;


            if (_isledon)
                SetLed(false);
            return image;
        }


        /// <summary>
        /// Every caller passes index 00, offset 42 and two reply bytes. For reply bytes 12 and 34
        /// the frame is "55 06 00 02 12 34 00 42 70", where 70 is the two's complement of 0x90.
        /// </summary>
        private void AdditionalCommand(string index, string offset, string value)
        {
            var trame = "55 06 00 02 " + value + " " + index + " " + offset;

            ExecuteStatement(trame + " " + ChecksumCalculator.ComputeChecksum(trame), false);
        }

        /// <summary>
        /// Asks _yuv for the medium color of a 40x40 window around the center; for 224x224 that is
        /// (92,92) to (132,132).
        /// </summary>
        private CxRGBColor FetchCenterColor()
        {
            var lefttop = new ImagePoint
            {
                X = Convert.ToInt32(_yuv.MWidth * 0.5 - 20),
                Y = Convert.ToInt32(_yuv.MHeight * 0.5 - 20)
            }; //Lefttop
            var rightbottom = new ImagePoint
            {
                X = Convert.ToInt32(_yuv.MWidth * 0.5 + 20),
                Y = Convert.ToInt32(_yuv.MHeight * 0.5 + 20)
            }; //Rightbottom

            return _yuv.GetMediumColorOnRawImageFromPosition(lefttop, rightbottom);
        }

        /// <summary>
        /// Hands NanoDevice to the store before StartCalibrationOnTask checks HasMatch.
        /// </summary>
        private void AddOrUpdateNanoInStore()
        {
            Store.AddOrUpdateNano(NanoDevice);
        }

        /// <summary>
        /// Resets the registers and gains to their defaults, then writes 300C=434, 3012=9 and
        /// 3014=153 to the sensor as 16-bit registers.
        /// </summary>
        private void CalibrationInitialization()
        {
            CalibrationInitialization2();
            RegisterParser("0C_30," + ConvertToHexa(NanoDevice.RegisterValue300C, 4) + " 12_30," +
                           ConvertToHexa(NanoDevice.RegisterValue3012, 4) + " 14_30," +
                           ConvertToHexa(NanoDevice.RegisterValue3014, 4));
        }

        /// <summary>
        /// Static because the flag is static; it is called only after the gains are saved.
        /// </summary>
        private static void SetDidCalibrateThisCall()
        {
            _didcalibratethiscall = true;
        }


        /// <summary>
        /// Decision on the first calibration image. A center darker than the limits fails the
        /// attempt. A green value above 254 is saturation, so registers and steps are reset and the
        /// exposure search runs. Otherwise four samples are averaged into the gains. It does
        /// nothing unless State is Calibrating or Free.
        /// </summary>
        private void CalibrationTreatmentBayer()
        {
            var limitValue = 220.0;

            if(NanoDevice.ModelVersion == 2)
            {
                limitValue = 160.0;
            }

            if (State != CxDefinitions.DeviceState.DeviceStateCalibrating &&
                State != CxDefinitions.DeviceState.DeviceStateFree)
                return;

            var getcenterpixel = FetchCenterColor();

            // The limits are red at least 220 (160 on model 2), green 230 and blue 160. A center
            // of (210, 240, 200) fails on red on model 1 and passes on model 2.
            if (getcenterpixel.R < limitValue || getcenterpixel.G < 230 || getcenterpixel.B < 160)
            {
                if (_typeReferenceColor == 2)
                {
                    CalibrationInitialization();
                    _failedReason = CxDefinitions.CalibrationFailedReason
                        .CalibrationFailedReasonUnderExposedStartingExpositionCalibration;
                    NotifyCalibrationUnsucceed();
                    return;
                }

                _failedReason = CxDefinitions.CalibrationFailedReason.CalibrationFailedReasonToLongToCalibrate;
                NotifyCalibrationUnsucceed();
                return;
            }

            if (getcenterpixel.G > 254)
            {
                CalibrationInitialization();

                _cameraExpositionLimit = 1;
                _cameraIncreaseIpLimit = 174;
                _cameraIncreaseImLimit = 20;
                _isStrongerExposure = false;
                _isWeakerExposure = false;                   

                CalibrationTreatmentBayer2();
            }
            else
            {
                _yuvimagecounter = 0;
                GetClonedRGBMediumColorFromMeasure();
            }
        }

        /// <summary>
        /// Recursive: each call captures one image and stores its center color at index
        /// _yuvimagecounter-1, until four samples exist (callers reset the counter to 0). The
        /// average gives green gain 255/G*1.07, then blue G/R and red G/B, each times that green
        /// gain. R=240, G=245, B=200 gives about 1.114, 1.137 and 1.364.
        /// </summary>
        private void GetClonedRGBMediumColorFromMeasure()
        {
            CalibrationTreatment();
            var rgb = FetchCenterColor();
            _yuvrgbmediumcolors[_yuvimagecounter - 1] = rgb;



            if (_yuvimagecounter < 4)
                GetClonedRGBMediumColorFromMeasure();
            else
            {
                rgb.R = 0.0;
                rgb.G = 0.0;
                rgb.B = 0.0;

                for (var x = 0; x < 4; x++)
                {
                    rgb.R = rgb.R + _yuvrgbmediumcolors[x].R;
                    rgb.G = rgb.G + _yuvrgbmediumcolors[x].G;
                    rgb.B = rgb.B + _yuvrgbmediumcolors[x].B;
                }

                rgb.R = rgb.R / 4;
                rgb.G = rgb.G / 4;
                rgb.B = rgb.B / 4;
                _yuvrgbmediumcolors[0] = rgb;
              
                NanoDevice.BlueGain = rgb.G / rgb.R;
                NanoDevice.RedGain = rgb.G / rgb.B;
                NanoDevice.GreenGain = 255 / rgb.G * 1.07;

                NanoDevice.BlueGain = NanoDevice.BlueGain * NanoDevice.GreenGain;
                NanoDevice.RedGain = NanoDevice.RedGain * NanoDevice.GreenGain;
                // The image's blue and red gains take the device's red and blue values crosswise,
                // the same pairing LoadImageValues uses.
                _yuv.BlueGain = NanoDevice.RedGain;
                _yuv.RedGain = NanoDevice.BlueGain;
                _yuv.GreenGain = NanoDevice.GreenGain;
               

                // Seconds since the Unix epoch, as invariant-culture text.
                _CalibrationDate = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds
                    .ToString(CultureInfo.InvariantCulture);
                NanoDevice.LastTimeCalibration = _CalibrationDate;

                // Copies registers, gains and time to every stored entry with the same serial,
                // then saves the store and sets the success flag.
                if (Store.GetEntries().Count > 0)
                {
                    foreach (var cc in Store.GetEntries().Where(IsSameSerial))
                    {
                        cc.RegisterValue300C = NanoDevice.RegisterValue300C;
                        cc.RegisterValue3014 = NanoDevice.RegisterValue3014;
                        cc.RegisterValue3012 = NanoDevice.RegisterValue3012;
                        cc.RedGain = NanoDevice.RedGain;
                        cc.GreenGain = NanoDevice.GreenGain;
                        cc.BlueGain = NanoDevice.BlueGain;
                        cc.LastTimeCalibration = _CalibrationDate;
                    }
                }

                Store.SaveNanos();
                SetDidCalibrateThisCall();
            }
        }


        /// <summary>
        /// Recursive exposure search. Each call captures, reads the center green and moves one
        /// register. Too bright lowers 3012 while 3014 is 153, otherwise lowers 300C until it is
        /// 434, then lowers 3014. Too dark raises 3014 up to 327, then raises 300C. A green of 250
        /// or 251 moves on to gain sampling, and 300C passing 858 fails the attempt.
        /// </summary>
        private void CalibrationTreatmentBayer2()
        {
            CalibrationTreatment();
            var rgb = FetchCenterColor();

            if (rgb.G > 251)
            {
                if (NanoDevice.RegisterValue3014 != 153) 
                { // 153 is our initial value, if not already change (lower), then lets lower it.
                    if (NanoDevice.RegisterValue300C != 434) // 434 is our intial value, if not set continue, else, it cannot be lower.
                    {
                        _isWeakerExposure = true;

                        // The step is halved before use, with a floor of 1: 20 becomes 10, then 5,
                        // 2, 1.
                        _cameraIncreaseImLimit = Math.Max(1, (int)(_cameraIncreaseImLimit / 2.0));

                        NanoDevice.RegisterValue300C = NanoDevice.RegisterValue300C - _cameraIncreaseImLimit;
                        SetCamera16BitsRegister("0C_30", ConvertToHexa(NanoDevice.RegisterValue300C, 4));
                        CalibrationTreatmentBayer2();
                    }
                    else // 434 has been reached we cannot go lower with im, let's set ip to make it lower.
                    {
                        _isStrongerExposure = true;
                        _cameraIncreaseIpLimit = Math.Max(1, (int)(_cameraIncreaseIpLimit / 2.0));
                        NanoDevice.RegisterValue3014 = NanoDevice.RegisterValue3014 - _cameraIncreaseIpLimit;
                        SetCamera16BitsRegister("14_30", ConvertToHexa(NanoDevice.RegisterValue3014, 4));

                        CalibrationTreatmentBayer2();
                    }
                }
                else // We are on the initial ip value, so let's set io.
                {
                    NanoDevice.RegisterValue3012 = NanoDevice.RegisterValue3012 - _cameraExpositionLimit;
                    SetCamera16BitsRegister("12_30", ConvertToHexa(NanoDevice.RegisterValue3012, 4));

                    CalibrationTreatmentBayer2();
                }
            }
            else if (rgb.G < 250 && NanoDevice.RegisterValue3014 < 327)
            {
                if (_isStrongerExposure)
                    _cameraIncreaseIpLimit =
                        Math.Max(1, (int)(_cameraIncreaseIpLimit / 2.0)); /*Making sure i'll not be set to 0*/
                // From 153 with a step of 174, the first raise reaches 327, the cap, at once.
                NanoDevice.RegisterValue3014 = Math.Min(NanoDevice.RegisterValue3014 + _cameraIncreaseIpLimit, 327);
                SetCamera16BitsRegister("14_30", ConvertToHexa(NanoDevice.RegisterValue3014, 4));

                CalibrationTreatmentBayer2();
            }
            else if (rgb.G < 250 && NanoDevice.RegisterValue3014 == 327)
            {
                if (_isWeakerExposure)
                    _cameraIncreaseImLimit =
                        Math.Max(1, (int)(_cameraIncreaseImLimit / 2.0)); /*Making sure i'll not be set to 0*/
                // From 434 with an unhalved step of 20, 21 raises reach 854; the next would give
                // 874, above 858, so the attempt fails as Register300CToMax.
                if (NanoDevice.RegisterValue300C + _cameraIncreaseImLimit >
                    858)
                {
                    // Above theses values, images are strongly blurred and not meaningfull.
                    _typeReferenceColor = 2;
                    _failedReason = CxDefinitions.CalibrationFailedReason.CalibrationFailedReasonRegister300CToMax;
                    NotifyCalibrationUnsucceed();
                }
                else
                {
                    NanoDevice.RegisterValue300C = Math.Min(NanoDevice.RegisterValue300C + _cameraIncreaseImLimit, 858);
                    SetCamera16BitsRegister("0C_30", ConvertToHexa(NanoDevice.RegisterValue300C, 4));

                    CalibrationTreatmentBayer2();
                }
            }
            else
            {
                _yuvimagecounter = 0;
                GetClonedRGBMediumColorFromMeasure();
            }
        }




        /// <summary>
        /// Ensures _yuv is a 224x224 image of the kind _imagetype asks for, or refreshes its gains,
        /// then fills it. Raw frames write each value as a gray sample; RGB frames are decoded from
        /// YUV pairs. The kind check compares 0 for raw, 1 otherwise, with (int)_imagetype.
        /// </summary>
        private void LoadImageValues(IList<int> values)
        {
            if (_yuv == null)
            {
                if (_imagetype == CxDefinitions.ImageType.ImageTypeRaw)
                {
                    if(_yuv == null) _yuv = new CxImage();
                    _yuv.InitEmptyRawImageWithRegGain(NanoDevice.BlueGain, NanoDevice.GreenGain, NanoDevice.RedGain, 224,
                        224, CxImage.RawMatrixStartType.RawMatrixStartTypeGrbg);
                }
                else
                {
                    if(_yuv == null) _yuv = new CxImage();
                    _yuv.InitEmptyRgbImageWithWidth(224, 224);
                }
            }
            else
            {
                var ImageTypeA = _yuv.imageType == CxImage.ImageType.ImageTypeRaw ? 0 : 1;
                if (_yuv.MWidth != 224 || _yuv.MHeight != 224 || ImageTypeA != (int)_imagetype)
                {
                    _yuv = null;
                    if (_imagetype == CxDefinitions.ImageType.ImageTypeRaw)
                    {
                        _yuv?.InitEmptyRawImageWithRegGain(NanoDevice.BlueGain, NanoDevice.GreenGain, NanoDevice.RedGain,
                            224, 224, CxImage.RawMatrixStartType.RawMatrixStartTypeGrbg);
                    }
                    else
                    {
                        if(_yuv == null) _yuv = new CxImage();
                        _yuv.InitEmptyRgbImageWithWidth(224, 224);
                    }
                }
                else
                {
                    // Red and blue gains cross between NanoDevice and _yuv, as in
                    // GetClonedRGBMediumColorFromMeasure.
                    _yuv.RedGain = NanoDevice.BlueGain;
                    _yuv.GreenGain = NanoDevice.GreenGain;
                    _yuv.BlueGain = NanoDevice.RedGain;
                }
            }

            if (_imagetype == CxDefinitions.ImageType.ImageTypeRGB)
            {
                // Each four values hold Y, U, Y2 and V for two pixels that share chroma, written
                // at i/2 and i/2+1. U and V are centered on 128 and the results are clamped to
                // 0..255: Y=128, U=128, V=200 gives r about 228, g about 76, b 128.
                for (int count = values.Count / 4, i = 0; i < count - 4; i += 4)
                {
                    var y = values[i];
                    var u = values[i + 1];
                    var y2 = values[i + 2];
                    var v = values[i + 3];

                    var vn = v - 128;
                    var un = u - 128;
                    var r = (int)(y + 1.402 * vn);
                    var g = (int)(y - 0.344 * un - 0.714 * vn);
                    var b = (int)(y + 1.772 * un);

                    var r2 = (int)(y2 + 1.402 * vn);
                    var g2 = (int)(y2 - 0.344 * un - 0.714 * vn);
                    var b2 = (int)(y2 + 1.772 * un);
                    _yuv?.SetRGBColor(r < 0 ? 0 : r > 255 ? 255 : r,
                        g < 0 ? 0 : g > 255 ? 255 : g, b < 0 ? 0 : b > 255 ? 255 : b, i / 2);
                    _yuv?.SetRGBColor(r2 < 0 ? 0 : r2 > 255 ? 255 : r2,
                        g2 < 0 ? 0 : g2 > 255 ? 255 : g2, b2 < 0 ? 0 : b2 > 255 ? 255 : b2, (i / 2) + 1);
                }
            }
            else
            {
                if (_yuv == null) return;
                // values must hold at least MHeight*MWidth entries; a shorter list throws.
                var totalByteImage = _yuv.MHeight * _yuv.MWidth;
                for (var t = 0; t < totalByteImage; t++)
                {
                    var y = values[t];
                    _yuv.SetGrayColor(y, t);
                }
            }
        }

        /// <summary>
        /// Default starting point: registers 434, 9 and 153, gains 1.12, 1.09 and 1.45, and
        /// calibration date "0".
        /// </summary>
        private void CalibrationInitialization2()
        {
            _CalibrationDate = "0";
            NanoDevice.RegisterValue300C = 434;
            NanoDevice.RegisterValue3012 = 9;
            NanoDevice.RegisterValue3014 = 153;
            NanoDevice.BlueGain = 1.12;
            NanoDevice.GreenGain = 1.09;
            NanoDevice.RedGain = 1.45;
        }

        /// <summary>
        /// param "0C_30" gives the address bytes 0C 30, and value "01_B2" gives high byte 01 and
        /// low byte B2. The frame sends the low byte first: "55 0B 00 43 cc cc tt tt 91 0C 30 B2 01
        /// cs". It then waits for an acknowledgment and a reply with 66 eleven bytes from the end,
        /// and echoes reply bytes 4 and 5. It does not check State.
        /// </summary>
        private void SetCamera16BitsRegister(string param, string value)
        {
            var p = param.Split('_').GetValue(0);
            var v = param.Split('_').GetValue(1);
            var r14 = value.Split('_').GetValue(0);
            var r16 = value.Split('_').GetValue(1);
            Compteur_Increase();

            string checkSum16BitReg = ChecksumCalculator.ComputeChecksum("55 0B 00 43 " + GetCompteur() +
                                                                " " + GetImageType() + " " + SetRegister16Command + " " + p + " " + v + " " +
                                                                r16 + " " + r14);

            var myScript16BitReg = "55 0B 00 43 " + GetCompteur() +
                                        " " + GetImageType() + " " + SetRegister16Command + " " + p + " " + v + " " + r16 + " " + r14 + " " +
                                        checkSum16BitReg;
            var myreverseindex = new List<int>
            {
                4,
                5
            };

            ExecuteStatement(myScript16BitReg, false);

            if (_answernumber > 0)
                if (WaitAckFromDevice())
                {
                    if (!CheckConformChecksum(_answer)) Log("[SetCamera16BitsRegister] ERROR : Checksum incorrect", 1);

                    var response = WaitOnAnswerFromDevice(66, 11);

                    if (response == null)
                    {
                        Log("[SetCamera16BitsRegister] ERROR : Did not get the right answer from Device", 3);
                        return;
                    }

                    AdditionalCommand("00", "42",
                        response[myreverseindex[0]].ToString("X2") + " " +
                        response[myreverseindex[1]].ToString("X2"));
                }
        }

        /// <summary>
        /// Sends nothing unless State is Free.
        /// </summary>
        private void SetCamera8BitsRegister(string param, string value)
        {
            if (State == CxDefinitions.DeviceState.DeviceStateFree)
            {
                Compteur_Increase();
                var p = param.Split('_').GetValue(0);
                var v = param.Split('_').GetValue(1);
                string checkSum8BitReg = ChecksumCalculator.ComputeChecksum("55 07 00 43 " + GetCompteur() +
                                                                   " " + GetImageType() + " " + SetRegister8Command + " " + p + " " + v + " " +
                                                                   value);
                var myScript8BitReg = "55 07 00 43 " + GetCompteur() +
                                           " " + GetImageType() + " " + SetRegister8Command + " " + checkSum8BitReg;

                ExecuteStatement(myScript8BitReg, false);

                if (_answernumber != 0)
                    if (_answer[3] == 67) //ACK
                        Log("[SetCamera8BitsRegister] Answer received", 1);
                    else if (!WaitAckFromDevice())
                        Log("[SetCamera8BitsRegister] ERROR : Did not received ACK from Device", 3);

                if (!CheckConformChecksum(_answer))
                    Log("[SetCamera8BitsRegister] ERROR : Checksum incorrect :" + _answer, 3);

                var response = WaitOnAnswerFromDevice(66, 12);

                if (response == null)
                    Log("[SetCamera8BitsRegister] ERROR : Did not get the right answer from Device", 3);

                AdditionalCommand("00", "42",
                    _answer[4].ToString("X2") + " " + _answer[5].ToString("X2"));
            }

            Log("[SetCamera8BitsRegister] ColorCatchNano is busy - Another method is requesting info - Try later", 2);
        }

        /// <summary>
        /// A size field of 16 selects the 16-bit writer; any other value selects the 8-bit one.
        /// </summary>
        private void LauncherCameraRegisterParser(IEnumerable<string[]> tabRegister)
        {
            foreach (var tabReg in tabRegister)
            {
                var param = tabReg[0];
                var value = tabReg[1];
                var nbByte = Convert.ToInt32(tabReg[2]);
                if (nbByte == 16)
                    SetCamera16BitsRegister(param, value);
                else
                    SetCamera8BitsRegister(param, value);
            }
        }

        /// <summary>
        /// Splits "param,value" pairs on spaces. A two-character value is 8-bit, any other length
        /// 16-bit, so "01_B2", with five characters, is 16-bit. The table has room for three pairs,
        /// the number both callers pass; a pair without exactly one comma is skipped.
        /// </summary>
        private void RegisterParser(string registerMap)
        {
            var arr = registerMap.Split(' ');
            var tab = new string[3][];
            var j = 0;
            
            foreach (var pair in arr)
            {
                var param = pair.Split(',');
                if (param.Length != 2) continue;
                var param1 = param[0];
                var param2 = param[1];
                var nbRegister = param2.Length == 2 ? 8 : 16;
                tab[j] = new[]
                {
                    param1, param2, nbRegister.ToString()
                };
                j++;
            }

            if (tab.Any())
                LauncherCameraRegisterParser(tab);
        }

        /// <summary>
        /// 434 is 0x1B2, so "1B2" is padded to "01B2" and becomes "01_B2"; 9 gives "00_09".
        /// </summary>
        private static string ConvertToHexa(int value, int size)
        {
            var realhexa = value.ToString("X");
            return realhexa.PadLeft(size, '0').Insert(2, "_");
        }

        /// <summary>
        /// For 55 04 00 38 00 00 C4, the payload sum is 0x3C and its negation is 0xFFFFFFC4, whose
        /// last digits C4 match the final byte. A payload summing to 0 gives "0", which is too
        /// short, so the frame is rejected. The frame needs at least two bytes, or RemoveAt throws.
        /// </summary>
        private static bool CheckConformChecksum(byte[] listOfBytes)
        {
            /* Checksum computation :
             * the bytes between the header and the checksum are summed,
             * then the sum is taken in two's complement and its last byte
             * is compared to the received checksum.
             */
            var payload = listOfBytes.ToList();
            var frame = new List<byte>(payload);

            // removing header and checksum separately
            payload.RemoveAt(0);
            payload.RemoveAt(payload.Count - 1);

            var myCS = payload.Sum(c => c); //STEP 1
            myCS = ~myCS; //STEP 2
            myCS = myCS + 1; //STEP 3
            var cs = myCS.ToString("X");
            if (!(cs.Length > 2))
            {
                return false;
            }
            cs = cs.Substring(cs.Length - 2);

            return string.Format("{0:X2}", frame[frame.Count - 1]) ==
                   cs.Substring(cs.Length - 2);
        }

        /// <summary>
        /// Reads four bytes per pixel as A, R, G, B and places pixel i at column i%224 and row
        /// i/224 (integer division), so pixel 225 lands at (1,1). A full image is 200704 bytes; a
        /// shorter array leaves later pixels at the new bitmap's initial value.
        /// </summary>
        private static Bitmap GetBitmapOfImageFromByte(IList<byte> value)
        {
            var bitmap = new Bitmap(224, 224);
            
            for (var i = 0; i < value.Count / 4; i++)
                bitmap.SetPixel(i % 224, (int)Math.Ceiling((double)(i / 224)),
                    Color.FromArgb(value[4 * i], value[(4 * i) + 1], value[(4 * i) + 2], value[(4 * i) + 3]));

            return bitmap;
        }

        /// <summary>
        /// The assembly version, written into the log banner by LogInit.
        /// </summary>
        private static Version GetAssemblyVersion()
        {
            var asm = typeof(Drasator).Assembly;
            var assemblyName = asm.GetName();
            return assemblyName.Version;
        }


        /// <summary>
        /// Scans DeviceList for a device with the expected Name; the last match wins. With no
        /// match, _cyUSBDevice keeps its previous value, which QueueInit has set to null.
        /// </summary>
        private void SetNanoDevice()
        {
            Log("[SetNanoDevice] init", 1);
            foreach (USBDevice currentDevice in _deviceDetector.DeviceList)
            {
                var fullDesc = (UsbDeviceWrapper)currentDevice;
                if (fullDesc.Name != "COLORCATCH NANO") continue;
                _cyUSBDevice = fullDesc;
            }

            Log("[SetNanoDevice] end", 1);
        }


        /// <summary>
        /// Cancels any running scheduler and starts a new one. The change flag is set after the
        /// start call, but Scheduler_DoWork reads it only after its one-second pause, then finds
        /// and initializes the device again.
        /// </summary>
        private void _deviceDetector_DeviceInserted(object sender, DeviceChangedEventArgs e)
        {
            Log("Device Inserted: " + e.DeviceName, 1);

            try
            {
                _cts?.Cancel();
            }
            catch (Exception ex)
            {
                Log("[DeviceDetector_DeviceInserted] " + ex, 1);
            }

            StartScheduling();


            _deviceChangeDetected = true;
        }

        /// <summary>
        /// Setting Disconnected ends the scheduler loop and informs subscribers. Emptying
        /// DeviceList keeps SetNanoDevice from picking the removed device, and the cancel stops a
        /// task that is between checks.
        /// </summary>
        private void _deviceDetector_DeviceRemoved(object sender, DeviceChangedEventArgs e)
        {
            Log("Device Removed: " + e.DeviceName, 1);
            State = CxDefinitions.DeviceState.DeviceStateDisconnected;
            _deviceDetector.DeviceList = new List<USBDevice>();

            try
            {
                _cts?.Cancel();
            }
            catch (Exception ex)
            {
                Log("[DeviceDetector_DeviceRemoved] " + ex, 1);
            }
        }
    }
}
