/*
 * Turns reflected methods and constructors into documentation data: a signature string used as an
 * identifier, and XML nodes that describe the member and its parameters. The constructor builds
 * the generic suffix and the parameter list once, and the Identifier, Name and XML methods read
 * them later. AppendMethodBaseInfo is the entry point for writing XML. The two subclasses add the
 * return type and static flag for methods, and swap in "#ctor" and the type name for constructors.
 */
using System;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Reflection;

namespace Jaldefen.Fennonia.MMDocCore
{

	/// <summary>
	/// Custom wrapper class around the .NET <see cref="MethodBase"/>.
    /// </summary>
	public abstract class CustomMethodBase
	{
		protected MethodBase member;
		/// <summary>
		/// Both stay null for a non-generic method or one with no parameters. When concatenated
		/// they then add nothing to a string.
		/// </summary>
		protected string parameters = null;
		protected string genericString = null;

		public CustomMethodBase(MethodBase member)
		{
			this.member = member;
	
			// For Swap<T,U> this builds "<T,U>". The trailing comma is trimmed before ">" is
			// added.
			if (member.IsGenericMethod)
			{
				StringBuilder sb = new StringBuilder();
				Type[] GenericTypeParams = member.GetGenericArguments();
				sb.Append("<");
				foreach (Type GenericType in GenericTypeParams)
					sb.Append(GenericType.Name + ",");

				sb.Remove(sb.Length - 1, 1);
				sb.Append(">");
				genericString = sb.ToString();
			}

			// Runs after genericString is set, though SetParameters only reads member.
			SetParameters();
		}

		/// <summary>
		/// Gets and sets parameters.
		/// </summary>
		private void SetParameters()
		{
			StringBuilder sb = new StringBuilder();
			if (!member.IsGenericMethod)
			{
				ParameterInfo[] parameterInfos = member.GetParameters();
				if (parameterInfos.Length > 0)
				{
					sb.Append('(');
					foreach (ParameterInfo pi in parameterInfos)
						sb.Append((pi.ParameterType.FullName ?? pi.ParameterType.ToString()).Replace('&', '@') + ",");

					sb.Remove(sb.Length - 1, 1);
					sb.Append(")");
					parameters = sb.ToString();
				}
				else
					parameters = null;
			}
			else
			{
				// member is generic method

				Type[] GenericTypeParams = member.GetGenericArguments();
				ParameterInfo[] parameterInfos = member.GetParameters();
				if (parameterInfos.Length > 0)
				{
					sb.Append('(');
					foreach (ParameterInfo pi in parameterInfos)
					{
						// A null FullName means the type involves the method's own generic
						// parameters, such as T or List<T>. Those get a "{``n}" form instead.
						if (pi.ParameterType.FullName != null)
							sb.Append(pi.ParameterType.FullName.Replace('&', '@') + ",");
						else
							sb.Append(GetGenericParaIdentifier(GenericTypeParams, pi) + ",");
					}

					sb.Remove(sb.Length - 1, 1);
					sb.Append(")");
					parameters = sb.ToString();
				}
				else
					parameters = null;
			}
		}

