/*
 * Keeps one XML language document in memory and edits it: modules, which appear under both a
 * controls section and an informations section; forms inside control modules; and keys, stored as
 * control entries inside forms or as information entries inside modules. Read methods query
 * xDocumentCurrent directly. Each editing method first takes a deep copy of the document as a
 * rollback snapshot and puts it back if the edit throws. Module methods edit the current document
 * in place, while form and key methods edit a second copy and swap it in only after the edit
 * succeeds. The delete methods swallow the error after rolling back; the others rethrow it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SollaTra.Common.Language.Model;
using System;
using SollaTra.Common.Utility;
using System.Xml.XPath;

namespace SollaTra.Common.Language.Business
{
    /// <summary>
    /// 一个语言文档的相关管理
    /// </summary>
    class LanguageProject
    {
        /// <summary>
        /// The document every read and edit works on. Editing methods may replace it with a
        /// different XDocument instance, so a caller keeping an old reference will not see later
        /// changes.
        /// </summary>
        private XDocument xDocumentCurrent;

        /// <summary>
        /// 当前正在操作的文档发生改变时所触发的事件
        /// </summary>
        public event EventHandler OnXDocumentChanged;

        /// <summary>
        /// 激励当前文档发生改变的事件
        /// </summary>
        public void XDocumentChanged(EventArgs e)
        {
            // With no subscribers the event is null, so this check keeps a notification with no
            // listeners from throwing.
            if (OnXDocumentChanged != null)
            {
                // The sender is always passed as null, so handlers must read the new state from
                // XDocumentCurrent rather than from the sender.
                OnXDocumentChanged(null, e);
            }
        }

        /// <summary>
        /// 当前正在被操作的文档
        /// </summary>
        public XDocument XDocumentCurrent
        {
            get { return xDocumentCurrent; }
            set
            {
                // Replaces the document without raising OnXDocumentChanged; callers that need
                // listeners notified must call XDocumentChanged themselves.
                xDocumentCurrent = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public LanguageProject(XDocument xDocument)
        {
            // The document is used as given, with no check that it has a root or the expected
            // sections.
            xDocumentCurrent = xDocument;
        }

        /// <summary>
        /// 根据指定的语言类型获取语言词典
        /// </summary>
        /// <param name="langType">语言类型</param>
        public List<LanguageDict> GetLanguageDicts(LanguageType langType)
        {
            // Reading the dictionaries is delegated to a LanguageValue built over the current
            // document, so it sees any edits already made through this class.
            LanguageValue lv = new LanguageValue(xDocumentCurrent);
            return lv.GetLanguageDicts(langType);
        }

        /// <summary>
        /// 获取指定语言类型的模块名集合
        /// </summary>
        /// <param name="type">语言类型</param>
        /// <returns>模块名字符串集合</returns>
        public List<string> GetModuleNameList(LanguageType type)
        {
            List<string> modules = new List<string>();
            // Module names are always taken from the controls section under the root, whatever
            // type is passed. The precondition is that this section exists and that each module in
            // it has a name attribute.
            foreach (XElement xe in xDocumentCurrent.Root.Element(LanguageUtility.LangControls).Elements(LanguageUtility.LangModule).ToList())
            {
                modules.Add(xe.Attribute(LanguageUtility.Name).Value);
            }
            return modules;
        }

        /// <summary>
        /// 获取指定模块的控件容器名集合
        /// </summary>
        /// <param name="moduleName">模块名</param>
        /// <returns>控件容器名字符串集合</returns>
        public List<string> GetControlElementNameList(string moduleName)
        {
            List<string> elements = new List<string>();
            // The first control module whose name matches exactly is used; the precondition is
            // that such a module exists, since its forms are enumerated next.
            XElement xModule = (from module in xDocumentCurrent.Root.Element(LanguageUtility.LangControls).Elements(LanguageUtility.LangModule)
                                where module.Attribute(LanguageUtility.Name).Value.Equals(moduleName)
                                select module).FirstOrDefault<XElement>();
            foreach (XElement xe in xModule.Elements(LanguageUtility.LangForm))
            {
                elements.Add(xe.Attribute(LanguageUtility.Name).Value);
            }
            return elements;
        }

        /// <summary>
        /// 创建指定模块
        /// </summary>
        public void CreateModule(string moduleName)
        {
            // The XDocument copy constructor makes a deep copy. Because this method then edits
            // xDocumentCurrent in place, this copy is the only way to undo a partly finished edit.
            XDocument doc = new XDocument(xDocumentCurrent);

            try
            {
                // Missing sections are created on demand, so a document whose root has neither
                // section ends up with both after this call.
                XElement control = LanguageExtensions.GetLanguageTypeElement(xDocumentCurrent, LanguageType.Controls);

                if (control == null)
                {
                    control = new XElement(LanguageUtility.LangControls);
                    this.xDocumentCurrent.Root.Add(control);
                }

                // SingleOrDefault throws if two modules already share the name. That throw, like
                // the duplicate check below, reaches the catch block and rolls the document back.
                if (control.Elements(LanguageUtility.LangModule).Where(p => p.Attribute(LanguageUtility.Name).Value == moduleName).SingleOrDefault() == null)
                {
                    control.Add(new XElement(LanguageUtility.LangModule, 
                        new XAttribute(LanguageUtility.Name, moduleName)));
                }
                else
                {
                    throw new ValidationException("the module is  Exists");
                }

                // The same module name is registered in the informations section as well, so the
                // controls and informations sections stay in step for each module created here.
                XElement information = LanguageExtensions.GetLanguageTypeElement(xDocumentCurrent, LanguageType.Informations);

                if (information == null)
                {
                    information = new XElement(LanguageUtility.LangInformations);
                    this.xDocumentCurrent.Root.Add(information);
                }

                if (information.Elements(LanguageUtility.LangModule).Where(p => p.Attribute(LanguageUtility.Name).Value == moduleName).SingleOrDefault() == null)
                {
                    information.Add(new XElement(LanguageUtility.LangModule, new XAttribute(LanguageUtility.Name, moduleName)));
                }
                else
                {
                    // Reaching this throw means the module was already added to the controls
                    // section just above. The rollback in the catch block removes it again by
                    // restoring the snapshot.
                    throw new ValidationException("the module is  Exists");
                }

                // Listeners are notified only after both sections have been updated.
                XDocumentChanged(new EventArgs());

                doc = null;

            }
            catch (Exception ex)
            {
                // Restores the snapshot taken before any change, then rethrows so the caller still
                // sees the failure.
                xDocumentCurrent = doc;
                doc = null;
                throw ex;
            }
        }

        /// <summary>
        /// 更新指定模块为新名称
        /// </summary>
        /// <param name="oldmodule">原模块名称</param>
        /// <param name="newmodule">新模块名称</param>
        public void UpdateModule(string oldmodule, string newmodule)
        {
            XDocument doc = new XDocument(xDocumentCurrent);
            try
            {
                // Descendants searches the whole document, so the new name counts as taken if it
                // appears in either section. For example, renaming A to B fails if an informations
                // module named B already exists.
                if (xDocumentCurrent.Root.Descendants(LanguageUtility.LangModule).Where(p => p.Attribute(LanguageUtility.Name).Value == newmodule).ToList().Count > 0)
                {
                    throw new Exception("the module is Exists.");
                }
                else
                {
                    // Every module named oldmodule in both sections is renamed, which keeps the
                    // two sections in step. If none match, nothing changes but the event is still
                    // raised.
                    List<XElement> lstModules = xDocumentCurrent.Root.Descendants(LanguageUtility.LangModule).Where(p => p.Attribute(LanguageUtility.Name).Value == oldmodule).ToList();

                    foreach (XElement xem in lstModules)
                    {
                        xem.Attribute(LanguageUtility.Name).Value = newmodule;
                    }

                    XDocumentChanged(new EventArgs());

                    doc = null;
                }
            }
            catch (Exception ex)
            {
                xDocumentCurrent = doc;
                doc = null;
                throw ex;
            }
        }

        /// <summary>
        /// 删除指定模块
        /// </summary>
        /// <param name="moduleName">模块名称</param>
        public void DeleteModule(string moduleName)
        {
            XDocument doc = new XDocument(xDocumentCurrent);
            try
            {
                // Matching modules are collected into a list before any is removed, so removing
                // them cannot disturb the lazy descendant query. Modules with this name are
                // removed from both sections.
                List<XElement> modules = xDocumentCurrent.Root.Descendants(LanguageUtility.LangModule).Where(p => p.Attribute(LanguageUtility.Name).Value == moduleName).ToList();

                foreach (XElement xm in modules)
                {
                    xm.Remove();
                }

                XDocumentChanged(new EventArgs());

                doc = null;
            }
            catch
            {
                // Failures are swallowed: the snapshot is restored and the caller receives no
                // error.
                xDocumentCurrent = doc;
                doc = null;
            }
        }

        /// <summary>
        /// 指定文档创建
        /// </summary>
        public void CreateElement(LanguageDict dict)
        {
            XDocument doc = new XDocument(xDocumentCurrent);
            try
            {
                // Edits go to this second copy, and the current document is replaced only at the
                // end. If anything throws, the current document is swapped for the snapshot, which
                // has the same content.
                XDocument xdoc = new XDocument(xDocumentCurrent);

                // The controls section must already exist in the document, since its modules are
                // searched next.
                XElement control = LanguageExtensions.GetLanguageTypeElement(xdoc, LanguageType.Controls);
                XElement module = control.Elements(LanguageUtility.LangModule).Where(p => p.Attribute(LanguageUtility.Name).Value == dict.ModuleName).SingleOrDefault();

                // A form may be created in a module that does not exist yet; the module is added
                // first and then looked up again so that the form can be attached to it.
                if (module == null)
                {
                    control.Add(new XElement(LanguageUtility.LangModule,
                        new XAttribute(LanguageUtility.Name,dict.ModuleName)));

                    module = control.Elements(LanguageUtility.LangModule).Where(p => p.Attribute(LanguageUtility.Name).Value == dict.ModuleName).SingleOrDefault();
                }

                // Form names must be unique within a module; a duplicate raises a
                // ValidationException, which is rethrown after the rollback.
                if (module.Elements(LanguageUtility.LangForm).Where(p => p.Attribute(LanguageUtility.Name).Value == dict.DictName).SingleOrDefault() != null)
                {
                    throw new ValidationException("the form is Exists");
                }

                // A null title is stored as an empty title attribute, so every form created here
                // has a title attribute.
                module.Add(new XElement(LanguageUtility.LangForm,
                        new XAttribute(LanguageUtility.Name, dict.DictName),
                        new XAttribute(LanguageUtility.LangFormTitle, string.IsNullOrEmpty(dict.Title) ? string.Empty : dict.Title)));



                // The edited copy becomes the current document before listeners are notified, so
                // handlers see the new form.
                xDocumentCurrent = xdoc;
                XDocumentChanged(new EventArgs());

                doc = null;
            }
            catch (Exception ex)
            {
                xDocumentCurrent = doc;
                doc = null;
                throw ex;
            }
        }

        /// <summary>
        /// 指定文档更新
        /// </summary>
        public void UpdateElement(string moduleName, string oldName, string newName)
        {
            XDocument doc = new XDocument(xDocumentCurrent);

            try
            {
                XDocument xdoc = new XDocument(xDocumentCurrent);

                // The XPath looks for a form with the new name at any depth under the named module
                // in the controls section. If one is found, the rename is refused.
                if (xdoc.Root.XPathSelectElement("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule +
                       "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm +
                       "[@" + LanguageUtility.Name + "=\"" + newName + "\"]") != null)
                {
                    throw new ValidationException("the form is exists");
                }

                // XPathSelectElement returns the first match. If no form named oldName exists, the
                // attribute access throws, and the catch block rolls back and rethrows.
                xdoc.Root.XPathSelectElement("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule +
                        "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm +
                        "[@" + LanguageUtility.Name + "=\"" + oldName + "\"]").Attribute(LanguageUtility.Name).Value = newName;

                xDocumentCurrent = xdoc;
                XDocumentChanged(new EventArgs());

                doc = null;
            }
            catch (Exception ex)
            {
                xDocumentCurrent = doc;
                doc = null;
                throw ex;
            }
        }

        /// <summary>
        /// 指定文档删除一个
        /// </summary>
        public void DeleteElement(string moduleName, string name)
        {
            XDocument doc = new XDocument(xDocumentCurrent);

            try
            {
                XDocument xdoc = new XDocument(xDocumentCurrent);

                // Uses the same module and form path as the rename. Only the first matching form
                // is removed.
                XElement deleteElement = xdoc.Root.XPathSelectElement("//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule +
                       "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm + "[@" + LanguageUtility.Name + "=\"" + name + "\"]");

                // A missing form raises an exception that the catch block swallows, so deleting an
                // unknown form quietly leaves the content as it was.
                if (deleteElement == null)
                {
                    throw new Exception();
                }
                else
                {
                    deleteElement.Remove();
                }

                xDocumentCurrent = xdoc;
                XDocumentChanged(new EventArgs());

                doc = null;
            }
            catch
            {
                xDocumentCurrent = doc;
                doc = null;
            }
        }

        /// <summary>
        /// 判断key是否已经存在
        /// </summary>
        private bool ExistDictKey(string moduleName, string formName, string key)
        {
            // Checks whether a control entry named key exists under the given form and module in
            // the controls section.
            if (xDocumentCurrent.Root.XPathSelectElement(
                "//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule +
                "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm +
                "[@" + LanguageUtility.Name + "=\"" + formName + "\"]//" + LanguageUtility.LangControl +
                "[@" + LanguageUtility.Name + "=\"" + key + "\"]") != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断key是否已经存在
        /// </summary>
        private bool ExistDictKey(string moduleName, string key)
        {
            // Checks whether an information entry named key exists directly or deeper under the
            // given module in the informations section.
            if (xDocumentCurrent.Root.XPathSelectElement(
                "//" + LanguageUtility.LangInformations + "//" + LanguageUtility.LangModule +
                "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangInformation +
                "[@" + LanguageUtility.Name + "=\"" + key + "\"]") != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定文档并给指定文档创建一个词典key
        /// </summary>
        public void CreateDictKey(string moduleName, string formName, LanguageValueModel model)
        {
            XDocument doc = new XDocument(xDocumentCurrent);

            try
            {
                // The duplicate check runs against the current document before the copy is made. A
                // duplicate key raises a ValidationException, which is rethrown after the
                // rollback.
                if (ExistDictKey(moduleName, formName, model.Key) == true)
                {
                    throw new ValidationException("the value is be existed!");
                }
                else
                {
                    XDocument xdoc = new XDocument(xDocumentCurrent);

                    XElement xform = xdoc.Root.XPathSelectElement(
                "//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule +
                "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm +
                "[@" + LanguageUtility.Name + "=\"" + formName + "\"]");

                    // If the form does not exist, nothing is added, yet the copy is still swapped
                    // in and no error is raised.
                    if (xform != null)
                    {
                        // The entry's text is the translated value, its name attribute is the key,
                        // and its font size is stored as text formatted by
                        // ConvertFloatToStringWithEn.
                        xform.Add(
                            new XElement(LanguageUtility.LangControl,
                                model.Value,
                                new XAttribute(LanguageUtility.Name, model.Key),
                                new XAttribute(LanguageUtility.FontSize, model.FontSize.ConvertFloatToStringWithEn(1)
                                    )
                                )
                            );
                    }

                    // The key methods do not call XDocumentChanged, so listeners are not notified
                    // of key changes unless the caller raises the event.
                    xDocumentCurrent = xdoc;
                    doc = null;
                }
            }
            catch (Exception ex)
            {
                xDocumentCurrent = doc;
                doc = null;
                throw ex;
            }
        }

        /// <summary>
        /// 指定文档并给指定文档创建一个词典key
        /// </summary>
        public void CreateDictKey(string moduleName, LanguageValueModel model)
        {
            XDocument doc = new XDocument(xDocumentCurrent);

            try
            {
                if (ExistDictKey(moduleName , model.Key) == true)
                {
                    throw new ValidationException("the value is be existed!");
                }
                else
                {
                    XDocument xdoc = new XDocument(xDocumentCurrent);


                    // Information keys hang directly under a module in the informations section,
                    // with no form level.
                    XElement xform = xdoc.Root.XPathSelectElement(
                    "//" + LanguageUtility.LangInformations + "//" + LanguageUtility.LangModule +
                    "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]");

                    // Unlike the control-key overload, a missing module is an error here; it
                    // reaches the catch block and is rethrown after the rollback.
                    if (xform == null)
                    {
                        throw new Exception();
                    }

                    xform.Add(
                        new XElement(LanguageUtility.LangInformation,
                            model.Value,
                            new XAttribute(LanguageUtility.Name, model.Key)
                            )
                        );

                    xDocumentCurrent = xdoc;
                    doc = null;
                }
            }
            catch (Exception ex)
            {
                xDocumentCurrent = doc;
                doc = null;
                throw ex;
            }
        }


        /// <summary>
        /// 指定文档删除指定的key
        /// </summary>
        public void DeleteDictKey(string moduleName, string formName, string key)
        {
            XDocument doc = new XDocument(xDocumentCurrent);

            try
            {
                XDocument xdoc = new XDocument(xDocumentCurrent);

                // Path to the control entry named key inside the given form and module. A missing
                // entry is simply skipped.
                XElement remove = xdoc.Root.XPathSelectElement(
                "//" + LanguageUtility.LangControls + "//" + LanguageUtility.LangModule +
                "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangForm +
                "[@" + LanguageUtility.Name + "=\"" + formName + "\"]//" + LanguageUtility.LangControl +
                "[@" + LanguageUtility.Name + "=\"" + key + "\"]");

                if (remove != null)
                {
                    remove.Remove();
                }

                // The copy is swapped in even when nothing was removed, so the call always
                // replaces the document instance on success.
                xDocumentCurrent = xdoc;

                doc = null;
            }
            catch
            {
                // Errors are swallowed after restoring the snapshot, as in the other delete
                // methods.
                xDocumentCurrent = doc;
                doc = null;
            }
        }

        /// <summary>
        /// 指定文档删除指定的key
        /// </summary>
        public void DeleteDictKey(string moduleName, string key)
        {
            XDocument doc = new XDocument(xDocumentCurrent);

            try
            {
                XDocument xdoc = new XDocument(xDocumentCurrent);

                // Path to the information entry named key inside the given module in the
                // informations section.
                XElement remove = xdoc.Root.XPathSelectElement(
                "//" + LanguageUtility.LangInformations + "//" + LanguageUtility.LangModule +
                "[@" + LanguageUtility.Name + "=\"" + moduleName + "\"]//" + LanguageUtility.LangInformation +
                "[@" + LanguageUtility.Name + "=\"" + key + "\"]");

                if (remove != null)
                {
                    remove.Remove();
                }

                // As in the control-key delete, the copy replaces the current document without
                // raising XDocumentChanged.
                xDocumentCurrent = xdoc;
                doc = null;
            }
            catch
            {
                // Errors are swallowed after restoring the snapshot, so the caller is not told
                // that the delete failed.
                xDocumentCurrent = doc;
                doc = null;
            }
        }
    }
}
