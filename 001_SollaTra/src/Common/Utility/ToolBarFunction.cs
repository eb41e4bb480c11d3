namespace SollaTra.Common.Utility
{
    /// <summary>
    /// 页面按钮功能
    /// </summary>
    enum ToolBarFunction
    {
        /// <summary>
        /// 浏览
        /// </summary>
        Browse = 1,
        /// <summary>
        /// 修改
        /// </summary>
        Modify = 2,
        /// <summary>
        /// 删除
        /// </summary>
        Delete = 4,
        /// <summary>
        /// 激活
        /// </summary>
        Enabled = 8,
        /// <summary>
        /// 禁用
        /// </summary>
        Disabled = 16,
        /// <summary>
        /// 密码管理
        /// </summary>
        Password = 32,
    }
    /// <summary>
    /// 数据同步类型
    /// </summary>
    enum SyncDataType
    {
        /// <summary>
        /// 标准配方
        /// </summary>
        StandFormula = 0,
        /// <summary>
        /// 流行色
        /// </summary>
        FashionColor = 1,
        /// <summary>
        /// 私有
        /// </summary>
        ClientPrivateData = 2,
        /// <summary>
        /// 历史配方
        /// </summary>
        HistoryFormula = 3,
        /// <summary>
        /// 历史配方不使用
        /// </summary>
        FtpFormulaUpdate = 4,
        /// <summary>
        /// 语言
        /// </summary>
        Language = 5,
        /// <summary>
        /// 数据收集信息
        /// </summary>
        DataCollection = 6
    }

    /// <summary>
    /// 同步文件类型
    /// </summary>
    enum SyncFileType
    {
        /// <summary>
        /// 标签
        /// </summary>
        Label = 1
    }
}