		/// <summary>
		/// Returns a Formatter for parameter from a generic method or class.
		/// </summary>
		/// <param name="genericAgrs">Array of generic type arguments in a generic method or class.</param>
		/// <param name="pi">ParameterInfo from parameters of generic method or class.</param>
		/// <returns></returns>
		private string GetGenericParaIdentifier(Type[] genericAgrs, ParameterInfo pi)
		{
			string signature = pi.ToString();

			// For List`1 this is the backtick position. A plain generic parameter such as T has no
			// backtick, so an empty string is returned for it.
			int numGenericArgs = pi.ParameterType.Name.IndexOf('`');
			if (numGenericArgs < 0)
				return string.Empty;

			int TypesUsed = Convert.ToInt32(pi.ParameterType.Name.Substring(numGenericArgs + 1));

			// Slides a window of TypesUsed arguments across the method's generic arguments. For
			// M<T,U>(List<U> x), pi.ToString() is "System.Collections.Generic.List`1[U] x". Window
			// 0 gives "[T]" and does not match. Window 1 gives "[U]" and returns
			// "System.Collections.Generic.List{``1}".
			for (int genericTypeUsed = 0; genericTypeUsed < genericAgrs.Length; genericTypeUsed++)
			{
				StringBuilder sb = new StringBuilder();
				StringBuilder sbUsedGenericTypes = new StringBuilder();
				for (int i = 0; i < TypesUsed && genericTypeUsed + i < genericAgrs.Length; i++)
				{
					sb.Append(genericAgrs[genericTypeUsed + i] + ",");
					sbUsedGenericTypes.Append("``" + (genericTypeUsed + i) + ",");
				}

				sb.Remove(sb.Length - 1, 1);
				sbUsedGenericTypes.Remove(sbUsedGenericTypes.Length - 1, 1);

				if (signature.Contains("[" + sb.ToString() + "]"))
				{
					return pi.ParameterType.Namespace + "." +
						pi.ParameterType.Name.Substring(0, pi.ParameterType.Name.IndexOf('`')) +
						"{" + sbUsedGenericTypes + "}";
				}
			}

			return string.Empty; 
		}

		/// <summary>
		/// Converts ParameterInfo to string repres
		/// </summary>
		/// <param name="para"></param>
		/// <returns></returns>
		private string ParaToString(ParameterInfo para) 
		{
			string s = string.Empty;

			if (para.ParameterType.IsByRef) 
				s += para.IsOut ? "out " : "ref ";

			if (para.GetCustomAttributes(typeof(ParamArrayAttribute),false).Length > 0) 
				s += "params ";

			s += para.ParameterType.FullName;

			if (para.IsOptional && para.DefaultValue != null) 
				s += "=" + para.DefaultValue.ToString();

			return s;
		}

		internal virtual void AppendMethodBaseInfo(XmlElement elem) 
		{
			XmlDocument doc = elem.OwnerDocument;

			XmlElement xmldt = doc.CreateElement("mi");
			xmldt.InnerText = DeclaringType;
			xmldt.SetAttribute("name", "dt");
			elem.AppendChild(xmldt);
			// short name of the member
			XmlElement xmln = doc.CreateElement("mi");
			xmln.InnerText = Name;
			xmln.SetAttribute("name", "n");
			elem.AppendChild(xmln);
			// name for metadata search
			elem.SetAttribute("name", Identifier);
			elem.SetAttribute("shortname", Name);

			if (member.IsGenericMethod)
			{
				StringBuilder sbGenericTypes = new StringBuilder();
				Type[] GenericTypeParams = member.GetGenericArguments();
				foreach (Type Generic in GenericTypeParams)
				{
					// Only generic parameters that have constraints are listed, and only their
					// first constraint is shown, e.g. "T : System.IComparable".
					Type[] constraints = Generic.GetGenericParameterConstraints();
					if (constraints.Length > 0)
						sbGenericTypes.Append(Generic.Name + " : " + Generic.GetGenericParameterConstraints()[0] + ",");
				}
				if (sbGenericTypes.Length > 0)
					sbGenericTypes.Remove(sbGenericTypes.Length - 1, 1);
				elem.SetAttribute("genericTypes", sbGenericTypes.ToString());
			}

			if (member.IsAbstract)
				elem.SetAttribute("abstract", "abstract");
			if (member.IsFinal)
				elem.SetAttribute("final", "final");
			if (member.IsVirtual)
				elem.SetAttribute("virtual", "virtual");

			// The parameters element is always appended, even when it is empty.
			elem.AppendChild(XmlParameters(doc));
		}

