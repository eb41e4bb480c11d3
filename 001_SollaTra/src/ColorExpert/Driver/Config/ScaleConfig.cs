/*
 * Holds one scale's settings read from an XElement. These cover its type, display name, hidden
 * flag and order, serial link parameters, timeouts, power-control flag and command strings. The
 * connection and command properties have setters that set a changed flag only when the new value
 * differs, and ScaleChanged exposes and clears that flag. SetScaleInfo writes the settable values
 * back into the current element, and ReSetScaleXE points the object at another element.
 * ReLoadScaleInfo reads everything again from the current element. The custom protocol settings
 * are built only once, at construction, and only for a T_Scale.
 */
using System;
using SollaTra.ColorExpert.Driver.Model;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    internal class ScaleConfig
    {
        /// <summary>
        /// Set by any setter that changes a value. LoadDatas and SetScaleInfo leave it as it is, so
        /// only the ScaleChanged setter clears it.
        /// </summary>
        private bool scalechanged;
        /// <summary>
        /// The element LoadDatas reads from and SetScaleInfo writes to; ReSetScaleXE swaps it.
        /// </summary>
        private XElement _scalexe;
        private ScaleType _scaletype;
        /// <summary>
        /// 天平类型
        /// </summary>
        public ScaleType ScaleType
        {
            get { return _scaletype; }
        }
        /// <summary>
        /// "Manual" holds only until LoadDatas runs, which replaces it with the ScaleName item or
        /// the parsed type's name.
        /// </summary>
        private string _scalename = "Manual";
        /// <summary>
        /// 天平显示名称
        /// </summary>
        public string ScaleName
        {
            get { return _scalename; }
        }
        /// <summary>
        /// Read from XML only; no setter, and SetScaleInfo does not write it back, like ScaleOrder.
        /// </summary>
        private int _scaleishide;
        /// <summary>
        /// 天平是否隐藏
        /// </summary>
        public int ScaleIsHide
        {
            get { return _scaleishide; }
        }
        private int _scaleorder;
        /// <summary>
        /// 天平排序
        /// </summary>
        public int ScaleOrder
        {
            get { return _scaleorder; }
        }
        private string _portname = "";
        /// <summary>
        /// 端口
        /// </summary>
        public string PortName
        {
            get { return _portname; }
            set 
            {
                // Assigning an equal value leaves the changed flag alone. For example, setting
                // PortName "COM3" while it is already "COM3" changes nothing.
                if (_portname != value)
                {
                    _portname = value;
                    scalechanged = true;
                }
            }
        }
        /// <summary>
        /// Parity and StopBits are stored as text, with defaults "None" and "One"; nothing here
        /// checks that they name real values.
        /// </summary>
        private string _parity = "None";
        public string Parity
        {
            get { return _parity; }
            set 
            {
                if (_parity != value)
                {
                    _parity = value;
                    scalechanged = true;
                }
            }
        }
        private string _stopbits = "One";
        public string StopBits
        {
            get { return _stopbits; }
            set 
            {
                if (_stopbits != value)
                {
                    _stopbits = value;
                    scalechanged = true;
                }
            }
        }
        private int _databits = 8;
        public int DataBits
        {
            get { return _databits; }
            set 
            {
                if (_databits != value)
                {
                    _databits = value;
                    scalechanged = true;
                }
            }
        }
        private int _baudrate = 9600;
        public int BaudRate
        {
            get { return _baudrate; }
            set 
            {
                if (_baudrate != value)
                {
                    _baudrate = value;
                    scalechanged = true;
                }
            }
        }

        /// <summary>
        /// Read with a default of 0 when the item is missing, the same as WriteTimeout.
        /// </summary>
        private int _readtimeout;
        public int ReadTimeout
        {
            get { return _readtimeout; }
            set
            {
                if (_readtimeout != value)
                {
                    _readtimeout = value;
                    scalechanged = true;
                }
            }
        }

        private int _writetimeout;
        public int WriteTimeout
        {
            get { return _writetimeout; }
            set
            {
                if (_writetimeout != value)
                {
                    _writetimeout = value;
                    scalechanged = true;
                }
            }
        }

        /// <summary>
        /// A flag stored as int, with a default of 0.
        /// </summary>
        private int _enablepower;
        /// <summary>
        /// 天平是否需要电源控制
        /// </summary>
        public int EnablePower
        {
            get { return _enablepower; }
            set
            {
                if (_enablepower != value)
                {
                    _enablepower = value;
                    scalechanged = true;
                }
            }
        }

        private string _poweroncmd = "";
        public string PowerOnCmd
        {
            get { return _poweroncmd; }
            set
            {
                if (_poweroncmd != value)
                {
                    _poweroncmd = value;
                    scalechanged = true;
                }
            }
        }

        private string _poweroffcmd = "";
        public string PowerOffCmd
        {
            get { return _poweroffcmd; }
            set
            {
                if (_poweroffcmd != value)
                {
                    _poweroffcmd = value;
                    scalechanged = true;
                }
            }
        }
        private string _getweighcmd = "";
        public string GetWeighCmd
        {
            get { return _getweighcmd; }
            set
            {
                if (_getweighcmd != value)
                {
                    _getweighcmd = value;
                    scalechanged = true;
                }
            }
        }
        private string _clearzerocmd = "";
        public string ClearZeroCmd
        {
            get { return _clearzerocmd; }
            set
            {
                if (_clearzerocmd != value)
                {
                    _clearzerocmd = value;
                    scalechanged = true;
                }
            }
        }
        private string _throwtarecmd = "";
        public string ThrowTareCmd
        {
            get { return _throwtarecmd; }
            set
            {
                if (_throwtarecmd != value)
                {
                    _throwtarecmd = value;
                    scalechanged = true;
                }
            }
        }

        /// <summary>
        /// Null unless the scale is a T_Scale and its element had a CustomScale child when this
        /// object was built.
        /// </summary>
        private CustomScaleConfig _customscaleparams;
        /// <summary>
        /// 自定义天平协议
        /// </summary>
        public CustomScaleConfig CustomScaleParams
        {
            get { return _customscaleparams; }
        }

        internal bool ScaleChanged
        {
            get { return scalechanged; }
            set { scalechanged = value; }
        }
        #region internal method
        /// <summary>
        /// Loads with isreload false, the only path that builds CustomScaleParams.
        /// </summary>
        internal ScaleConfig(XElement scalexe)
        {
            _scalexe = scalexe;
            LoadDatas(false);
        }



        /// <summary>
        /// Only swaps the element reference. The fields keep their old values until ReLoadScaleInfo
        /// reads the new element or SetScaleInfo writes into it.
        /// </summary>
        internal void ReSetScaleXE(XElement scalexe)
        {
            _scalexe = scalexe;
        }

        /// <summary>
        /// Writes the 13 settable values into the current element. Type, name, hidden flag, order
        /// and custom parameters are not written, and the changed flag is left set.
        /// </summary>
        internal void SetScaleInfo()
        {
            XmlHelper.SetItemValue(_scalexe, "PortName", _portname, true);
            XmlHelper.SetItemValue(_scalexe, "Parity", _parity, true);
            XmlHelper.SetItemValue(_scalexe, "StopBits", _stopbits, true);
            XmlHelper.SetItemValue(_scalexe, "DataBits", _databits, true);
            XmlHelper.SetItemValue(_scalexe, "BaudRate", _baudrate, true);
            XmlHelper.SetItemValue(_scalexe, "ReadTimeout", _readtimeout, true);
            XmlHelper.SetItemValue(_scalexe, "WriteTimeout", _writetimeout, true);
            XmlHelper.SetItemValue(_scalexe, "EnablePower", _enablepower, true);
            XmlHelper.SetItemValue(_scalexe, "PowerOnCmd", _poweroncmd, true);
            XmlHelper.SetItemValue(_scalexe, "PowerOffCmd", _poweroffcmd, true);
            XmlHelper.SetItemValue(_scalexe, "GetWeighCmd", _getweighcmd, true);
            XmlHelper.SetItemValue(_scalexe, "ClearZeroCmd", _clearzerocmd, true);
            XmlHelper.SetItemValue(_scalexe, "ThrowTareCmd", _throwtarecmd, true);
        }




        /// <summary>
        /// Re-reads every item, including type and name, but keeps the existing CustomScaleParams.
        /// A type changed to T_Scale in the XML therefore gets no custom settings until a new
        /// object is built.
        /// </summary>
        internal void ReLoadScaleInfo()
        {
            LoadDatas(true);
        }
        #endregion


        #region private method

        private void LoadDatas(bool isreload)
        {
            // The type is read first because the ScaleName default is its name. For example, an
            // unparsable ScaleType with no ScaleName item gives type T_Scale and name "T_Scale".
            _scaletype = GetScaleType(XmlHelper.GetItemValue(_scalexe, "ScaleType", "Manual"));
            _scalename = XmlHelper.GetItemValue(_scalexe, "ScaleName", _scaletype.ToString());
            _scaleishide = XmlHelper.GetItemValue(_scalexe, "ScaleIsHide", 0);
            _scaleorder = XmlHelper.GetItemValue(_scalexe, "ScaleOrder", 0);
            _portname = XmlHelper.GetItemValue(_scalexe, "PortName", "");
            _parity = XmlHelper.GetItemValue(_scalexe, "Parity", "None");
            _stopbits = XmlHelper.GetItemValue(_scalexe, "StopBits", "One");
            _databits = XmlHelper.GetItemValue(_scalexe, "DataBits", 8);
            _baudrate = XmlHelper.GetItemValue(_scalexe, "BaudRate", 9600);
            _readtimeout = XmlHelper.GetItemValue(_scalexe, "ReadTimeout", 0);
            _writetimeout = XmlHelper.GetItemValue(_scalexe, "WriteTimeout", 0);
            _enablepower = XmlHelper.GetItemValue(_scalexe, "EnablePower", 0);
            _poweroncmd = XmlHelper.GetItemValue(_scalexe, "PowerOnCmd", "");
            _poweroffcmd = XmlHelper.GetItemValue(_scalexe, "PowerOffCmd", "");
            _getweighcmd = XmlHelper.GetItemValue(_scalexe, "GetWeighCmd", "");
            _clearzerocmd = XmlHelper.GetItemValue(_scalexe, "ClearZeroCmd", "");
            _throwtarecmd = XmlHelper.GetItemValue(_scalexe, "ThrowTareCmd", "");
            // Custom settings are read only on first load, so a reload never replaces them.
            if (!isreload)
            {
                if (_scaletype == ScaleType.T_Scale)
                {
                    XElement customscalexe = _scalexe.Element("CustomScale");
                    if (customscalexe != null)
                    {
                        _customscaleparams = new CustomScaleConfig(customscalexe);
                    }
                }
            }
        }

        /// <summary>
        /// Parses case-insensitively, so "t_scale" matches T_Scale. Any parse failure, such as an
        /// unknown name or an empty string, falls back to T_Scale. Enum.Parse also accepts a
        /// numeric string as that value, even if no member has it.
        /// </summary>
        private ScaleType GetScaleType(string scaletypestr)
        {
            ScaleType scaletype = ScaleType.T_Scale;
            try
            {
                scaletype = (ScaleType)Enum.Parse(typeof(ScaleType), scaletypestr, true);
            }
            catch { }
            return scaletype;
        }
        #endregion
    }
}
