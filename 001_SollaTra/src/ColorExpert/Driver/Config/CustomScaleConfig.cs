/*
 * Holds the protocol settings of a custom scale, read once from a CustomScale XML element. They
 * cover whether commands are sent by line, hex text for the command head, end and line ending, and
 * the markers expected in weighing replies. Every value is loaded in the constructor through
 * XmlHelper.GetItemValue. The default passed there equals the field initializer, so a missing item
 * leaves the same value either way. The properties are read-only, and the int settings use 0 and 1
 * as their defaults.
 */
using System.Xml.Linq;
namespace SollaTra.ColorExpert.Driver.Config
{
    internal class CustomScaleConfig
    {
        /// <summary>
        /// Default 1 when the item is missing.
        /// </summary>
        private int _sendcmdbyline = 1;
        /// <summary>
        /// Need to connect to the end of the command , The character command is required null , Hex command does not need the character command parameters to be set
        /// </summary>
        public int SendCmdByLine
        {
            get { return _sendcmdbyline; }
        }
        /// <summary>
        /// Kept as text; nothing here checks that it is valid hex.
        /// </summary>
        private string _cmdhexnewline = "0D 0A";
        public string CmdHexNewLine
        {
            get { return _cmdhexnewline; }
        }
        private int _sendcmdhashead = 0;
        /// <summary>
        /// 发送指令是否需要包含开始标志
        /// </summary>
        public int SendCmdHasHead
        {
            get { return _sendcmdhashead; }
        }
        /// <summary>
        /// Used only as a value; SendCmdHasHead has a default of 0.
        /// </summary>
        private string _sendcmdhexhead = "1B";
        public string SendCmdHexHead
        {
            get { return _sendcmdhexhead; }
        }
        private int _sendcmdhasend = 0;
        /// <summary>
        /// 发送指令是否需要包含结束标志
        /// </summary>
        public int SendCmdHasEnd
        {
            get { return _sendcmdhasend; }
        }
        /// <summary>
        /// Like the head, this text is only stored; SendCmdHasEnd defaults to 0.
        /// </summary>
        private string _sendcmdhexend = "00 00";
        public string SendCmdHexEnd
        {
            get { return _sendcmdhexend; }
        }

        private int _weighresulthashead = 1;
        /// <summary>
        /// 称重接收数据是否包含开始标志
        /// </summary>
        public int WeighResultHasHead
        {
            get { return _weighresulthashead; }
        }
        /// <summary>
        /// Defaults "ST" and "g" mark the start and end of a weighing reply unless the XML gives
        /// others.
        /// </summary>
        private string _weighresulthead = "ST";
        public string WeighResultHead
        {
            get { return _weighresulthead; }
        }
        private string _weighresultend = "g";
        public string WeighResultEnd
        {
            get { return _weighresultend; }
        }

        private int _hasweighstate = 0;
        /// <summary>
        /// 称重接收数据是否包含天平状态字符
        /// </summary>
        public int HasWeighState
        {
            get { return _hasweighstate; }
        }
        /// <summary>
        /// Empty when missing, like TareResultHead below.
        /// </summary>
        private string _weighstatehead = "";
        public string WeighStateHead
        {
            get { return _weighstatehead; }
        }
        private int _hastareresult = 0;
        /// <summary>
        /// 称重接收数据是否包含托盘状态
        /// </summary>
        public int HasTareResult
        {
            get { return _hastareresult; }
        }
        private string _tareresulthead = "";
        public string TareResultHead
        {
            get { return _tareresulthead; }
        }
        /// <summary>
        /// Read like the other flags, with a default of 0, but it has no documented meaning here.
        /// </summary>
        private int _hastareweigh = 0;
        public int HasTareWeigh
        {
            get { return _hastareweigh; }
        }

        #region internal method

        /// <summary>
        /// Loads every value at once; with no setters, a new instance is the only way to pick up
        /// changed XML.
        /// </summary>
        internal CustomScaleConfig(XElement customscalexe)
        {
            LoadDatas(customscalexe);
        }
        #endregion

        #region private method
        /// <summary>
        /// Each item name matches its property name. Example: an element without WeighResultEnd
        /// keeps "g", while one with HasTareResult set to 1 yields 1.
        /// </summary>
        private void LoadDatas(XElement customscalexe)
        {
            _sendcmdbyline = XmlHelper.GetItemValue(customscalexe, "SendCmdByLine", 1);
            _cmdhexnewline = XmlHelper.GetItemValue(customscalexe, "CmdHexNewLine", "0D 0A");
            _sendcmdhashead = XmlHelper.GetItemValue(customscalexe, "SendCmdHasHead", 0);
            _sendcmdhexhead = XmlHelper.GetItemValue(customscalexe, "SendCmdHexHead", "1B");
            _sendcmdhasend = XmlHelper.GetItemValue(customscalexe, "SendCmdHasEnd", 0);
            _sendcmdhexend = XmlHelper.GetItemValue(customscalexe, "SendCmdHexEnd", "00 00");
            _weighresulthashead = XmlHelper.GetItemValue(customscalexe, "WeighResultHasHead", 1);
            _weighresulthead = XmlHelper.GetItemValue(customscalexe, "WeighResultHead", "ST");
            _weighresultend = XmlHelper.GetItemValue(customscalexe, "WeighResultEnd", "g");
            _hasweighstate = XmlHelper.GetItemValue(customscalexe, "HasWeighState", 0);
            _weighstatehead = XmlHelper.GetItemValue(customscalexe, "WeighStateHead", "");
            _hastareresult = XmlHelper.GetItemValue(customscalexe, "HasTareResult", 0);
            _tareresulthead = XmlHelper.GetItemValue(customscalexe, "TareResultHead", "");
            _hastareweigh = XmlHelper.GetItemValue(customscalexe, "HasTareWeigh", 0);
        }
        #endregion
    }
}
