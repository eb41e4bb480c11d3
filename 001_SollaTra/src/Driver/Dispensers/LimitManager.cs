/*
 * Keeps the driver's registration state as a process-wide singleton. It encrypts a fixed-layout
 * registration string with keys derived from a machine code and stores it in a per-machine file.
 * CheckSDKLimit decrypts and parses that file, compares its dates and a stored half-hour tick
 * against the current clock, and rewrites the file when the tick moves forward. If neither the
 * registration file nor the backup record file exists, it creates a temporary registration from
 * the driver DLL's creation date. RegisterSDK turns a 64-character activation code into the stored
 * layout, refuses codes already recorded in the backup file, and appends each accepted code there.
 * Both public operations serialize on one static lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SollaTra.Common.Utility;

namespace SollaTra.Driver.Dispensers
{
    internal class LimitManager
    {
        /// <summary>
        /// Parsed fields of a registration string, filled by AnalysisRegCode in the order given by
        /// the layout comment there.
        /// </summary>
        private struct RegInfo
        {
            public string CreatedDate;
            public string LimitDate;
            public string CustomerKey;
            public string Tag;
            public string TempRegFlag;
            public string CurrentTick;
        }

        private static LimitManager limitmanager;

        /// <summary>
        /// Machine code, computed once in the constructor from LocalId; every key derivation in
        /// AESEncrypt and AESDecrypt starts from it.
        /// </summary>
        private string localcode;
        /// <summary>
        /// Main registration file, named from LocalId formatted by FormatToGuid; its absence
        /// triggers the temporary-registration path.
        /// </summary>
        private string regfilepath;
        /// <summary>
        /// Backup record file named with the raw LocalId; holds one encrypted line per accepted
        /// activation code, and an empty file marks that the temporary registration was already
        /// issued.
        /// </summary>
        private string oldregcachpath;
        private SollaTraProduct product;
        /// <summary>
        /// Set as a side effect of AnalysisRegCode; until a string has been analysed, these keep
        /// the default DateTime and false, and that is what GetLimitDate and IsTemporaryReg report.
        /// </summary>
        private DateTime creatdatetime;
        private DateTime limitdatetime;
        private bool tempregflag;

        private LimitManager()
        {
            try
            {
                product = SollaTraProduct.ColorLink3;
                localcode = CommonUtlity.ToMd5(CommonUtlity.LocalId + "@SollaTra@");
                // TrimEnd removes any trailing backslash before one is appended, so the joined
                // path never contains a doubled separator.
                regfilepath = SollaTraFilePathUtility.GetSystemFilePath(product).TrimEnd(new char[] { '\\' }) + "\\" + CommonUtlity.FormatToGuid(CommonUtlity.LocalId);
                oldregcachpath = SollaTraFilePathUtility.GetSoftAuthFileBackupPath(product).TrimEnd(new char[] { '\\' }) + "\\" + CommonUtlity.LocalId;
                creatdatetime = new DateTime();
                limitdatetime = new DateTime();
                tempregflag = false;
            }
            catch
            {

            }
        }
        /// <summary>
        /// 创建对象
        /// </summary>
        public static LimitManager Instance
        {
            get
            {
                // The lock ensures that threads racing on first access still share one instance.
                lock (lockobj)
                {
                    if (limitmanager == null)
                    {
                        limitmanager = new LimitManager();
                    }
                }

                return limitmanager;
            }
        }
        /// <summary>
        /// 获取机器码
        /// </summary>
        /// <returns>返回机器码</returns>
        public string GetLocalCode()
        {
            return this.localcode;
        }
        /// <summary>
        /// 是否是临时注册
        /// </summary>
        /// <returns>临时注册状态</returns>
        public bool IsTemporaryReg()
        {
            return this.tempregflag;
        }
        public DateTime GetLimitDate()
        {
            return this.limitdatetime;
        }
        /// <summary>
        /// 校验SDK是否超过限制
        /// </summary>
        /// <returns>校验结果</returns>
        public RegResult CheckSDKLimit()
        {
            lock (lockobj)
            {
                RegResult regresult = RegResult.RegFailed;

                try
                {
                    string regcode;
                    // When the registration file is missing but the backup file exists, neither
                    // branch runs and the result stays RegFailed, so the temporary registration is
                    // issued only once.
                    if (System.IO.File.Exists(regfilepath))
                    {
                        // 如果正常注册文件存在
                        regcode = System.IO.File.ReadAllText(regfilepath, Encoding.UTF8);
                        regcode = AESDecrypt(regcode, 21, 0);
                        string outregcode;
                        regresult = AnalysisRegCode(regcode, out outregcode);
                        // AnalysisRegCode returns a changed string only when it refreshed the
                        // stored tick, so the file is rewritten only when the tick advanced.
                        if (regcode != outregcode)
                        {
                            // 如果注册因为时间到期了，而重置了时间
                            SaveRegCode(outregcode);
                        }
                    }
                    else
                    {
                        // 正常注册文件不存在
                        // 临时注册
                        if (!System.IO.File.Exists(oldregcachpath))
                        {
                            // 首次启动
                            regcode = GetTempRegCode(15);
                            // First start: build a temporary code from the install date and
                            // persist it in the same encrypted form as a normal registration.
                            string outregcode;
                            regresult = AnalysisRegCode(regcode, out outregcode);
                            SaveRegCode(outregcode);

                            // 记录老的注册码文件
                            System.IO.File.WriteAllText(oldregcachpath, "", Encoding.UTF8);
                        }
                    }
                }
                catch
                {
                    // Any failure while reading, decrypting or parsing, such as a malformed hex
                    // tick, is reported as RegFailed.
                    regresult = RegResult.RegFailed;
                }

                return regresult;
            }
        }
        /// <summary>
        /// 注册SDK
        /// </summary>
        /// <param name="eregcode">激活码</param>
        /// <returns>激活结果</returns>
        public RegResult RegisterSDK(string eregcode)
        {
            lock (lockobj)
            {
                RegResult regresult = RegResult.RegFailed;

                string outregcode = null;
                string encryptreg = null;

                try
                {
                    // Activation codes must be exactly 64 characters; anything else fails before
                    // any decryption is attempted.
                    if (eregcode == null || eregcode.Length != 64)
                    {
                        return regresult;
                    }

                    // 老方法生成的激活码
                    if (System.IO.File.Exists(oldregcachpath))
                    {
                        // 以前用老激活机制激活过在本机产生的激活码
                        string[] cachalifilelines = System.IO.File.ReadAllLines(oldregcachpath, Encoding.UTF8);

                        // Previously accepted codes are stored encrypted with key flag 22, so the
                        // incoming code is encrypted the same way and compared line by line to
                        // refuse reuse.
                        encryptreg = AESEncrypt(eregcode, 22);

                        if (cachalifilelines.Contains(encryptreg))
                        {
                            return regresult;
                        }
                    }

                    // Key flag 33 with regflag 1 decrypts an activation code and rearranges it
                    // into the stored layout; a missing leading "P" throws, and the catch below
                    // turns that into RegFailed.
                    string tempregcode = AESDecrypt(eregcode, 33, 1);
                    regresult = AnalysisRegCode(tempregcode, out outregcode);
                    // The result is also saved when analysis only refreshed the tick, for example
                    // with RegOver, so the newer tick is persisted even for a rejected code.
                    if (regresult == RegResult.RegSuccess || tempregcode != outregcode)
                    {
                        SaveRegCode(outregcode);

                        if (regresult == RegResult.RegSuccess)
                        {
                            // encryptreg is already set when the backup file existed; otherwise it
                            // is computed here so each success appends exactly one record.
                            if (encryptreg == null)
                            {
                                encryptreg = AESEncrypt(eregcode, 22);
                            }

                            // 记录老的激活码
                            System.IO.File.AppendAllLines(oldregcachpath, new List<string> { encryptreg }, Encoding.UTF8);
                        }
                    }
                }
                catch
                {
                }

                // Exceptions are swallowed, and the value regresult held at that moment is
                // returned.
                return regresult;
            }
        }
        /// <summary>
        /// AES加密逻辑
        /// </summary>
        private string AESEncrypt(string dregcode, int keyflag)
        {
            // 采用一些混淆算法，来从机器码中，创建加密字符串
            string longStr = CommonUtlity.EncryptOR(localcode, keyflag).PadLeft(32, '0');

            // The derived string is padded to 32 characters; the 16 characters from index 8 form
            // the third argument to EncryptA.
            return CommonUtlity.EncryptA(dregcode, longStr, longStr.Substring(8, 16));
        }
        /// <summary>
        /// AES解密逻辑
        /// </summary>
        private string AESDecrypt(string eregcode, int keyflag, int regflag)
        {
            string tempregcode = "";

            // 采用一些混淆算法，来从机器码中，创建加密字符串
            string longStr = CommonUtlity.EncryptOR(localcode, keyflag).PadLeft(32, '0');

            tempregcode = CommonUtlity.DecryptA(eregcode, longStr, longStr.Substring(8, 16));

            // regflag 0 returns the decrypted text unchanged and is used for the stored file;
            // regflag 1 is for activation codes.
            if (regflag == 1)
            {
                // 激活操作用到的解析逻辑
                if (!tempregcode.StartsWith("P"))
                {
                    throw new Exception();
                }

                // index is taken from the untrimmed length, so after one leading "P" is removed,
                // the 22 characters from index onward form the tail that gets reordered.
                int index = tempregcode.Length - 23;

                // 将激活码移动到正常注册文件的格式中
                tempregcode = tempregcode.TrimStart(new char[] { 'P' });
                // The tail holds a 2-character tag, two 8-digit dates and a 4-character key; they
                // are reordered to dates, key, tag, then "01" (marking a non-temporary
                // registration) and today's half-hour tick as 8 hex digits, giving the 32
                // characters AnalysisRegCode expects.
                tempregcode = tempregcode.Substring(0, index) + tempregcode.Substring(index + 2, 8) + tempregcode.Substring(index + 10, 8)
                            + tempregcode.Substring(index + 18, 4) + tempregcode.Substring(index, 2) + "01" + this.GetTicks(DateTime.Today).ToString("X8");
            }

            return tempregcode;
        }
        private string GetTempRegCode(int days)
        {
            DateTime installdate = GetInstallDate();
            DateTime limitdate = installdate.AddDays(days);
            // "00000000" fills the 4-character customer key, the 2-character tag and the
            // 2-character flag; flag "00" is not "01", so AnalysisRegCode marks the result as
            // temporary.
            return CommonUtlity.GetProductRegisterKey(product) + installdate.ToString("yyyyMMdd") + limitdate.ToString("yyyyMMdd")
                        + "00000000" + this.GetTicks(installdate).ToString("X8");
        }
        private DateTime GetInstallDate()
        {
            DateTime datetime = new DateTime();
            // The local creatdatetime shadows the field, so the field is untouched; on any file
            // error the default date (year 1) is returned.
            DateTime creatdatetime = datetime.Date;
            try
            {
                FileInfo fileinfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "SollaTra.Driver.dll");
                datetime = fileinfo.CreationTime;
                creatdatetime = datetime.Date;
            }
            catch
            {
            }

            return creatdatetime;
        }
        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <param name="datetime">日期和时间值</param>
        private long GetTicks(DateTime datetime)
        {
            // Ticks divided by 10,000,000 give seconds, and dividing by 1800 gives half-hour
            // units; for example, 00:00 and 01:00 on the same day differ by 2.
            return datetime.Ticks / 10000000 / 1800;
        }
        /// <summary>
        /// 保存激活码
        /// </summary>
        private void SaveRegCode(string dregcode)
        {
            string sregcode = AESEncrypt(dregcode, 21);
            // FileMode.Create truncates an existing file, and WriteThrough asks the OS to write
            // through its cache rather than holding the data.
            using(Stream fStream = new FileStream(regfilepath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, FileOptions.WriteThrough))
            {
                byte[] bptr = Encoding.UTF8.GetBytes(sregcode);
                fStream.Write(bptr, 0, bptr.Length);
            }
        }
        private RegResult AnalysisRegCode(string dregcode, out string outeregcode)
        {
            RegResult regresult = RegResult.RegFailed;

            // The output starts equal to the input, so callers detect a rewrite by comparing the
            // two strings.
            outeregcode = dregcode;

            // 产品KEY(3) + 创建日期(8) + 限制日期(8) + 客户KEY(4) + 分机或主机(2) + 临时激活标志(2) + 当前时间（8）
            string productkey = CommonUtlity.GetProductRegisterKey(product);
            int keylength = productkey.Length;

            // The 32 characters after the product key are 8+8+4+2+2+8 from the layout above; any
            // other length or key prefix fails without touching the state fields.
            if (outeregcode.Length != (keylength + 32) || outeregcode.Substring(0, keylength) != productkey)
            {
                regresult = RegResult.RegFailed;
            }
            else
            {
                DateTime todaydate = DateTime.Now;

                RegInfo regentity = new RegInfo();
                regentity.CreatedDate = outeregcode.Substring(keylength, 8);
                regentity.LimitDate = outeregcode.Substring(keylength + 8, 8);
                regentity.CustomerKey = outeregcode.Substring(keylength + 16, 4);
                regentity.Tag = outeregcode.Substring(keylength + 20, 2);
                regentity.TempRegFlag = outeregcode.Substring(keylength + 22, 2);
                regentity.CurrentTick = outeregcode.Substring(keylength + 24, 8);

                creatdatetime = CommonUtlity.ParseDate(regentity.CreatedDate);
                limitdatetime = CommonUtlity.ParseDate(regentity.LimitDate);
                // Only "01" marks a full registration; any other flag value counts as temporary.
                tempregflag = (regentity.TempRegFlag == "01") ? false : true;

                // 比较日期的时候，需要比较到天，不能到分钟，我们用一个8位字符来当做时间戳，分辨率到秒，但是日期差到小时会有问题，所以使用半小时作为间隔
                long limittick = this.GetTicks(limitdatetime);
                long todaytick = this.GetTicks(todaydate);
                // The stored tick is the latest half-hour value recorded for this registration, so
                // a current tick below it means the clock now reads earlier than at the last
                // check.
                long writetick = Int64.Parse(regentity.CurrentTick, System.Globalization.NumberStyles.HexNumber);

                if (todaydate.Date < creatdatetime)
                {
                    regresult = RegResult.DateError;
                }
                else if (todaytick < writetick)
                {
                    regresult = RegResult.DateError;
                }
                else if(writetick >= limittick)
                {
                    regresult = RegResult.RegOver;
                }
                else
                {
                    // Still inside the period, the date decides success; for example, a limit of
                    // the 10th gives RegSuccess through the 9th and RegOver from the 10th.
                    regresult = (todaydate.Date < limitdatetime) ? RegResult.RegSuccess : RegResult.RegOver;
                    // The tick is refreshed in both outcomes above, and the caller persists the
                    // changed string.
                    if (writetick != todaytick)
                    {
                        // 写入镜子时间为当前时间
                        regentity.CurrentTick = todaytick.ToString("X8");
                        outeregcode = outeregcode.Substring(0, outeregcode.Length - 8) + regentity.CurrentTick;
                    }
                }
            }

            return regresult;
        }

        #region 懒加载对象定义

        /// <summary>
        /// This one static lock guards both singleton creation and the registration file
        /// operations, so checks and activations never interleave.
        /// </summary>
        private static object lockobj = new object();

        #endregion
    }
}
