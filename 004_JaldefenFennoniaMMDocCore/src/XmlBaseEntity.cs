/*
 * Builds XML documentation for one reflected type. A subclass first sets chief to an element in
 * its own output document, then calls the Append methods. Each Append method reads one kind of
 * member by reflection, matches it with an XML doc comment and appends a grouped child element to
 * chief. The Get methods gather members into Hashtables keyed by each member's ToString text. The
 * converters look up a comment by an ID prefix ("M:", "P:", "F:" or "E:"), reuse the found element
 * or create an empty "member", and add attributes that describe the member.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore
{
    abstract public class XmlBaseEntity
    {
        //attributes
        protected Type type = null;              //data type for which this documentation will be gegenerated
        /// <summary>
        /// Root element for the type. It stays null until a subclass creates it, and every Append
        /// and conversion method reads its OwnerDocument, so it must be set first.
        /// </summary>
        protected XmlElement chief = null;       //type description   
        /// <summary>
        /// Supplies ShowWarnings, which controls the warning reports, and IncludeProtected, which
        /// adds the non-public groups.
        /// </summary>
        protected Options options = null;

        #region Construction
        /// <summary>
        /// Crate on havn of the type and options of documetnation
        /// </summary>
        /// <param name="type">type to documation</param>
        /// <param name="options">options of documentation</param>
        public XmlBaseEntity(Type type, Options options)
        {
            this.type = type;
            this.options = options;
        }
        #endregion
        
        #region Build
        /// <summary>
        /// Empty hook that a subclass overrides to add type-level elements to chief.
        /// </summary>
        virtual protected void AppendAttributes()
        {
        }

        
        /// <summary>
        /// Append a comments recorded in xml documetn to owner XML document.
        /// <param name="Xml">helper XML document in which xml comeents are...</param>
        /// </summary>
        virtual public void AppendComments(XmlDocument xml)
        {
            // The summary comes from the helper document xml, so it is imported into chief's
            // document before it is appended.
            XmlDocument doc = chief.OwnerDocument;
            XmlNode comment = this.DescriptionComment(xml);
            if (comment != null)  
                chief.AppendChild(doc.ImportNode(comment, true));
            else
                Report.AddIf(this.options.ShowWarnings, "WARNING: Missing class commnent " + type.FullName + ".", 2);
        }
        #endregion
        
        #region Help
        /// <summary> 
        /// Get a XMLElement which contains TYPE comment
        /// </summary>
        protected XmlNode DescriptionComment(XmlDocument doc)
        {
            try
            {
                XmlNode comments = doc.DocumentElement.SelectSingleNode("members");
                // Nested types have '+' in FullName but '.' in the comment ID, so Ns.Outer+Inner
                // is looked up as "T:Ns.Outer.Inner".
                string name = "T:" + this.type.FullName.Replace('+', '.');
                foreach (XmlElement commentElement in comments.SelectNodes("member"))
                    if (commentElement.GetAttribute("name").Equals(name))
                        return commentElement.SelectSingleNode("summary");
                // Null when no member matches. A matching member without a summary also gives
                // null, through SelectSingleNode.
                return null;
            }
            catch (System.IO.IOException ioe)
            {
                // Only IOException is wrapped; other exceptions pass through unchanged.
                throw new FennoniaException(this, ioe.Message);
            }
        }
        protected Hashtable GetPublicMethods()
        {
            // Keys are ToString texts such as "Void Run(Int32)". Hashtable.Add throws if two
            // members give the same text, and enumeration later does not follow declaration order.
            Hashtable map = new Hashtable();
            
            #region Get Members
            // DeclaredOnly keeps inherited methods out; both instance and static public methods
            // are read.
            MethodInfo[] members = type.GetMethods(PublicFlags);
            // A method is skipped when it is a special-name get_ method or its name starts with
            // set_, add_, remove_, raise_ or op_.
            foreach (MethodInfo info in members) 
                if (((info.IsSpecialName && info.Name.StartsWith("get_")) 
                    || info.Name.StartsWith("set_") || info.Name.StartsWith("add_") || info.Name.StartsWith("remove_") || info.Name.StartsWith("raise_"))
                    || info.Name.StartsWith("op_")) { /* NOTHING */ } /* Ignore */
                else
                    map.Add(info.ToString(), info);
            #endregion
            
            return map;
        }
        protected Hashtable GetConstructors()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            ConstructorInfo[] members = type.GetConstructors(PublicFlags);
            foreach (ConstructorInfo info in members)
                map.Add(info.ToString(), info);
            #endregion

            return map;
        }
        protected Hashtable GetProtectedMethods()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            // NonPublic returns private, internal and protected methods.
            MethodInfo[] members = type.GetMethods(ProtectedFlags);
            // Only private methods are dropped here, together with the same accessor and operator
            // names as in the public list, so internal methods are kept.
            foreach (MethodInfo info in members) 
                if (info.IsPrivate || (((info.IsSpecialName && info.Name.StartsWith("get_"))
                    || info.Name.StartsWith("set_") || info.Name.StartsWith("add_") || info.Name.StartsWith("remove_") || info.Name.StartsWith("raise_"))
                    || info.Name.StartsWith("op_"))) { /* NOTHING */ } /* Ignore */
                else
                    map.Add(info.ToString(), info);
            #endregion
            
            return map;
        }
        protected Hashtable GetPublicProperties()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            PropertyInfo[] members = type.GetProperties(PublicFlags);
            foreach (PropertyInfo info in members) 
                map.Add(info.ToString(), info);
            #endregion
            
            return map;
        }
        protected Hashtable GetProtectedProperties()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            PropertyInfo[] members = type.GetProperties(ProtectedFlags);
            // Keeps only the properties that IsPropertyProtected accepts; the empty branch
            // discards the rest.
            foreach (PropertyInfo info in members)
                if (!this.IsPropertyProtected(info)) {} // ingore
                else map.Add(info.ToString(), info);
            #endregion
            
            return map;
        }
        
        protected bool IsPropertyProtected(PropertyInfo member)
        {
            // GetAccessors(true) includes non-public accessors, so a property with a public getter
            // and a protected setter counts as protected.
            MemberInfo[] accessors = member.GetAccessors(true);
            foreach (MethodInfo method in accessors)
                if (method.IsFamily &! method.IsAssembly)
                    return true;
            return false;
        }
        
        protected Hashtable GetPublicFields()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            FieldInfo[] members = type.GetFields(PublicFlags);
            foreach (FieldInfo info in members)
                map.Add(info.ToString(), info);
            #endregion
            return map;
        }
        protected Hashtable GetProtectedFields()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            FieldInfo[] members = type.GetFields(ProtectedFlags);
            // IsFamily is true only for plain protected access, so private, internal and protected
            // internal fields are left out.
            foreach (FieldInfo info in members)
                if (info.IsFamily &! info.IsAssembly) map.Add(info.ToString(), info);
            #endregion
            return map;
        }
        protected Hashtable GetPublicEvents()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            EventInfo[] members = type.GetEvents(PublicFlags);
            foreach (EventInfo info in members)
                map.Add(info.ToString(), info);
            #endregion
            return map;
        }
        protected Hashtable GetProtectedEvents()
        {
            Hashtable map = new Hashtable();
            
            #region Get Members
            EventInfo[] members = type.GetEvents(ProtectedFlags);
            // Unlike the other protected lists, no access filter runs here, so every declared
            // non-public event is kept.
            foreach (EventInfo info in members)
                map.Add(info.ToString(), info);
            #endregion
            return map;
        }
   
        /// <summary>
        /// Turns each MethodInfo into a member element. CustomMethodInfo supplies the comment ID
        /// and writes the signature attributes onto the element.
        /// </summary>
        private XmlElement Methods2Xml(Hashtable members, Hashtable comments)
        {
            XmlElement element; 
            XmlElement comment = null;
            CustomMethodInfo helper;
            
            XmlDocument doc = chief.OwnerDocument;
            XmlElement methods = doc.CreateElement("methods");
            foreach (DictionaryEntry item in members)
            {
                MethodInfo info = (MethodInfo)item.Value;
                helper = new CustomMethodInfo(info);
                // Comment IDs use '.' for nesting, so '+' is replaced after the "M:" prefix is
                // added.
                comment = (XmlElement)comments[("M:" + helper.Identifier).Replace('+', '.')];

                if (comment != null)
                {
                    // The comment element is reused rather than copied: its attributes are cleared
                    // and then rewritten by the helper. AppendChild needs it to belong to chief's
                    // document already.
                    element = comment;
                    element.RemoveAllAttributes();
                }
                else
                {
                    // Without a comment, an empty member still receives the signature attributes,
                    // so the method is listed anyway.
                    element = doc.CreateElement("member");
                    Report.AddIf(this.options.ShowWarnings, "WARNING: Missing method commnent " + helper.Identifier + ".", 2);
                }
                helper.AppendMethodBaseInfo(element);
                methods.AppendChild(element);
            }
            return methods;
        }

        /// <summary>
        /// Same flow as Methods2Xml. Constructor IDs also take the "M:" prefix, so the caller
        /// passes the methods comment table.
        /// </summary>
        private XmlElement Constructors2Xml(Hashtable members, Hashtable comments)
        {
            XmlElement element; 
            XmlElement comment = null;
            CustomConstructorInfo helper;
            
            XmlDocument doc = chief.OwnerDocument;
            XmlElement constructors = doc.CreateElement("constructors");
            foreach (DictionaryEntry item in members)
            {
                ConstructorInfo info = (ConstructorInfo)item.Value;
                helper = new CustomConstructorInfo(info);
                comment = (XmlElement)comments[("M:" + helper.Identifier).Replace('+', '.')];

                if (comment != null)
                {
                    element = comment;
                    element.RemoveAllAttributes();
                }
                else
                {
                    element = doc.CreateElement("member");
                    Report.AddIf(this.options.ShowWarnings, "WARNING: Missing constructor commnent " + helper.Identifier + ".", 2);
                }
                helper.AppendMethodBaseInfo(element);
                constructors.AppendChild(element);
            }
            return constructors;
        }
        /// <summary>
        /// Same flow with the "P:" prefix; CustomPropertyInfo writes the property attributes.
        /// </summary>
        protected XmlElement Properties2Xml(Hashtable members, Hashtable comments)
        {
            XmlElement element; 
            XmlElement comment = null;
            
            XmlDocument doc = chief.OwnerDocument;
            XmlElement properties = doc.CreateElement("properties");
            foreach (DictionaryEntry item in members)
            {
                PropertyInfo info = (PropertyInfo)item.Value;
                CustomPropertyInfo helper = new CustomPropertyInfo(info);
                comment = (XmlElement)comments[("P:" + helper.Identifier).Replace('+', '.')];

                if (comment != null)
                {
                    element = comment;
                    element.RemoveAllAttributes();
                }
                else
                {
                    element = doc.CreateElement("member");
                    Report.AddIf(this.options.ShowWarnings, "WARNING: Missing property commnent " + helper.Identifier + ".", 2);
                }
                helper.AppendPropertyInfo(element);
                properties.AppendChild(element);
            }
            return properties;
        }
        protected XmlElement Fields2Xml(Hashtable members, Hashtable comments)
        {
            XmlElement element; 
            XmlElement comment = null;
            
            XmlDocument doc = chief.OwnerDocument;
            XmlElement fields = doc.CreateElement("fields");

            foreach (DictionaryEntry item in members)
            {
                FieldInfo info = (FieldInfo)item.Value;
                // Concatenating the DeclaringType uses Type.ToString(), giving "F:Ns.Type.Field".
                // For generic types this can differ from the compiler ID, and the lookup
                // then misses.
                comment = (XmlElement)comments[("F:" + info.DeclaringType + "." + info.Name).Replace('+', '.')];

                if (comment != null)
                {
                    element = comment;
                    element.RemoveAllAttributes();
                }
                else
                {
                    element = doc.CreateElement("member");
                    // The warning names the declaring type, not the field.
                    Report.AddIf(this.options.ShowWarnings, "WARNING: Missing field commnent " + info.DeclaringType.FullName + ".", 2);
                }
                // Fields get their attributes directly here. name holds the declaring type and
                // shortname the field name; static is added only for static fields.
                element.SetAttribute("name", info.DeclaringType.FullName);
                element.SetAttribute("shortname", info.Name);
                element.SetAttribute("type", info.FieldType.FullName);
                if (info.IsStatic) element.SetAttribute("static", "static");
                
                fields.AppendChild(element);
            }
            return fields;
        }
        protected XmlElement Events2Xml(Hashtable members, Hashtable comments)
        {
            XmlElement element;
            XmlElement comment = null;  
            
            XmlDocument doc = chief.OwnerDocument;
            XmlElement events = doc.CreateElement("events");
            foreach (DictionaryEntry item in members)
            {
                EventInfo info = (EventInfo)item.Value;
                // The ID is built like the field ID, from DeclaringType's ToString text plus "."
                // and the event name.
                comment = (XmlElement)comments[("E:" + info.DeclaringType + "." + info.Name).Replace('+', '.')];

                if (comment != null)
                {
                    element = comment;
                    element.RemoveAllAttributes();
                }
                else
                {
                    element = doc.CreateElement("member");
                    Report.AddIf(this.options.ShowWarnings, "WARNING: Missing event commnent " + info.DeclaringType.FullName + ".", 2);
                }
                // Events use a declaringType attribute where fields use name. type is the full
                // name of the handler delegate type.
                element.SetAttribute("declaringType", info.DeclaringType.FullName);
                element.SetAttribute("shortname", info.Name);
                element.SetAttribute("type", info.EventHandlerType.FullName);
                
                events.AppendChild(element);
            }
            return events;
        }
        
        /// <summary>
        /// Public methods are always appended; the protected group follows only with
        /// IncludeProtected. Each group is its own methods element, told apart by the right
        /// attribute.
        /// </summary>
        protected void AppendMethods(Hashtable comments)
        {
            XmlElement methods;
            Hashtable members;
            
            XmlDocument doc = this.chief.OwnerDocument;
            
            #region Public
            members = GetPublicMethods();
            methods = Methods2Xml(members, comments);
            methods.SetAttribute("right", "Public");
            this.chief.AppendChild(methods);
            #endregion
            
            #region Protected
            if (this.options.IncludeProtected)
            {
                members = GetProtectedMethods();
                methods = Methods2Xml(members, comments);
                methods.SetAttribute("right", "Protected");
                this.chief.AppendChild(methods);
            }
            #endregion
        }
        protected void AppendConstructors(Hashtable comments)
        {
            XmlElement constructors;
            Hashtable members;
            
            XmlDocument doc = this.chief.OwnerDocument;

            #region Public
            // Only public constructors are gathered, and this element carries no right attribute.
            members = GetConstructors();
            constructors = Constructors2Xml(members, comments);
            this.chief.AppendChild(constructors);
            #endregion
        }
        
        protected void AppendProperties(Hashtable comments)
        {
            XmlElement properties;

            XmlDocument doc = this.chief.OwnerDocument;

            #region Public
            Hashtable members = GetPublicProperties();
            properties = Properties2Xml(members, comments);
            properties.SetAttribute("right", "Public");
            chief.AppendChild(properties);
            #endregion
            
            #region Protected
            if (this.options.IncludeProtected)
            {
                members = GetProtectedProperties();
                properties = Properties2Xml(members, comments);
                properties.SetAttribute("right", "Protected");
                this.chief.AppendChild(properties);
            }
            #endregion
        }

        protected void AppendFields(Hashtable comments)
        {
            XmlElement fields;

            // Any exception from either group is rethrown as FennoniaException, and chief may
            // already hold the public group by then.
            try
            {
                XmlDocument doc = this.chief.OwnerDocument;
                
                #region Public
                fields = Fields2Xml(GetPublicFields(), comments);
                fields.SetAttribute("right", "Public");
                chief.AppendChild(fields);
                #endregion
            
                #region Protected
                if (this.options.IncludeProtected)
                {
                    fields = Fields2Xml(GetProtectedFields(), comments);
                    fields.SetAttribute("right", "Protected");
                    this.chief.AppendChild(fields);
                }
                #endregion
            }
            catch (Exception e)
            {
                // The stack trace is folded into the message because FennoniaException receives only
                // text here, not the inner exception.
                throw new FennoniaException(this, e.Message + e.StackTrace);
            }
        }

        protected void AppendEvents(Hashtable comments)
        {
            XmlElement events;
            
            try
            {
                XmlDocument doc = this.chief.OwnerDocument;

                #region Public
                events = Events2Xml(GetPublicEvents(), comments);
                events.SetAttribute("right", "Public");
                chief.AppendChild(events);
                #endregion
            
                #region Protected
                if (this.options.IncludeProtected)
                {
                    events = Events2Xml(GetProtectedEvents(), comments);
                    // The non-public event group is labelled "Non-public" rather than "Protected",
                    // which matches its unfiltered contents.
                    events.SetAttribute("right", "Non-public");
                    chief.AppendChild(events);
                }
                #endregion
            }
            catch (Exception e)
            {
                throw new FennoniaException(this, e.Message + e.StackTrace);
            }
        }
        
        protected void AppendInterfaces(Hashtable crossTypes)
        {
            XmlElement iface = null;
            try
            {
                // GetInterfaces returns every interface the type implements, inherited ones
                // included, unlike the DeclaredOnly member lists.
                Type[] ifaces = type.GetInterfaces();
                XmlDocument doc = this.chief.OwnerDocument;
                XmlElement ifaces2Append = doc.CreateElement("interfaces");
                foreach (Type ifa in ifaces)
                {
                    iface = doc.CreateElement("member");
                    iface.SetAttribute("name", ifa.FullName);
                    // crossTypes is keyed by full type name; a hit marks the interface as
                    // linkable.
                    if (crossTypes.ContainsKey(ifa.FullName))
                        iface.SetAttribute("link", "link");

                    ifaces2Append.AppendChild(iface);
                }
                chief.AppendChild(ifaces2Append);
            }
            catch (Exception e)
            {
                // Only the message is kept here, without the stack trace that the field and event
                // wrappers add.
                throw new FennoniaException(this, e.Message);
            }
        }
        #endregion
        
        #region Properties
        /// <summary>
        /// Null until the subclass builds chief.
        /// </summary>
        public XmlElement Xml    
        {
            get { return chief; }
        }
        public Type Type
        {
            get { return type; }
        }
        
        protected static BindingFlags ProtectedFlags
        {
            get
            {
                // DeclaredOnly excludes inherited members. Instance and Static are both given
                // because reflection returns nothing when neither is set.
                return BindingFlags.DeclaredOnly | BindingFlags.Instance
                   | BindingFlags.Static | BindingFlags.NonPublic;
            }
        }
        protected static BindingFlags PublicFlags  
        {
            get
            {
                return BindingFlags.DeclaredOnly | BindingFlags.Instance
                   | BindingFlags.Static | BindingFlags.Public;
            }
        }
        #endregion
    }
}
