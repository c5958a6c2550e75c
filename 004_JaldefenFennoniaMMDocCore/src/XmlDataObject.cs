/*
 * Builds the documentation element for one data type in a fresh XmlDataDocument. MakeXml creates
 * the dataobject root, then adds the description text, the base-class chain, the interfaces and
 * the type summary. It then adds every member group through the base class's Append methods.
 * crossTypes, keyed by full type name, decides which related types become links. An XmlComments
 * object, built from the helper comment document and the new document, supplies the comment table
 * for each kind of member.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore
{
    public class XmlDataObject : XmlBaseEntity
    {
        public XmlDataObject(Type type, Options options) : base(type, options)
        {
            
        }
        
        #region Build
        override protected void AppendAttributes()
        {
            XmlDocument doc = this.chief.OwnerDocument;
            XmlNode dataobjectAttribute = doc.CreateElement("doatt");
            // The description element is appended even when empty; only a warning is reported.
            dataobjectAttribute.InnerText = DataObjectAttribute.GetDescription(this.type);
            if (dataobjectAttribute.InnerText == string.Empty)
                Report.AddIf(this.options.ShowWarnings, "WARNING: Data type " + type.FullName 
                    + " has no description. DataObject attribute missing or description is empty string.", 2);

            this.chief.AppendChild(dataobjectAttribute);
        }

        public XmlElement MakeXml(System.Collections.Hashtable crossTypes, XmlDocument xml)
        {
            XmlDataDocument doc = new XmlDataDocument();                                //xml document with element of Data type
            // chief must exist before any Append call below, because each one reads its
            // OwnerDocument.
            this.chief = doc.CreateElement("dataobject");
            
            chief.SetAttribute("name", type.FullName);
            chief.SetAttribute("namespace", type.Namespace);
            chief.SetAttribute("shortname", type.Name);
            
            AppendAttributes();
            AddInheritanceHiearchy(crossTypes);
            AppendInterfaces(crossTypes);

            AppendComments(xml);
            XmlComments comments = new XmlComments(type, xml, doc);
            AppendMethods(comments.Methods);
            // Constructors share the Methods table because their comment IDs use the same "M:"
            // prefix.
            AppendConstructors(comments.Methods);
            AppendProperties(comments.Properties);
            AppendFields(comments.Fields);
            AppendEvents(comments.Events);
            return this.Xml;
        }

        private void AddInheritanceHiearchy(Hashtable crossTypes)
        {
            ArrayList tree = new ArrayList(8);
            TypeTree(this.type, ref tree);
            chief.AppendChild(TypeTree2Xml(tree, crossTypes));
        }

        /// <summary>
        /// Recurses to the base type first, so the list runs from the root base down to the type.
        /// For class B : A the list becomes [Object, A, B].
        /// </summary>
        private void TypeTree(Type t, ref ArrayList tree)
        {
            if (t != null)
            {
                TypeTree(t.BaseType, ref tree);
                tree.Add(t);
            }
        }

        private XmlElement TypeTree2Xml(ArrayList tree, Hashtable crossTypes)
        {
            XmlDocument doc = this.chief.OwnerDocument;
            XmlElement content;
            XmlElement root = doc.CreateElement("hiearchy");
            XmlElement element = root;

            for (int i = 0; i < tree.Count; i++)
            {
                Type t = (Type)tree[i];
                content = doc.CreateElement("div");
                content.SetAttribute("class", "tree");

                // The last entry is the documented type itself, shown as the current span rather
                // than a link.
                if (i == tree.Count - 1) 
                    content.InnerXml = "<span class=\"current\">" + t.FullName + "</span>";
                else
                {
                    // Base types from the same assembly, or listed in crossTypes, link to FullName
                    // + ".html"; others are plain text.
                    if (type.Assembly.FullName.Equals(t.Assembly.FullName) || crossTypes.ContainsKey(t.FullName))
                        content.InnerXml = "<a href=\"" + t.FullName + ".html\">" + t.FullName + "</a>";
                    else
                        content.InnerText = t.FullName;
                }
                element.AppendChild(content);
                // Each div nests inside the previous one, so nesting depth in the XML mirrors
                // depth in the hierarchy.
                element = content;
            }
            
            return root;
        }
        #endregion
    }
}
