namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 作业任务种类
    /// </summary>
    enum TaskType
    {
        /// <summary>
        /// 无任务
        /// </summary>
        NoTask = 0,  //无任务
        /// <summary>
        /// 开机
        /// </summary>
        Online = 1,  //开机所需
        /// <summary>
        /// 中断作业
        /// </summary>
        Abort = 2,//中断作业
        /// <summary>
        /// 继续作业
        /// </summary>
        Continue = 3,  //继续作业
        /// <summary>
        /// 驱动初始化
        /// </summary>
        InitDriver = 4,  //初始化电器
        /// <summary>
        /// 关闭电器
        /// </summary>
        ShutdownDriver = 5, //关闭电器
        /// <summary>
        /// 分装作业
        /// </summary>
        Dispense = 6,  //分装作业
        /// <summary>
        /// 校色作业
        /// </summary>
        Calibrating = 7,  //校色作业
        /// <summary>
        /// 验色作业
        /// </summary>
        Verifying = 8,  //验色作业
        /// <summary>
        /// 排污作业 1、添加色浆 2、全部排污 3局部清洗  4、快速清洗 5、指定色浆排污作装饰
        /// </summary>
        Purge = 9,  //排污作业
        /// <summary>
        /// 回流作业
        /// </summary>
        BackFlow = 10, //回流作业
        /// <summary>
        /// 排气作业
        /// </summary>
        ExhaustAir = 11,  //排气作业
        /// <summary>
        /// 内排气作业
        /// </summary>
        InnerExhaustAir=12,
        /// <summary>
        /// 搅拌作业
        /// </summary>
        Agitate = 13,  //搅拌作业
        /// <summary>
        /// 初始位置设置与归零（一次回零）
        /// </summary>
        MoveToPosition = 14,  //归零
        /// <summary>
        /// 控制加湿器
        /// </summary>
        OCHumidor = 15,  //加湿器
        /// <summary>
        /// 单步骤测试
        /// </summary>
        SingleDebug = 16,
        /// <summary>
        /// 读写调色电器参数
        /// </summary>
        DriverParam = 17,
        /// <summary>
        /// 排风作业
        /// </summary>
        ExhaustWind=18,
        /// <summary>
        /// 分装准备作业
        /// </summary>
        DispensePrepare=19,
    }

    /// <summary>
    /// 分装机工作模式
    /// </summary>
    enum WorkModel
    {
        /// <summary>
        /// Values are not contiguous: AddColor is 14 and AddColorFirst is 18, matching the JobType
        /// numbers for AddingColor and OpenHumidor, so never renumber by position.
        /// </summary>
        Dispense = 0, //分装作业
        Calibrator = 1, //校色作业
        Purge = 2,//排污作业
        PipeClean = 3, //排气作业
        BaseCommand = 4, //基本指令
        AddColor = 14,  //添加色精作业
        AddColorFirst = 18, //冷热色精作业第一次调色
    }
}
