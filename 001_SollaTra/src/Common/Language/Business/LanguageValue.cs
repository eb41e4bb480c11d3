/*
 * Reads and edits the translation entries of one XML language document, returning them as
 * LanguageDict objects. Controls entries sit in module/form/control elements and information
 * entries in module/information elements. Every lookup is an XPath query built from
 * LanguageUtility names, and the matches are converted by ElementToLanguageDict or
 * KeyToLanguageDict using the language and font names taken from the root. Edits never touch
 * XDocumentCurrent directly: they change a copy of the document and then assign that copy back.
 * Readers therefore see either the whole old document or the whole new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.Common.Language.Model;
using System.Xml.Linq;
using System.Xml.XPath;
using SollaTra.Common.Utility;

namespace SollaTra.Common.Language.Business
{
    /// <summary>
    /// 多国語反映用オブジェクト
    /// </summary>
    internal class LanguageValue
    {
        /// <summary>
        /// Current Document
        /// </summary>
        private XDocument xDocumentCurrent;

        /// <summary>
        /// Current Document
        /// </summary>
        public XDocument XDocumentCurrent
        {
            get { return xDocumentCurrent; }
            set { xDocumentCurrent = value; }
        }

        /// <summary>
        /// Language Name
        /// </summary>
        private string languageName = "en-US";

        /// <summary>
        /// Font Name
        /// </summary>
        private string fontName = "Arial";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xDocument">XDocument</param>
        public LanguageValue(XDocument xDocument)
        {
            this.xDocumentCurrent = xDocument;
            // The root must carry both the name and font-name attributes, or Attribute returns
            // null and reading Value throws. This is the only constructor and it always overwrites
            // them, so the "en-US" and "Arial" defaults never survive construction.
            this.languageName = xDocumentCurrent.Root.Attribute(LanguageUtility.Name).Value;
            this.fontName = xDocumentCurrent.Root.Attribute(LanguageUtility.FontName).Value;
        }

        /// <summary>
        /// 単語を取得
        /// </summary>
        /// <param name="langtype">種類</param>
        /// <returns>単語リスト</returns>
        public List<LanguageDict> GetLanguageDicts(LanguageType langtype)
        {
            List<LanguageDict> dictlist = new List<LanguageDict>();

            if (langtype == LanguageType.Controls)
            {
                dictlist = GetControlDicts();
            }
            else
            {
                dictlist = GetInformationDicts();
            }

            // ToList hands back a new List instance, not the one the helper built.
            return dictlist.ToList(); //クリア用
        }

        /// <summary>
        /// 単語を取得（指定モジュール）
        /// </summary>
        /// <param name="modulename">モジュール名</param>
        /// <param name="langtype">種類</param>
        /// <returns>単語</returns>
        public List<LanguageDict> GetLanguageDicts(string modulename, LanguageType langtype)
        {
            List<LanguageDict> dictlist = new List<LanguageDict>();

            // These are read again from the current root instead of the fields. If a different
            // document is later assigned through the XDocumentCurrent setter, this overload
            // follows it, while the other readers keep the constructor's values.
            string langName = xDocumentCurrent.Root.Attribute(LanguageUtility.Name).Value;
            string fontName = xDocumentCurrent.Root.Attribute(LanguageUtility.FontName).Value;

            if (langtype == LanguageType.Controls)
            {              
                // Selects every form under the module whose name attribute equals modulename. If
                // nothing matches, the result is an empty list.
                var modules = xDocumentCurrent.Root.
                                               XPathSelectElements("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + modulename + "\"]//" + LanguageUtility.LangForm).
                                               ToList<XElement>();

                foreach (XElement module in modules)
                {
                    LanguageDict dict = module.ElementToLanguageDict(fontName, langName, LanguageType.Controls);
                    if (dict != null) { dictlist.Add(dict); }
                }
            }
            else
            {
                // XPathSelectElement returns only the first matching module, so the result holds
                // one entry at most.
                var module = xDocumentCurrent.Root.
                                          XPathSelectElement("//" + LanguageUtility.LangInformations + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + modulename + "\"]");
                LanguageDict dict = module.ElementToLanguageDict(fontName, langName, LanguageType.Informations);
                if (dict != null) { dictlist.Add(dict); }
            }

            return dictlist;
        }

        /// <summary>
        /// 単語を取得
        /// </summary>
        /// <returns>単語リスト</returns>
        public List<LanguageDict> GetLanguageDicts()
        {
            List<LanguageDict> dictlist = new List<LanguageDict>();
            List<LanguageDict> dictlist01 = new List<LanguageDict>();
            List<LanguageDict> dictlist02 = new List<LanguageDict>();

            dictlist01 = GetControlDicts();
            dictlist02 = GetInformationDicts();

            // Union puts control entries before information entries and drops any item equal under
            // LanguageDict's equality to one already taken.
            return dictlist01.Union(dictlist02).ToList(); //クリア用
        }

        /// <summary>
        /// 単語を更新
        /// </summary>
        /// <param name="dict">単語</param>
        public void UpdateLanguageDict(LanguageDict dict)
        {
            // The XDocument copy constructor makes a separate copy, kept here as the state to
            // restore if the update fails.
            XDocument bakDoc = new XDocument(xDocumentCurrent);

            try
            {
                // Edits go to a second copy, so an exception part way through leaves
                // xDocumentCurrent unchanged until the swap below.
                var doc = new XDocument(xDocumentCurrent);

                if (dict.LanguageType == LanguageType.Controls)
                {
                    XElement form = doc.Root.
                                        XPathSelectElement("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + dict.ModuleName + "\"]//" + LanguageUtility.LangForm + "[@" + LanguageUtility.Name + "=\"" + dict.DictName + "\"]");

                    if (form == null)
                    {
                        // A missing form is sent to the catch block, which restores the backup.
                        // The caller gets no exception and no return value, so a failed update
                        // looks like a successful one.
                        throw new Exception();
                    }

                    // The title attribute is created if the form lacks it, and overwritten if it
                    // has it.
                    if (form.Attribute(LanguageUtility.LangFormTitle) == null)
                    {
                        form.Add(new XAttribute(LanguageUtility.LangFormTitle, dict.Title));
                    }
                    else
                    {
                        form.Attribute(LanguageUtility.LangFormTitle).Value = dict.Title;
                    }

                    foreach (XElement control in form.Elements(LanguageUtility.LangControl))
                    {
                        // Only controls whose name is a key in DictionaryList change; other
                        // controls keep their values, and dictionary keys with no matching control
                        // are ignored. A control without a name attribute throws here, which rolls
                        // back the whole update.
                        if (dict.DictionaryList.Keys.Contains(control.Attribute(LanguageUtility.Name).Value))
                        {
                            LanguageValueModel subDic = dict.DictionaryList[control.Attribute(LanguageUtility.Name).Value];

                            // The FontSize attribute must already exist on the control. Setting
                            // Value afterwards replaces the element's whole content with plain
                            // text.
                            control.Attribute(LanguageUtility.FontSize).Value = subDic.FontSize.ConvertFloatToStringWithEn(1);
                            control.Value = subDic.Value;
                        }
                    }
                }
                else
                {
                    XElement form = doc.Root.
                                        XPathSelectElement("//" + LanguageUtility.LangInformations + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + dict.ModuleName + "\"]"); ;

                    if (form == null)
                    {
                        throw new Exception();
                    }

                    foreach (XElement control in form.Elements(LanguageUtility.LangInformation))
                    {
                        if (dict.DictionaryList.Keys.Contains(control.Attribute(LanguageUtility.Name).Value))
                        {
                            LanguageValueModel subDic = dict.DictionaryList[control.Attribute(LanguageUtility.Name).Value];

                            control.Value = subDic.Value;
                        }
                    }
                }

                // The edited copy becomes the current document only after every matching element
                // has been written.
                this.xDocumentCurrent = doc;
                bakDoc = null;
            }
            catch (Exception)
            {
                // Restores a copy equal in content to the document as it was before the call.
                this.xDocumentCurrent = bakDoc;
                bakDoc = null;
            }
        }

        /// <summary>
        /// 単語を更新
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値（置き換え後）</param>
        public void SetDictsByKey(string key, string value)
        {
            // Changes the text of every control named key, across all modules and forms. Unlike
            // UpdateLanguageDict, this has no try/catch rollback.
            var doc = new XDocument(xDocumentCurrent);

            List<LanguageDict> dictlist = new List<LanguageDict>();
            List<XElement> modules = new List<XElement>();

            modules = doc.XPathSelectElements("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule + "//" + LanguageUtility.LangForm + "//" + LanguageUtility.LangControl + "[@" + LanguageUtility.Name + "=\"" + key + "\"]").
                                                       ToList();

            if (modules != null)
            {
                foreach (XElement module in modules)
                {
                    module.Value = value;
                }
            }

            this.xDocumentCurrent = doc;
        }

        /// <summary>
        /// 単語を検索
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>単語リスト</returns>
        public List<LanguageDict> FindDictsByKey(string key)
        {
            List<LanguageDict> dictlist = new List<LanguageDict>();
            List<XElement> modules = new List<XElement>();

            // Finds each control element named key anywhere under the controls section. Each
            // occurrence becomes its own LanguageDict, so a key used in three forms gives three
            // entries and an unknown key gives an empty list.
            modules = xDocumentCurrent.XPathSelectElements("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule + "//" + LanguageUtility.LangForm + "//" + LanguageUtility.LangControl + "[@" + LanguageUtility.Name + "=\"" + key + "\"]").
                                       ToList();

            if (modules != null)
            {
                foreach (XElement module in modules)
                {
                    LanguageDict dict = new LanguageDict();

                    dict = module.KeyToLanguageDict(fontName, languageName, LanguageType.Controls);
                    dictlist.Add(dict);
                }
            }

            return dictlist;
        }

        /// <summary>
        /// 単語を取得（画面）
        /// </summary>
        /// <param name="formname">フォーム名称</param>
        /// <returns>単語</returns>
        public LanguageDict GetControlDictsByForm(string moduleName, string formname)
        {
            // Returns null when either the module or the form inside it is missing.
            var form = xDocumentCurrent.Root.
                                        XPathSelectElement("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm + "[@" + LanguageUtility.Name + "=\"" + formname + "\"]");

            if (form == null)
            {
                return null;
            }
            else
            {
                return form.ElementToLanguageDict(fontName, languageName, LanguageType.Controls);
            }
        }

        /// <summary>
        /// 単語を取得（モジュール）
        /// </summary>
        /// <param name="modulename">モジュール名</param>
        /// <returns>単語</returns>
        public List<LanguageDict> GetControlDictsByModule(string moduleName)
        {
            // Any exception during the query or conversion returns null instead of a partial list.
            // GetControlDicts treats that null as a module to skip.
            try
            {
                var forms = xDocumentCurrent.Root.
                                            XPathSelectElements("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm).
                                            ToList<XElement>();

                List<LanguageDict> dictlist = new List<LanguageDict>();

                foreach (XElement form in forms)
                {
                    LanguageDict dict = form.ElementToLanguageDict(fontName, languageName, LanguageType.Controls);
                    if (dict != null) { dictlist.Add(dict); }
                }

                return dictlist;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 単語を取得（全体）
        /// </summary>
        /// <returns>単語リスト</returns>
        private List<LanguageDict> GetControlDicts()
        {
            List<LanguageDict> dictlist = new List<LanguageDict>();

            // Modules are visited in the order GetControlsModuleNameList yields them. Each Union
            // rebuilds the list, dropping dictionaries equal to ones already collected, so a
            // module name listed twice does not add equal entries twice.
            foreach (string moduleName in xDocumentCurrent.GetControlsModuleNameList())
            {
                List<LanguageDict> dict = this.GetControlDictsByModule(moduleName);
                if (dict != null)
                {
                    dictlist = dictlist.Union(dict).ToList();
                }
            }

            return dictlist;
        }

        /// <summary>
        /// 単語を取得（指定モジュール）
        /// </summary>
        /// <param name="moduleName">モジュール名</param>
        /// <returns>単語</returns>
        public LanguageDict GetInformationDictsByModule(string moduleName)
        {
            // Only the first information module with this name is converted. A missing module
            // gives null.
            var module = xDocumentCurrent.Root.
                                          XPathSelectElement("//" + LanguageUtility.LangInformations + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]");

            if (module!=null)
            {
                return module.ElementToLanguageDict(fontName, languageName, LanguageType.Informations);
            }

            return null;
        }

        /// <summary>
        /// 単語を取得（全体）
        /// </summary>
        /// <returns>単語リスト</returns>
        private List<LanguageDict> GetInformationDicts()
        {
            List<LanguageDict> dictlist = new List<LanguageDict>();

            // Module names with no matching information element come back as null and are left
            // out, so the list can be shorter than the name list.
            foreach (string moduleName in xDocumentCurrent.GetInformationsModuleNameList())
            {
                LanguageDict dict = this.GetInformationDictsByModule(moduleName);
                if (dict != null)
                {
                    dictlist.Add(dict);
                }
            }

            return dictlist;
        }
    }
}
