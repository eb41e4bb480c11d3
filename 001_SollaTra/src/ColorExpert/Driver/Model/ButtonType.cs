namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 界面按钮种类
    /// </summary>
    enum ButtonType
    {
        /// <summary>
        /// Values are explicit and the trailing comments repeat them, so renumbering here must keep
        /// both in sync.
        /// </summary>
        OkButton=0,        //OK按钮  0
        CloseButton=1,     //关闭按钮  1
        AbortButton=2,     //放弃作业  2
        ContinueButton = 3, //继续作业  3
        CanPutButton=4,      //桶已放好  4
        CanMovedButton=5,   //移走桶  5
        ReTryButton=6,     //连接重试  6
        /// <summary>
        /// NoButton is the highest value, not zero; a default ButtonType means OkButton.
        /// </summary>
        NoButton=7,     //无按钮  7
    }
}
