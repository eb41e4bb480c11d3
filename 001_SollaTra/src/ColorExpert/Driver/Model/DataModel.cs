/*
 * Plain result, weighing and login data models, plus extension helpers built on
 * DataContractSerializer: byte-array round trips, deep cloning, and two methods that merge a
 * dispense job's sub-job ingredients into one list. ComponentSet and CanisterSet take ingredients
 * from CacheSubJobs first, then SubJobs. Only for a split-colour job do they group the ingredients
 * by task and sum the amounts, keyed by component code or by canister id. Each grouped entry is a
 * deep clone, so writing the totals never changes the ingredients held by the sub-jobs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 返回结果数据模型
    /// </summary>
    internal class FuncResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorText { get; set; }
    }

    /// <summary>
    /// 称量结果数据模型
    /// </summary>
    internal class WeighingResult
    {
        /// <summary>
        /// 是否是合格结果
        /// </summary>
        public bool IsQualified { get; set; }

        /// <summary>
        /// 是否是补剂
        /// </summary>
        public bool IsRepair { get; set; }

        /// <summary>
        /// 重点补剂量（克）
        /// </summary>
        public double RepairAmount { get; set; }

        /// <summary>
        /// 当前总出液量（克）
        /// </summary>
        public double CurrentAmount { get; set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorText { get; set; }
    }

    /// <summary>
    /// 补剂参数缓存数据模型
    /// 数据是按照色剂编号存储（同一品色的颜料可以补剂）
    /// </summary>
    internal class RepairParamCache
    {
        /// <summary>
        /// 颜料罐编号
        /// </summary>
        public int CanisterId { get; set; }

        /// <summary>
        /// 补剂量
        /// </summary>
        public double RepairAmount { get; set; }

        /// <summary>
        /// 是否允许补小嘴子
        /// </summary>
        public bool SmallNozzleRepair { get; set; }
    }

    /// <summary>
    /// 登录用户数据模型
    /// </summary>
    internal class LoginUser
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户密码
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 身份等级
        /// </summary>
        public int RoleLevel { get; set; }

        /// <summary>
        /// 左侧菜单是否可见
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// 用户权限集合，只保存进入页面的权限
        /// </summary>
        public List<PowerField> PowerFields { get; set; }
    }

    /// <summary>
    /// 权限字段数据模型
    /// </summary>
    internal class PowerField
    {
        /// <summary>
        /// 权限代码
        /// </summary>
        public string PowerCode { get; set; }

        /// <summary>
        /// 权限名称
        /// </summary>
        public string PowerName { get; set; }

        /// <summary>
        /// 权限级别
        /// </summary>
        public int PowerLevel { get; set; }
    }

    /// <summary>
    /// .Net模型扩展工具类，用于实现深度拷贝
    /// </summary>
    internal static class ModelExpand
    {
        /// <summary>
        /// 序列化为字节数组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Serialize<T>(this T obj)
        {
            // A null obj gives null, not an exception. The serializer is built from the runtime
            // type, so a derived object is written with its own contract.
            byte[] outbytes = null;

            if (obj != null)
            {
                var dcser = new DataContractSerializer(obj.GetType());

                using (MemoryStream ms = new MemoryStream())
                {
                    dcser.WriteObject(ms, obj);
                    // Rewind after writing. Without this, Read would start at the end of the
                    // stream and leave the array all zeros.
                    ms.Position = 0;

                    outbytes = new byte[ms.Length];
                    ms.Read(outbytes, 0, outbytes.Length);
                }
            }

            return outbytes;
        }

        /// <summary>
        /// 从字节数组反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bypes"></param>
        /// <returns></returns>
        public static T Deserialize<T>(this byte[] bypes)
        {
            // Null input gives default(T). The serializer is built from typeof(T), so the bytes
            // must hold an object written under T's data contract.
            T result = default(T);

            if (bypes != null)
            {
                var dcser = new DataContractSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(bypes, 0, bypes.Length);
                    // Rewind after copying the bytes in, so ReadObject parses from the start.
                    ms.Position = 0;
                    result = (T)dcser.ReadObject(ms);
                }
            }

            return result;
        }

        /// <summary>
        /// 深度拷贝
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepClone<T>(this T obj)
        {
            // Null gives default(T). The object is written to memory and read back, so the clone
            // holds new instances of every member the data contract serializes.
            T result = default(T);

            if (obj != null)
            {
                var dcser = new DataContractSerializer(obj.GetType());

                using (MemoryStream ms = new MemoryStream())
                {
                    dcser.WriteObject(ms, obj);
                    ms.Position = 0;

                    result = (T)dcser.ReadObject(ms);
                }
            }

            return result;
        }

        /// <summary>
        /// 针对分色出液作特殊处理，将一个任务拆分后的颜料集合，按照任务编号+色剂编号重组色剂集合
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<ColorIngredient> ComponentSet(this DispenseJob job)
        {
            List<ColorIngredient> comlist = new List<ColorIngredient>();

            // CacheSubJobs may be null or empty and is then skipped. SubJobs is read
            // unconditionally, so it must not be null.
            if (job.CacheSubJobs != null && job.CacheSubJobs.Count > 0)
            {
                comlist.AddRange(job.CacheSubJobs.SelectMany(s => s.ColorIngredients));
            }
            // Cache entries are added first, so inside each group they come before SubJobs
            // entries. This order decides which entry FirstOrDefault, Last and First pick below.
            comlist.AddRange(job.SubJobs.SelectMany(s => s.ColorIngredients));

            //如果是分色出液，需要作聚合处理
            if (job.IsSplitColor)
            {
                // The key is TaskId plus ComponentCode, so one colourant spread over several
                // canisters in the same task becomes a single entry.
                comlist = comlist
                    .GroupBy(s => new { s.TaskId, s.ComponentCode })
                    .Select(s =>
                    {
                        //色剂目标使用量数组中优先选择通过打开和关闭阀体配置的颜料罐色剂
                        //没有手动配置的情况下，则选择近似品色列表中的最后一个颜料罐，如果手动配置将被覆盖，此时需要上报UDCP，并取消大动作的色剂选择
                        ColorIngredient ingredient = s.Where(c => c.CanisterId > 0 && c.DispensedAmount < c.PreferredAmount).FirstOrDefault();
                        // The pick order is: the first entry on a canister that is still short of
                        // its preferred amount, else the last entry with a canister, else the
                        // group's first entry. Example: canister 3 at 5 of 5 and canister 7 at 0
                        // of 2 gives canister 7; if both were complete, the last one with a
                        // canister wins.
                        ingredient = ingredient != null ? ingredient.DeepClone() :
                            s.Count(c => c.CanisterId > 0) > 0 ? s.Last(c => c.CanisterId > 0).DeepClone() : s.First().DeepClone();
                        // The picked clone keeps its own canister and position, but its four
                        // amounts become group totals. In the example above, PreferredAmount 5 + 2
                        // gives 7.
                        ingredient.PreferredAmount = s.Sum(t => t.PreferredAmount);
                        ingredient.PreferredWeighing = s.Sum(t => t.PreferredWeighing);
                        ingredient.DispensedAmount = s.Sum(t => t.DispensedAmount);
                        ingredient.ActualWeighing = s.Sum(t => t.ActualWeighing);

                        //存在多个颜料罐时，此色剂是分色大动作色剂
                        //这个位置不允许补色，如果补色将会出现问题，需要上报UDCP
                        if (s.Where(c => c.CanisterId > 0).Select(c => c.CanisterId).Distinct().Count() > 1)
                        {
                            // If the group's positive canister ids include more than one distinct
                            // value, PosId becomes -1 on the merged entry. Entries with CanisterId
                            // 0 or below are ignored, and repeats of the same canister count once.
                            ingredient.PosId = -1;
                        }

                        return ingredient;
                    })
                    .ToList();
            }

            return comlist;
        }

        /// <summary>
        /// 针对分色出液作特殊处理，将一个任务拆分后的颜料集合，按照任务编号+颜料罐编号重组色剂集合
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<ColorIngredient> CanisterSet(this DispenseJob job)
        {
            List<ColorIngredient> comlist = new List<ColorIngredient>();

            if (job.CacheSubJobs != null && job.CacheSubJobs.Count > 0)
            {
                comlist.AddRange(job.CacheSubJobs.SelectMany(s => s.ColorIngredients));
            }
            comlist.AddRange(job.SubJobs.SelectMany(s => s.ColorIngredients));

            //如果是分色出液，需要作聚合处理
            if (job.IsSplitColor)
            {
                // The key is TaskId plus CanisterId without the component code, so different
                // components drawn from one canister in the same task merge into one entry.
                comlist = comlist
                    .GroupBy(s => new { s.TaskId, s.CanisterId })
                    .Select(s =>
                    {
                        // The first entry supplies every non-amount field, including its component
                        // code. Only the four amount fields are replaced by group sums.
                        ColorIngredient ingredient = s.First().DeepClone();
                        ingredient.PreferredAmount = s.Sum(t => t.PreferredAmount);
                        ingredient.PreferredWeighing = s.Sum(t => t.PreferredWeighing);
                        ingredient.DispensedAmount = s.Sum(t => t.DispensedAmount);
                        ingredient.ActualWeighing = s.Sum(t => t.ActualWeighing);
                        return ingredient;
                    })
                    .ToList();
            }

            return comlist;
        }

    }
}