		private XmlElement XmlParameters(XmlDocument doc) 
		{
			XmlElement xmlparas;
			ParameterInfo[] parameters = member.GetParameters();

			xmlparas = doc.CreateElement("parameters");
			if (parameters.Length > 0) 
			{
				for(int i=0; i<parameters.Length; i++) 
					xmlparas.AppendChild(XmlParameter(doc, parameters[i]));
			}

			return xmlparas;
		}

		private XmlElement XmlParameter(XmlDocument doc, ParameterInfo para) 
		{
			XmlElement xmlpara;
			string modifier = string.Empty;
			Boolean paramArrayVal = false;
			Boolean defaultVal = false;
			string defaultValue = string.Empty;

			if (para.ParameterType.IsByRef) 
				modifier = para.IsOut ? "out" : "ref";
			if (para.GetCustomAttributes(typeof(ParamArrayAttribute),false).Length > 0) 
				paramArrayVal = true;
			// The default value is recorded only when the parameter is optional and its default is
			// non-null.
			if (para.IsOptional && para.DefaultValue != null) 
			{
				defaultVal = true;
				defaultValue = para.DefaultValue.ToString();
			}
			xmlpara = doc.CreateElement("parameter");
			xmlpara.SetAttribute("name", para.Name);
			if (para.ParameterType.FullName != null)
				xmlpara.SetAttribute("type", para.ParameterType.FullName);
			else
			{
				// use simple type name including namespace (including generic type parameter) if full name is generic type
				xmlpara.SetAttribute("type", para.ParameterType.Namespace + "." +
					para.ParameterType.UnderlyingSystemType.Name + genericString);
			}
			if (modifier != string.Empty) 
				xmlpara.SetAttribute("modifier", modifier);
			if (paramArrayVal) 
				xmlpara.SetAttribute("params", "params");
			if (defaultVal) 
			{
				xmlpara.SetAttribute("optional", "optional");
				xmlpara.SetAttribute("defaultValue", defaultValue);
			}

			return xmlpara;
		}

		protected string Parameters 
		{
			get 
			{
				if (parameters == null) 
				{
					// A method without parameters still gets "()". The terminating ';' is added in
					// both branches.
					return "();";
				} 
				else 
				{
					return parameters + ";";
				}
			}
		}

		internal virtual string Identifier
		{
			get
			{
				if (!member.IsGenericMethod)
					return member.DeclaringType + "." + member.Name + parameters;
				else
					return member.DeclaringType + "." + member.Name + "``" + member.GetGenericArguments().Length + parameters;
			}
		}

		internal virtual string Name
		{
			get
			{
				if (!member.IsGenericMethod)
					return member.Name;
				else
					return member.Name + genericString;
			}
		}

		protected string DeclaringType 
		{
			get 
			{
				return member.DeclaringType.FullName;
			}
		}
	}

	public class CustomMethodInfo:CustomMethodBase
	{
		public CustomMethodInfo(MethodInfo member)
			: base(member)
		{
		}

		internal override void AppendMethodBaseInfo(XmlElement elem) 
		{
			base.AppendMethodBaseInfo(elem);
			XmlDocument doc = elem.OwnerDocument;

			elem.SetAttribute("returns", ReturnType);
			if (member.IsStatic)
				elem.SetAttribute("static", "static");
		}

		internal string ReturnType 
		{
			get 
			{
				// Full name of the return type, e.g. "System.Void" for a method with no result.
				return ((MethodInfo)member).ReturnType.FullName;
			}
		}
	}

	public class CustomConstructorInfo:CustomMethodBase
	{
		public CustomConstructorInfo(ConstructorInfo member)
			: base(member)
		{
		}

		private const string XML_CONSTRUCTOR_NAME = "#ctor";

		internal override string Identifier
		{
			get
			{
				// Constructors use "#ctor" in place of a name, e.g. "Ns.Foo.#ctor(System.String)".
				return member.DeclaringType + "." + XML_CONSTRUCTOR_NAME + parameters;
			}
		}

		internal override string Name
		{
			get
			{
				// A constructor's display name is its declaring type's short name.
				return member.DeclaringType.Name;
			}
		}
	}
}
