/*
 * Splits the member entries of a .NET XML documentation file for one type into four tables,
 * methods (M:), properties (P:), fields (F:) and events (E:), each keyed by the entry's name
 * attribute. Each entry is deep-imported into the target document, so the stored nodes belong to
 * it and can be appended there. All the work happens in the constructor, and the read-only
 * properties then expose the tables.
 */
using System;
using System.Xml;
using System.Collections;

namespace Jaldefen.Fennonia.MMDocCore
{
	public class XmlComments
	{
		protected Hashtable methods = new Hashtable();
		protected Hashtable properties = new Hashtable();
		protected Hashtable fields = new Hashtable();
		protected Hashtable events = new Hashtable();


		public XmlComments(Type type, XmlDocument sourceDoc, XmlDocument targetDoc)
		{
			this.ReadComments(type,sourceDoc,targetDoc);
		}

		
		protected void ReadComments(Type type, XmlDocument sourceDoc, XmlDocument chiefdoc)
		{
			//get root element and find members
			XmlNode root = sourceDoc.DocumentElement.SelectSingleNode( "members" );
			XmlElement elem; 
			String identifier;
			// The trailing dot keeps other types whose full name starts with this one, e.g.
			// "Ns.TypeEx" for "Ns.Type", from matching; nested types use a dot instead of a plus.
			String memberPrefix = type.FullName.Replace('+', '.') + ".";
			// Members of types nested in this one also start with these prefixes, so they are
			// collected here too.
			String typname_prefix = "P:" + memberPrefix;
			String funname_prefix = "M:" + memberPrefix;
			String fldname_prefix = "F:" + memberPrefix;
			String evtname_prefix = "E:" + memberPrefix;

			foreach(XmlNode node in root.ChildNodes) //each member
			{
				if( node is XmlElement )
				{
					elem = (XmlElement)node;
					identifier = elem.GetAttribute("name");
					// Hashtable.Add throws on a duplicate name. Entries of other kinds, such as T:
					// for the type itself, are skipped.
					if(identifier.StartsWith(funname_prefix))
						methods.Add(identifier,chiefdoc.ImportNode((XmlNode)elem, true));
					else if(identifier.StartsWith(typname_prefix))
						properties.Add(identifier,chiefdoc.ImportNode((XmlNode)elem, true));
					else if(identifier.StartsWith(fldname_prefix))
						fields.Add(identifier,chiefdoc.ImportNode((XmlNode)elem, true));
					else if(identifier.StartsWith(evtname_prefix))
						events.Add(identifier,chiefdoc.ImportNode((XmlNode)elem, true));
				}
			}
		}

		public Hashtable Methods {get { return methods; }}
		public Hashtable Properties { get { return properties; }}
		public Hashtable Fields { get { return fields; }}
		public Hashtable Events { get { return events; }}

	}
}
