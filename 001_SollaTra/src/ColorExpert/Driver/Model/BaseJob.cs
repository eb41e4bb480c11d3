namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 基础任务模型类
    /// </summary>
    [System.Serializable]
    class BaseJob
    {
        /// <summary>
        /// Id
        /// </summary>
        public int JobId { get; set; }
        /// <summary>
        /// 序号属性, 用于排序。 排序规则：状态 > 优先级 > 序号
        /// </summary>
        public int Sequence { get; set; }
        /// <summary>
        /// 客户端Id
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// 设备代码
        /// </summary>
        public string DispenserCode { get; set; }
        /// <summary>
        /// 显示任务名称
        /// </summary>
        public string JobName { get; set; }
        /// <summary>
        /// 任务类型属性
        /// </summary>
        public JobType JobType { get; set; }
        /// <summary>
        /// 优先级属性
        /// </summary>
        public JobPriority JobPriority { get; set; }
        /// <summary>
        /// 状态属性
        /// </summary>
        public JobState JobState { get; set; }
        /// <summary>
        /// 是否为后台任务（不在任务列表中显示）
        /// </summary>
        public bool IsBackground { get; set; }
    }
}
