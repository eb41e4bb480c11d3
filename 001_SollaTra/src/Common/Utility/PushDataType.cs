namespace SollaTra.Common.Utility
{
    /// <summary>
    /// 数据更新内容 
    /// </summary>
    enum PushDataType
    {
        /// <summary>
        /// 色母配置方案
        /// </summary>
        ConfigurationProposal = 1,
        /// <summary>
        /// 流行色
        /// </summary>
        FashionColors = 2,
        /// <summary>
        /// 客户权限配置
        /// </summary>
        ClientPurviewProposal = 3,
        /// <summary>
        /// 标签
        /// </summary>
        Label = 4,
        /// <summary>
        /// 资讯
        /// </summary>
        Information = 5,
        /// <summary>
        /// 定时任务配置
        /// </summary>
        ScheduledTaskProposal = 6,
        /// <summary>
        /// 广告信息
        /// </summary>
        Advertisement = 7,
        /// <summary>
        /// 驱动配置
        /// </summary>
        DriverConfiguration = 8,
        /// <summary>
        /// 手动保养
        /// </summary>
        ManualMaintenance = 9
    }
}
