using SollaTra.ColorExpert.Driver.Model;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;
using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    /// <summary>
    /// 扩展功能
    /// </summary>
    interface IDispenserCommand
    {
        /// <summary>
        /// 握手命令
        /// </summary>
        /// <returns></returns>
        /// V2版驱动
        string HandSyn();

        /// <summary>
        /// 握手结束命令
        /// </summary>
        /// <returns></returns>
        /// V2版驱动
        string HandBye();

        /// <summary>
        /// 取消作业命令
        /// </summary>
        /// <returns></returns>
        string Abort();

        /// <summary>
        /// 继续作业命令
        /// </summary>
        /// <returns></returns>
        string Continue();

        /// <summary>
        /// 继续修正命令
        /// </summary>
        /// <param name="canisterid">桶号</param>
        /// <param name="repairamount">修正值</param>
        /// <param name="smallnozzlerepair">是否小嘴修正</param>
        /// <returns></returns>
        string ContinueRepair(int canisterid, double repairamount, bool smallnozzlerepair);

        /// <summary>
        /// 查询设备在线命令
        /// </summary>
        /// <returns></returns>
        List<string> CheckOnline();

        /// <summary>
        /// 初始化当前电器
        /// </summary>
        /// <returns></returns>
        List<string> InitDriver();

        /// <summary>
        /// 点击关机按钮
        /// </summary>
        /// <returns></returns>
        List<string> StartShutdown();

        /// <summary>
        /// 控制加湿器
        /// </summary>
        /// <param name="job">加湿器作业</param>
        /// <returns></returns>
        List<string> ControlHumidor(MaintenanceJob job);

        /// <summary>
        /// 位置归零
        /// </summary>
        /// <returns></returns>
        List<string> MoveToPosition(MaintenanceJob job);

        /// <summary>
        /// 回流作业命令
        /// </summary>
        /// <returns></returns>
        List<string> Recirculation(MaintenanceJob job);

        /// <summary>
        /// 排气作业命令
        /// </summary>
        /// <returns></returns>
        List<string> ExhaustingAir(MaintenanceJob job);
        /// <summary>
        /// 内排气作业命令
        /// </summary>
        /// <returns></returns>
        List<string> InnerExhaustingAir(MaintenanceJob job);

        /// <summary>
        /// 搅拌作业命令
        /// </summary>
        /// <returns></returns>
        List<string> Agitation(MaintenanceJob job);

        /// <summary>
        /// 排风作业
        /// </summary>
        /// <returns></returns>
        List<string> ExhaustWind(MaintenanceJob job);

        /// <summary>
        /// 读取当前调色电器参数
        /// </summary>
        /// <returns></returns>
        List<string> ReadDispenserParam(DriverParamJob job);

        /// <summary>
        /// 写当前调色电器参数
        /// </summary>
        /// <returns></returns>
        List<string> WriteDispenserParam(DriverParamJob job);

        /// <summary>
        /// 分装作业准备命令
        /// </summary>
        /// <returns></returns>
        List<string> PrepareCmds(DispensePrepareJob job);

        /// <summary>
        /// 校色作业命令
        /// </summary>
        /// <returns></returns>
        List<string> CalibrationCmds(CalibratorJob job, CheckData checkdata);

        /// <summary>
        /// 验色作业命令
        /// </summary>
        /// <returns></returns>
        List<string> VerificationCmds(CalibratorJob job, List<DispenseAnalysisInfo> analysisinfos);

        /// <summary>
        /// 分装作业命令
        /// </summary>
        /// <returns></returns>
        List<string> DispenseCmds(DispenseJob job, List<DispenseAnalysisInfo> analysisinfos);

        /// <summary>
        /// 排污作业
        /// </summary>
        /// <returns></returns>
        List<string> PurgeCmds(MaintenanceJob job, List<PurgeAnalysisInfo> analysisinfos);
    }
}
