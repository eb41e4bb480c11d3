/*
 * Gives an in-memory dispenser a serial-port-like interface. The constructor builds the driver for
 * the chosen DispenserType around two queues it shares with that driver; Write feeds the
 * host-to-device queue and ReadCmd drains the device-to-host one. Open starts three background
 * threads: the driver loop, a poller that raises DataReceived while replies wait, and a monitor
 * that forwards codes from an error file to the driver. Close stops them by clearing IsOpen and
 * IsRun, and a Close must come between two calls to Open.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Common;
using System.Management;

namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    /// <summary>
    /// 虚拟机加样器
    /// </summary>
    internal class VirtualDispenser
    {
        #region 常量

        /// <summary>
        /// Looked for in the application base directory; when it appears, its contents are injected
        /// into the running driver as an error.
        /// </summary>
        private const string ERRORFILE = "scmerror.err";//错误代码文件

        #endregion
        #region 变量

        private IVirtualDriver virtualdriver;//虚拟加样器驱动
        private Queue<string> writequeue; //上位机往加样器发送数据指令存储列队
        private Queue<string> readqueue; //加样器返回给上位机数据指令存储列队
        private Thread writethread; //写线程,上位机往加样器发送数据指令
        private Thread readthread; //读线程,读取加样器返回给上位机数据指令
        private Thread errorthread; //错误监控线程,读取错误代码文件
        private DispenserType dispensertype;//加样器类型
        private string errorfilepath;//错误代码文件路径

        #endregion

        #region 公开属性
        /// <summary>
        /// 判断虚拟加样器链路是否已经创建并且可获取数正常.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// 虚拟加样器返回值个数
        /// </summary>
        public int CmdCountToRead
        {
            // Reports 0 while closed, even if replies are still queued.
            get 
            {
                lock (readqueue)
                {
                    if (IsOpen)
                        return readqueue.Count;
                    else
                        return 0;
                }
            }
        }

        #endregion

        #region 事件
        /// <summary>
        /// 数据接收事件
        /// </summary>
        public event EventHandler DataReceived;

        #endregion

        #region 构造及析构函数

        public VirtualDispenser(DispenserType dispensertype)
        {
            this.dispensertype = dispensertype;
            this.errorfilepath = AppDomain.CurrentDomain.BaseDirectory + ERRORFILE;
            InitVirtualDispenser();
        }

        #endregion

        #region 函数

        /// <summary>
        /// Queues are cleared before the threads start, so replies left from an earlier session are
        /// never delivered. The threads of an earlier session are waited for first.
        /// </summary>
        public void Open()
        {
            // A second Open without a Close blocks here, since the earlier threads loop until
            // IsOpen and IsRun are false.
            if (writethread != null) { writethread.Join(); readthread.Join(); errorthread.Join(); }
            IsOpen = true;
            virtualdriver.IsRun = true;
            writethread = new Thread(virtualdriver.DriverRun);
            writethread.IsBackground = true;
            readthread = new Thread(ReadThreadAction);
            readthread.IsBackground = true;
            errorthread = new Thread(ErrorMonitorAction);
            errorthread.IsBackground = true;
            readqueue.Clear();
            writequeue.Clear();
            writethread.Start();
            readthread.Start();
            errorthread.Start();
        }

        /// <summary>
        /// The threads are joined by the next Open. Each loop ends on its next pass once IsOpen or
        /// IsRun is false, so a reply may still be queued briefly after this call.
        /// </summary>
        public void Close()
        {
            IsOpen = false;
            virtualdriver.IsRun = false;
            lock (readqueue)
            {
                readqueue.Clear();
            }
            lock (writequeue)
            {
                writequeue.Clear();
            }
        }

        public void Write(string cmd)
        {
            lock (writequeue)
            { 
                // Commands are dropped silently while closed or when null or empty.
                if (IsOpen && !string.IsNullOrEmpty(cmd))
                    writequeue.Enqueue(cmd);
            }
        }

        public string ReadCmd()
        {
            lock (readqueue)
            { 
                // Returns null both when closed and when nothing is queued.
                if (IsOpen && readqueue.Count > 0)
                    return readqueue.Dequeue();
                return null;
            }
        }

        /// <summary>
        /// Does nothing while closed; clears both directions, so commands not yet taken by the
        /// driver are lost too.
        /// </summary>
        public void DiscardInBuffer()
        {
            if(IsOpen)
            {
                lock (readqueue)
                {
                    readqueue.Clear();
                }
                lock (writequeue)
                {
                    writequeue.Clear();
                }
            }
        }

        #endregion

        #region 私有函数
        /// <summary>
        /// 初始化虚拟加样器模块
        /// </summary>
        private void InitVirtualDispenser()
        {
            IsOpen = false;
            // The same queue objects are passed to the driver, so Write and ReadCmd work on the
            // queues the driver polls and fills.
            writequeue = new Queue<string>();
            readqueue = new Queue<string>();
            switch (dispensertype)
            {
                case DispenserType.SingleSequenceDispense://单通道旋转阀 加样
                    virtualdriver = new SingleSequenceVirtualDriver(writequeue, readqueue);
                    break;
                case DispenserType.DoubleSequenceDispense://双通道旋转阀 加样
                    virtualdriver = new DoubleSequenceVirtualDriver(writequeue, readqueue);
                    break;
                case DispenserType.DiffSequenceDispense://双车位旋转阀 加样
                    virtualdriver = new DiffSequenceVirtualDriver(writequeue, readqueue);
                    break;
                case DispenserType.SingleSimultDispense://单通道转盘同步 加样
                    virtualdriver = new SingleSimultVirtualDriver(writequeue, readqueue);
                    break;
                case DispenserType.DoubleSimultDispense://双通道转盘同步 加样
                    virtualdriver = new DoubleSimultVirtualDriver(writequeue, readqueue);
                    break;
                case DispenserType.DiffSimultDispense://双车位转盘同步 加样
                    virtualdriver = new DiffSimultVirtualDriver(writequeue, readqueue);
                    break;
                case DispenserType.MixedSimultDispense://混合转盘同步 加样
                    virtualdriver = new MixedSimultVirtualDriver(writequeue, readqueue);
                    break;
                case DispenserType.DoubleCarDispense://双车道传送带 加样
                    virtualdriver = new DoubleCarVirtualDriver(writequeue, readqueue);
                    break;
                // Unlisted types fall back to the single-channel rotary-valve driver.
                default:
                    virtualdriver = new SingleSequenceVirtualDriver(writequeue, readqueue);
                    break;
            }
        }

        /// <summary>
        /// 读线程
        /// </summary>
        private void ReadThreadAction()
        {
            // DataReceived is raised every 10 ms for as long as anything is queued, not once per
            // reply, so a handler that leaves replies queued is called again.
            while (IsOpen)
            {
                int datacount = 0;
                lock (readqueue)
                { 
                    datacount = readqueue.Count;
                }
                if (datacount > 0)
                {
                    if (DataReceived != null)
                        DataReceived(this, new EventArgs());
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// 错误监控
        /// </summary>
        private void ErrorMonitorAction()
        {
            while (IsOpen)
            {
                try
                {
                    if (File.Exists(errorfilepath))
                    {
                        string errorcode = File.ReadAllText(errorfilepath);
                        // Only texts of 5 to 8 characters are forwarded, and the file is deleted
                        // either way, so any other text is discarded.
                        if (!string.IsNullOrEmpty(errorcode) && errorcode.Length >= 5 && errorcode.Length <= 8)
                        {
                            virtualdriver.FeedbackError(errorcode);
                        }
                        File.Delete(errorfilepath);
                    }
                }
                catch { }
                // A read or delete that throws is swallowed, and the file is tried again on the
                // next 50 ms pass.
                Thread.Sleep(50);
            }
        }

        #endregion
    } 
}
