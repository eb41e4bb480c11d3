/*
 * Declares the members COM clients may call, as a dual interface reachable both by early-bound
 * vtable calls and by late-bound IDispatch. Early binding relies on member order and on the fixed
 * Guid. Reordering, inserting or removing members, or changing the Guid, breaks clients built
 * against the current layout.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Drasator
{
    /// <summary>
    /// The COM interface of Drasator: its [ComVisible] members.
    /// </summary>
    [ComVisible(true)]
    [Guid("B4B1887C-421A-4AEA-BF87-0F7F32FEB36A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDrasator
    {
        int PushButtonStatus { get; set; }
        CxColorcatchColor[] Colors { get; set; }
        double[] ColorsArray { get; }
        Bitmap ImageBitmap { get; set; }
        Bitmap ImageBitmapProfiled { get; set; }
        byte[] ImageBytes { get; set; }
        byte[] ImageBytesProfiled { get; set; }
        CxColorcatch NanoDevice { get; set; }
        void GetColors();
        string GetCpldInfo();
        string GetHardwareVersion();
        string GetModelInfo();
        string GetSerialNumber();
        string GetSoftwareVersion();
        void GetImage();
        void StartStreaming();
        void StopStreaming();
        void DisposeNano();
        void CalibrateNano();
    }
}
