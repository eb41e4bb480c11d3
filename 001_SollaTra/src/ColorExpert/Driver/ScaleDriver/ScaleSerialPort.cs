/*
 * Creates SerialPort instances for the scale drivers. When
 * CalibratorConfig.Instance.PortMultiplexing is 1, it shares one instance per port name among
 * them, with a use count. Two static dictionaries hold each shared port and its count, and every
 * create, open and close takes the same static lock so counts stay consistent across threads. A
 * driver gets its port from CreateScaleSerialPort and then calls Open. Each Close or failed Open
 * drops one use, and a shared port is physically closed only when its last user closes it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using SollaTra.Common.Log;
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    /// <summary>
    /// Open and Close hide rather than override the SerialPort methods, so calls made through a
    /// SerialPort-typed reference bypass this use counting.
    /// </summary>
    internal class ScaleSerialPort : SerialPort
    {
        #region CONSTRUCTORS 构造方法
        /// <summary>
        /// 构造SerialPort
        /// </summary>
        /// <param name="portname">端口名称</param>
        private ScaleSerialPort(string portname)
            : base(portname)
        {
        }
        #endregion
        #region METHODS 公开的方法
        /// <summary>
        /// 创建ScaleSerialPort实例
        /// </summary>
        /// <param name="portname"></param>
        /// <param name="baudrate"></param>
        /// <param name="parity"></param>
        /// <param name="databits"></param>
        /// <param name="stopbits"></param>
        /// <param name="readtimeout"></param>
        /// <param name="writetimeout"></param>
        /// <param name="newline"></param>
        /// <returns></returns>
        public static ScaleSerialPort CreateScaleSerialPort(string portname,int baudrate, string parity, int databits, string stopbits, int readtimeout, int writetimeout, string newline)
        {
            // Example with sharing on: the first request for a port name creates the port with
            // count 1. A second request returns the same object and raises the count to 2; its own
            // settings are ignored.
            lock (lockobj)
            {
                //端口共用
                if (CalibratorConfig.Instance.PortMultiplexing == 1 && sportdict.ContainsKey(portname))
                {
                    portcountdict[portname] += 1;
                    return sportdict[portname];
                }
                ScaleSerialPort scaleport = new ScaleSerialPort(portname);
                scaleport.BaudRate = baudrate; //波特率
                // Parity and stop bits arrive as enum names such as "None" or "One". An unknown
                // name makes Enum.Parse throw before anything is registered.
                scaleport.Parity = (Parity)Enum.Parse(typeof(Parity), parity);
                scaleport.DataBits = databits;
                scaleport.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopbits);
                scaleport.ReadTimeout = readtimeout;
                scaleport.WriteTimeout = writetimeout;
                scaleport.NewLine = newline;
                //for sartorius
                scaleport.DtrEnable = true;
                //端口共用
                if (CalibratorConfig.Instance.PortMultiplexing == 1)
                {
                    portcountdict.Add(portname, 1);
                    sportdict.Add(portname, scaleport);
                }
                return scaleport;
            }
        }
        /// <summary>
        /// 打开串口
        /// </summary>
        public new void Open()
        {
            lock (lockobj)
            {
                try
                {
                    // A shared port already opened by another user is not opened again, since
                    // opening an open SerialPort throws. Without sharing, base.Open always runs.
                    if (CalibratorConfig.Instance.PortMultiplexing != 1 || !this.IsOpen)
                    {
                        base.Open();
                    }
                }
                catch
                {
                    //端口共用
                    if (CalibratorConfig.Instance.PortMultiplexing == 1 && sportdict.ContainsKey(PortName))
                    {
                        // A failed open gives up this caller's use, removing the shared entry when
                        // no user remains. The exception is then rethrown to the driver.
                        portcountdict[PortName] -= 1;
                        if (portcountdict[PortName] <= 0)
                        {
                            sportdict.Remove(PortName);
                            portcountdict.Remove(PortName);
                        }
                    }
                    throw;
                }
            }
        }
        /// <summary>
        /// 重写关闭串口方法
        /// </summary>
        public new void Close()
        {
            lock (lockobj)
            {
                //端口共用 计数减1
                bool shared = sportdict.ContainsKey(PortName) && sportdict[PortName] == this;
                // base.Close runs for unshared ports and for the last user of a shared one. With
                // count 2, the first Close only lowers the count to 1 and the port stays open for
                // the other user.
                if (CalibratorConfig.Instance.PortMultiplexing != 1 || !shared ||
                    (portcountdict.ContainsKey(PortName) && portcountdict[PortName] == 1))
                {
                    base.Close();
                }
                //端口共用
                if (shared)
                {
                    portcountdict[PortName] -= 1;
                    if (portcountdict[PortName] <= 0)
                    {
                        sportdict.Remove(PortName);
                        portcountdict.Remove(PortName);
                    }
                }
            }
        }
        #endregion
        #region FIELDS 声明字段
        /// <summary>
        /// Guards both dictionaries and every create, open and close in this class.
        /// </summary>
        private static object lockobj = new object();
        /// <summary>
        /// 端口对应使用次数
        /// </summary>
        private static Dictionary<string, int> portcountdict = new Dictionary<string, int>();
        /// <summary>
        /// 端口共用集合 端口名称
        /// </summary>
        private static Dictionary<string, ScaleSerialPort> sportdict = new Dictionary<string, ScaleSerialPort>();
        #endregion
    }
}
