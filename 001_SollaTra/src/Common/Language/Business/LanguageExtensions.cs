/*
 * Converts between language-resource XML documents and in-memory dictionaries. A language document
 * has a root element carrying name and font attributes and two section children, one for controls
 * and one for informations. Each section holds module elements: in the controls section modules
 * contain form elements whose children are keyed entries, and in the informations section modules
 * contain keyed entries directly. The CreateLanguage overloads build either a new empty document
 * or a deep copy of an existing one with a new name and font. Lookups build an XPath from the
 * module and form or key names, select the first match, and hand an element to
 * ElementToLanguageDict, which reads its entries into a LanguageDict keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using System.Xml.XPath;
using SollaTra.Common.Language.Model;
using SollaTra.Common.Utility;

namespace SollaTra.Common.Language.Business
{
    static class LanguageExtensions
    {
        public static LanguageKindModel LanguageToModel(String languageName)
        {
            // Pairs the given name with the display name that LanguageLocal returns for it.
            return new LanguageKindModel() { Name = languageName, DisplayName = LanguageLocal.GetLanguageDisplayName(languageName) };
        }

        public static XDocument CreateLanguage(string languageName, string fontName)
        {
            // The declaration is XML 1.0, UTF-8 and standalone; the root carries the language name
            // and font as attributes.
            XDocument doc = new XDocument(
                              new XDeclaration("1.0", "utf-8", "yes"),
                                  new XElement(LanguageUtility.LangRootXml,
                                      new XAttribute(LanguageUtility.Name, languageName),
                                      new XAttribute(LanguageUtility.FontName, fontName)
                                  )
                          );

            XElement root = doc.Root;
            // Both sections are added even when empty, because GetLanguageTypeElement calls Single
            // on each and throws if either is absent.
            root.Add(new XElement(LanguageUtility.LangControls));
            root.Add(new XElement(LanguageUtility.LangInformations));

            return doc;
        }

        public static XDocument CreateLanguage(XDocument xDocumentSource, string targetLanguageName)
        {
            XDocument doc = null;
            if (xDocumentSource != null)
            {
                // The XDocument copy constructor makes a deep copy, so renaming the copy leaves
                // the source untouched; a null source yields null.
                doc = new XDocument(xDocumentSource);
                // The source root must already carry the name attribute, otherwise Attribute
                // returns null and setting Value throws.
                doc.Root.Attribute(LanguageUtility.Name).Value = targetLanguageName;
            }
            return doc;
        }

        public static XDocument CreateLanguage(XDocument xDocumentSource, string targetLanguageName, string fontName)
        {
            XDocument doc = null;
            if (xDocumentSource != null)
            {
                doc = new XDocument(xDocumentSource);
                doc.Root.Attribute(LanguageUtility.Name).Value = targetLanguageName;
                // Same rule for the font attribute: it is overwritten, never created.
                doc.Root.Attribute(LanguageUtility.FontName).Value = fontName;
            }
            return doc;
        }

        /// <summary>
        /// 获得文档中的所有模块的名称
        /// </summary>
        /// <param name="xDocument">xml文档</param>
        /// <returns></returns>
        public static List<string> GetModuleNameList(this XDocument xDocument)
        {
            List<string> moduleNames = new List<string>();

            // Descendants finds module elements at any depth under the controls section. Every
            // module must have a name attribute, otherwise Value throws, and duplicate names are
            // all kept in order.
            foreach (XElement item in GetLanguageTypeElement(xDocument, LanguageType.Controls).Descendants(LanguageUtility.LangModule).ToList())
            {
                moduleNames.Add(item.Attribute(LanguageUtility.Name).Value);
            }

            return moduleNames;
        }
        /// <summary>
        /// 获得文档中的所有模块的名称
        /// </summary>
        /// <param name="xDocument">xml文档</param>
        /// <returns></returns>
        public static List<string> GetControlsModuleNameList(this XDocument xDocument)
        {
            List<string> moduleNames = new List<string>();

            foreach (XElement item in GetLanguageTypeElement(xDocument, LanguageType.Controls).Descendants(LanguageUtility.LangModule).ToList())
            {
                moduleNames.Add(item.Attribute(LanguageUtility.Name).Value);
            }

            return moduleNames;
        }
        /// <summary>
        /// 获得文档中的所有模块的名称
        /// </summary>
        /// <param name="xDocument">xml文档</param>
        /// <returns></returns>
        public static List<string> GetInformationsModuleNameList(this XDocument xDocument)
        {
            List<string> moduleNames = new List<string>();

            // Same walk as above, but over the informations section.
            foreach (XElement item in GetLanguageTypeElement(xDocument, LanguageType.Informations).Descendants(LanguageUtility.LangModule).ToList())
            {
                moduleNames.Add(item.Attribute(LanguageUtility.Name).Value);
            }

            return moduleNames;
        }

        /// <summary>
        /// 获得语言类型值的集合
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLanguageTypeNameList()
        {
            // Enum.GetNames returns the names sorted by their underlying values.
            return Enum.GetNames(typeof(LanguageType)).ToList();
        }

        public static string GetLanguageFont(this XDocument xDoc)
        {
            string value;
            // Any failure while reading the font, including a null document, a missing root or a
            // missing attribute, falls back to Arial.
            try
            {
                value = xDoc.Root.Attribute(LanguageUtility.FontName).Value;
            }
            catch
            {
                value = "Arial";
            }
            return value;
        }

        public static XDocument SetLanguageFont(this XDocument xDocument, string fontname)
        {
            // A null document is returned unchanged; a document without the font attribute throws
            // rather than gaining one.
            if (xDocument != null)
            {
                xDocument.Root.Attribute(LanguageUtility.FontName).Value = fontname;
            }
            return xDocument;
        }

        /// <summary>
        /// 获得XElement根据Controls或Informations
        /// </summary>
        /// <param name="xdocument">xml文档</param>
        /// <param name="type">语言类型</param>
        /// <returns></returns>
        public static XElement GetLanguageTypeElement(XDocument xdocument, LanguageType type)
        {
            // Any type other than Controls selects the informations section. Single throws when
            // the section is missing or repeated.
            if (type == LanguageType.Controls)
            {
                return xdocument.Root.Elements(LanguageUtility.LangControls).Single();
            }
            else
            {
                return xdocument.Root.Elements(LanguageUtility.LangInformations).Single();
            }
        }

        /// <summary>
        /// 获得对话框的XELement转成LanguageDict
        /// </summary>
        /// <param name="xelement">xduement的根元素</param>
        /// <param name="fontName">字体的名称</param>
        /// <param name="languageName">语言的名称</param>
        /// <param name="type">语言类型</param>
        /// <returns></returns>
        public static LanguageDict ElementToLanguageDict(this XElement xelement, string fontName, string languageName, LanguageType type)
        {
            // Every exception inside the conversion is swallowed and turned into a null result, so
            // callers cannot tell a malformed entry from any other failure.
            try
            {

                LanguageDict result = new LanguageDict();

                //基本内容初始赋值
                result.LanguageType = type;
                result.LanguageName = languageName;
                result.FontName = fontName;

                if (type == LanguageType.Controls)
                {
                    // For Controls the element is a form: the module name comes from its parent
                    // and the dict name from the form itself.
                    result.ModuleName = xelement.Parent.Attribute(LanguageUtility.Name).Value;
                    result.DictName = xelement.Attribute(LanguageUtility.Name).Value;
                    if (xelement.Attribute(LanguageUtility.LangFormTitle) != null)
                    {
                        result.Title = xelement.Attribute(LanguageUtility.LangFormTitle).Value;
                    }

                    foreach (XElement item in xelement.Elements(LanguageUtility.LangControl).ToList())
                    {
                        LanguageValueModel lvm = new LanguageValueModel();
                        lvm.Key = item.Attribute(LanguageUtility.Name).Value;
                        lvm.Value = item.Value;
                        try
                        {
                            // A missing FontSize attribute makes Value throw, which the catch
                            // below turns into a size of 0; -1 is the second argument handed to
                            // the LanguageLocal helper.
                            lvm.FontSize = LanguageLocal.ConvertStringToFloatWithEn(item.Attribute(LanguageUtility.FontSize).Value, -1);
                        }
                        catch
                        {
                            lvm.FontSize = 0;
                        }
                        if (item.Attribute(LanguageUtility.IsRelation) != null)
                        {
                            // Only the exact value Y gives true; any other value gives false, and
                            // an absent attribute leaves the model's default.
                            lvm.IsRelation = item.Attribute(LanguageUtility.IsRelation).Value == "Y" ? true : false;
                        }
                        if (item.Attribute(LanguageUtility.RelationName) != null)
                        {
                            lvm.RelationName = item.Attribute(LanguageUtility.RelationName).Value;
                        }

                        LanguageValueModel v = new LanguageValueModel();
                        // The first entry with a given key wins. For example, two entries both
                        // named OK with values Yes and Confirm leave only Yes in the dictionary.
                        // The model first assigned to v is replaced by the out parameter and never
                        // used.
                        if (!result.DictionaryList.TryGetValue(lvm.Key, out v))
                        {
                            result.DictionaryList.Add(lvm.Key, lvm);
                        }
                    }
                }
                else
                {
                    // For Informations the element is the module itself, so module name and dict
                    // name are both the module's name. Entries here carry only key and value; font
                    // size and relation attributes are not read.
                    result.ModuleName = xelement.Attribute(LanguageUtility.Name).Value;
                    result.DictName = xelement.Attribute(LanguageUtility.Name).Value;

                    foreach (XElement item in xelement.Elements(LanguageUtility.LangInformation).ToList())
                    {
                        LanguageValueModel lvm = new LanguageValueModel();
                        lvm.Key = item.Attribute(LanguageUtility.Name).Value;
                        lvm.Value = item.Value;

                        LanguageValueModel v = new LanguageValueModel();
                        if (!result.DictionaryList.TryGetValue(lvm.Key, out v))
                        {
                            result.DictionaryList.Add(lvm.Key, lvm);
                        }
                    }
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获得对话框的XELement转成LanguageDict
        /// </summary>
        /// <param name="xelement">xduement的根元素</param>
        /// <param name="fontName">字体的名称</param>
        /// <param name="languageName">语言的名称</param>
        /// <param name="type">语言类型</param>
        /// <returns></returns>
        public static LanguageDict KeyToLanguageDict(this XElement xelement, string fontName, string languageName, LanguageType type)
        {
            // The key element's parent is converted, so the dict covers the key together with all
            // of its siblings. The returned value comes only from that call.
            try
            {
                LanguageDict result = new LanguageDict();

                //基本内容初始赋值
                result.LanguageType = type;
                result.LanguageName = languageName;
                result.FontName = fontName;
                return xelement.Parent.ElementToLanguageDict(fontName, languageName, type);
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// 获得弹出窗体的语言DICT
        /// </summary>
        /// <param name="xDocument">包含语言内容的XDocument</param>
        /// <param name="modulename">控件的命名空间名字</param>
        /// <param name="formname">控件的名字</param>
        /// <returns>返回一个LanguageDict类型</returns>
        public static LanguageDict GetLanguageDictForControl(this XDocument xDocument, string modulename, string formname)
        {
            //获得语言文档的语言名称
            string languageName = xDocument.Root.Attribute(LanguageUtility.Name).Value;
            // Both root attributes are required here. Unlike GetLanguageFont there is no fallback,
            // so a missing one throws to the caller.
            string fontName = xDocument.Root.Attribute(LanguageUtility.FontName).Value;
            // Names are spliced into double-quoted XPath literals, so they must not contain a
            // double quote. For module Main and form Login, the path matches, anywhere under the
            // controls section, a module whose name is Main and, anywhere below it, a form whose
            // name is Login.
            string xPath = "//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + modulename + "\"]" + "//" + LanguageUtility.LangForm + "[@" + LanguageUtility.Name + "=\"" + formname + "\"]";
            // XPathSelectElement returns only the first match in document order, so a repeated
            // form name resolves to its first occurrence.
            XElement xElement = xDocument.Root.XPathSelectElement(xPath);
            LanguageDict ld = null;
            if (xElement != null)
            {
                // No matching form gives null rather than an empty dict.
                ld = xElement.ElementToLanguageDict(fontName, languageName, LanguageType.Controls);
            }

            return ld;
        }

        /// <summary>
        /// 获得Informaions的语言DICT
        /// </summary>
        /// <param name="xDocument">包含语言内容的XDocument</param>
        /// <param name="model">模块名称</param>
        /// <param name="keyname">XML节点的名称</param>
        /// <returns>返回一个LanguageDict类型</returns>
        public static LanguageDict GetLanguageDictForInformation(this XDocument xDocument, string model, string keyname)
        {
            string languageName = xDocument.Root.Attribute(LanguageUtility.Name).Value;
            string fontName = xDocument.Root.Attribute(LanguageUtility.FontName).Value;
            //计算xpath
            string xPath = "//" + LanguageUtility.LangInformations + "//" + LanguageUtility.LangModule + "[@" + LanguageUtility.Name + "=\"" + model + "\"]" + "//" + LanguageUtility.LangInformation + "[@" + LanguageUtility.Name + "=\"" + keyname + "\"]";

            XElement xElement = xDocument.Root.XPathSelectElement(xPath);
            LanguageDict ld = null;
            if (xElement != null)
            {
                // The matched entry's parent module is converted, so the returned dict holds every
                // entry of that module, not only keyname.
                ld = xElement.Parent.ElementToLanguageDict(fontName, languageName, LanguageType.Informations);
            }

            return ld;
        }

        /// <summary>
        /// 获得LanguageValueModel从XElement中
        /// </summary>
        /// <returns></returns>
        public static LanguageValueModel GetLanguageValueModel(this XElement element)
        {
            LanguageValueModel model = new LanguageValueModel();
            // The name attribute is required; a missing one throws, since this method has no
            // catch.
            model.Key = element.Attribute(LanguageUtility.Name).Value;
            if (element.Attribute(LanguageUtility.FontSize) != null)
            {
                // FontSize is set only when the attribute exists, otherwise the model keeps its
                // default. The helper's second argument is 1 here, not the -1 that
                // ElementToLanguageDict passes. Relation attributes are not read.
                model.FontSize = LanguageLocal.ConvertStringToFloatWithEn(element.Attribute(LanguageUtility.FontSize).Value, 1);
            }
            model.Value = element.Value;
            return model;
        }

    }
}
