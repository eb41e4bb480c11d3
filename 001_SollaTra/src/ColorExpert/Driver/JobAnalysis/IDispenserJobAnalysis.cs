using System.Collections.Generic;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    /// <summary>
    /// 分装机作业解析接口
    /// </summary>
    interface IDispenserJobAnalysis
    {
        /// <summary>
        /// 当前机头位置
        /// </summary>
        int CurrentPosId { get; set; }

        /// <summary>
        /// 当前下发桶号的索引标志
        /// </summary>
        int CurrentIndex { get; set; }

        /// <summary>
        /// 校色 验色公式解析对象
        /// </summary>
        CheckData CalibratorAnalysisInfo { get; }

        /// <summary>
        /// 分装公式解析对象
        /// </summary>
        List<DispenseAnalysisInfo> DispenseAnalysisInfos{ get;}

         /// <summary>
        /// 排污公式解析对象
        /// </summary>
        List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; }


        /// <summary>
        /// 解析校色作业
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        bool AnalysisCalibratorJob(CalibratorJob job);
        /// <summary>
        /// 解析验色作业
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        bool AnalysisVerifyJob(CalibratorJob job);
        /// <summary>
        /// 解析分装作业
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        bool AnalysisDispenseJob(DispenseJob job);
        /// <summary>
        /// 解析排污作业
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        bool AnalysisPurgeJob(MaintenanceJob job);
        /// <summary>
        /// 解析分装准备作业
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        bool AnalysisPrepareJob(DispensePrepareJob job);

        /// <summary>
        /// 检查是不是需要排污或回流
        /// </summary>
        /// <param name="djob"></param>
        /// <returns></returns>
        MaintenanceJob CheckIsNeedAddingColor(DispenseJob djob);
    }
}
