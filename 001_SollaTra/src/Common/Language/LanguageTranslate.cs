/*
 * Holds one process-wide set of translated information texts, loaded from an XML file named after
 * the current language in the Language folder under a user data path. Instance creates the object
 * on its first call and re-points it when it is later called with a different path. The
 * parameterless overload falls back to a fixed data path. Setting LanguageName reloads the file
 * under the shared lock and then raises the change event outside that lock. Lookups take the same
 * lock and return the default text whenever the module, the key or a non-empty value is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SollaTra.Common.Language.Business;
using SollaTra.Common.Language.Model;
using SollaTra.Common.Utility;

namespace SollaTra.Common.Language
{
    /// <summary>
    /// 语言切换事件
    /// </summary>
    delegate void LanguageChangedEventHandler(EventArgs e);

    /// <summary>
    /// 进程内共用的语言包：从数据路径的Language文件夹中读取LanguageName对应的语言文件
    /// </summary>
    class LanguageTranslate
    {
        private const string LanguageFileSuffix = "*.xml";

        private static LanguageTranslate instance;

        private static readonly object lockobj = new object();

        private string languagePath;

        private string languageName;

        /// <summary>
        /// Maps module name to its dictionary. LoadLanguage replaces it with a new instance first,
        /// so a missing or unreadable file leaves it empty rather than holding the previous
        /// language.
        /// </summary>
        private Dictionary<string, LanguageDict> informations = new Dictionary<string, LanguageDict>();

        public event LanguageChangedEventHandler OnLanguageChangedEvent;

        private LanguageTranslate(string userdatapath)
        {
            SetUserDataPath(userdatapath);
        }

        public static LanguageTranslate Instance()
        {
            lock (lockobj)
            {
                return instance ?? Instance(@"C:\ProgramData\SollaTra\UserData");
            }
        }

        public static LanguageTranslate Instance(string userdatapath)
        {
            lock (lockobj)
            {
                if (instance == null)
                {
                    instance = new LanguageTranslate(userdatapath);
                }
                else if (instance.languagePath != GetLanguagePath(userdatapath))
                {
                    instance.SetUserDataPath(userdatapath);
                }
                return instance;
            }
        }

        /// <summary>
        /// 当前语言名称，改变时重新读取语言包
        /// </summary>
        public string LanguageName
        {
            get { return languageName; }
            set
            {
                // An unchanged name returns early, so there is no reload and no event.
                if (value == languageName)
                {
                    return;
                }
                lock (lockobj)
                {
                    languageName = value;
                    LoadLanguage();
                }
                if (OnLanguageChangedEvent != null)
                {
                    OnLanguageChangedEvent(new EventArgs());
                }
            }
        }

        /// <summary>
        /// 翻译信息，语言包中没有时返回默认文字
        /// </summary>
        public string LanguageTranslateInformation(string module, string key, string defaultText)
        {
            lock (lockobj)
            {
                LanguageDict dict;
                LanguageValueModel value;
                if (informations.TryGetValue(module, out dict) && dict.DictionaryList.TryGetValue(key, out value) && !string.IsNullOrEmpty(value.Value))
                {
                    return value.Value;
                }
            }
            return defaultText;
        }

        private static string GetLanguagePath(string userdatapath)
        {
            return userdatapath.TrimEnd('\\') + "\\Language";
        }

        private void SetUserDataPath(string userdatapath)
        {
            languagePath = GetLanguagePath(userdatapath);
            // A language name that is already set is kept when the path changes. Only the first
            // setup picks one from the folder, and it uses en-US when the folder is absent.
            if (string.IsNullOrEmpty(languageName))
            {
                languageName = Directory.Exists(languagePath) ? CommonUtlity.GetCurrentLanguage(languagePath, LanguageFileSuffix) : "en-US";
            }
            LoadLanguage();
        }

        private void LoadLanguage()
        {
            informations = new Dictionary<string, LanguageDict>();
            // The asterisk is trimmed from the suffix pattern, so language en-US reads en-US.xml.
            string file = languagePath + "\\" + languageName + LanguageFileSuffix.TrimStart('*');
            if (!File.Exists(file))
            {
                return;
            }
            try
            {
                LanguageValue value = new LanguageValue(XDocument.Load(file));
                foreach (LanguageDict dict in value.GetLanguageDicts(LanguageType.Informations))
                {
                    // A later dictionary with the same module name overwrites an earlier one.
                    informations[dict.ModuleName] = dict;
                }
            }
            catch
            {
                // 语言包损坏时使用默认文字
            }
        }
    }
}
