/*
 * Stores named values as entries nested under a path of section elements in an XML file.
 * BeginElement pushes a name onto sectionStack, creating that section if it is absent, and returns
 * a scope whose disposal pops it. GetElementText, SetElementValue and RemoveElement act on the
 * first node the joined path selects, so a section must be open before they are called. Changes
 * set modified, and SaveIfDirty then writes the document back to the load path on Close, Dispose
 * or finalization.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace FenraLor
{
    class XmlSettingsFile : XmlDocument, IDisposable
    {
        bool modified;
        List<string> sectionStack = new List<string>();
        string savePath;

        public XmlSettingsFile(string filePath)
            : base()
        {
            this.savePath = filePath;
            try
            {
                this.Load(filePath);
            }
            catch (Exception ex)
            {
                // A missing file or directory starts a document holding only a declaration, which
                // can later be saved to filePath. Any other load failure is rethrown.
                if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    this.AppendChild(this.CreateXmlDeclaration(StringResources.ld(9054), null, null));
                }
                else
                {
                    throw ex;
                }
            }
        }

        ~XmlSettingsFile()
        {
            SaveIfDirty(false);
        }
        protected void SaveIfDirty(bool disposing)
        {
            if (this.modified)
            {
                try
                {
                    // The directory is created first so that a save to a new location works. A
                    // failed save is swallowed and modified is still cleared, so the save is not
                    // tried again.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(savePath)));
                    this.Save(this.savePath);
                }
                catch { }
                this.modified = false;
            }
        }

        public void Close()
        {
            ((System.IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            SaveIfDirty(true);
            GC.SuppressFinalize(this);
        }

        public IDisposable BeginElement(string sectionName)
        {
            // xnl holds the parent section's nodes, taken before the push. It stays null at top
            // level, and the new section is then appended to the document itself.
            XmlNodeList xnl = null;
            if (this.sectionStack.Count > 0)
            {
                xnl = getCurrentSectionNodeList();
            }

            ElementScope stackElement = new ElementScope(this.sectionStack, sectionName);

            // After the push, the path ends in sectionName. With A open, BeginElement(B) selects A
            // then B, and if nothing matches, a new B is appended under the first A node.
            if (this.getCurrentSectionNodeList().Count == 0)
            {
                XmlElement newSection = this.CreateElement(sectionName);
                if (xnl == null)
                {
                    this.AppendChild(newSection);
                }
                else
                {
                    xnl[0].AppendChild(newSection);
                }
            }

            return stackElement;
        }

        public string GetElementText(string name, string position)
        {
            // An entry matches when its element name equals a resource name and its two attributes
            // equal name and position, all compared case-insensitively. No match throws a bare
            // Exception.
            foreach (XmlElement el in this.getCurrentSectionNodeList()[0].ChildNodes)
            {
                if ((string.Compare(el.Name, StringResources.ld(9050), true) == 0 &&
                     string.Compare(el.GetAttribute(StringResources.ld(9026)), name, true) == 0) &&
                    string.Compare(el.GetAttribute(StringResources.ld(9033)), position, true) == 0)
                {
                    return el.InnerText;
                }
            }
            throw new Exception();
        }

        public void SetElementValue(string name, string position, string value)
        {
            this.modified = true;

            // The fresh element replaces the first matching entry, or is appended when there is
            // none, so repeated sets with the same name and position update one entry.
            XmlElement el = CreateElement(StringResources.ld(9050));
            el.SetAttribute(StringResources.ld(9026), name);
            el.SetAttribute(StringResources.ld(9033), position);
            el.InnerText = value;
            XmlNodeList xnl = this.getCurrentSectionNodeList();
            foreach (XmlElement node_el in xnl[0].ChildNodes)
            {
                if (string.Compare(node_el.Name, StringResources.ld(9050), true) == 0 &&
                    string.Compare(node_el.GetAttribute(StringResources.ld(9026)), name, true) == 0 &&
                    string.Compare(node_el.GetAttribute(StringResources.ld(9033)), position, true) == 0)
                {
                    xnl[0].ReplaceChild(el, node_el);
                    return;
                }
            }
            xnl[0].AppendChild(el);
            return;
        }

        public void RemoveElement(string name, string position)
        {
            XmlNodeList xnl = getCurrentSectionNodeList();
            foreach (XmlElement node_el in xnl[0].ChildNodes)
            {
                if (string.Compare(node_el.Name, StringResources.ld(9050), true) == 0 &&
                    string.Compare(node_el.GetAttribute(StringResources.ld(9026)), name, true) == 0 &&
                    string.Compare(node_el.GetAttribute(StringResources.ld(9033)), position, true) == 0)
                {
                    // Only the first match is removed, and the method returns at once instead of
                    // continuing over the changed child list. With no match it throws and leaves
                    // modified unchanged.
                    xnl[0].RemoveChild(node_el);
                    this.modified = true;
                    return;
                }
            }
            throw new Exception();
        }

        private XmlNodeList getCurrentSectionNodeList()
        {
            String xPath = "";
            foreach (string element in this.sectionStack)
            {
                if (xPath == "")
                {
                    xPath = element;
                }
                else
                {
                    xPath = xPath + StringResources.ld(9076) + element;
                }
            }
            return this.SelectNodes(xPath);
        }

        /// <summary>
        /// Adds one name to the shared stack when created and removes the last name when disposed,
        /// whichever name that is. Scopes must therefore be disposed in reverse order of opening.
        /// </summary>
        private class ElementScope : IDisposable
        {
            private List<string> parent;

            public ElementScope(List<string> parent, string sectionName)
            {
                this.parent = parent;
                this.parent.Add(sectionName);
            }

            ~ElementScope()
            {
                ReleaseScope(false);
            }
            protected void ReleaseScope(bool disposing)
            {
                if (this.parent != null)
                {
                    try
                    {
                        this.parent.RemoveAt(this.parent.Count - 1);
                    }
                    catch { }
                    // Nulling parent makes a second Dispose or the finalizer leave the stack
                    // alone.
                    this.parent = null;
                }
            }

            public void Close()
            {
                ((System.IDisposable)this).Dispose();
            }

            void IDisposable.Dispose()
            {
                ReleaseScope(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
