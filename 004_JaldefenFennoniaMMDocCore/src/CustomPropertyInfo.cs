using System;
using System.Reflection;
using System.Xml;
using System.Text;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// A PropertyInfo wrapper. The standard framework/system PropertyInfo becomes
	/// useless when we want to initilize a class that is not in the AppDomain.
	/// We must create a local CustomPropertyInfo, then we can get values of a
	/// specified type property/method.
	/// </summary>
	public class CustomPropertyInfo
	{
		//this class is wrapping framework class for original purpose...
		protected PropertyInfo member;
		protected String parameters = null;

		/// <summary>
		/// Index parameters are resolved once here, so Identifier stays fixed for the wrapper's
		/// lifetime.
		/// </summary>
		public CustomPropertyInfo(PropertyInfo member)
		{
			this.member = member;
			SetParameters();
		}

		/// <summary>
		/// For an indexer this gives the declaring type, a dot, the name and the parameter list,
		/// e.g. "Ns.List.Item(System.Int32)"; for other properties there is no suffix.
		/// </summary>
		internal virtual String Identifier
		{
			get{return member.DeclaringType + "." + member.Name + parameters;}
		}

		private void SetParameters()
		{
			StringBuilder builder = new StringBuilder();
			ParameterInfo []prms = member.GetIndexParameters();
			if( prms.Length > 0)
			{
				builder.Append('(');
				foreach(ParameterInfo pm in prms) //foreach parameter
				{
					builder.Append(pm.ParameterType.FullName + ",");
				}
				// Drops the trailing comma, leaving "(System.Int32,System.String)" for two
				// parameters.
				builder.Remove( builder.Length-1,1);
				builder.Append(")");
				parameters = builder.ToString();
			}
			else
				parameters = null;
		}
			


		internal void AppendPropertyInfo(XmlElement elem)
		{
			elem.SetAttribute("name",Identifier);
			elem.SetAttribute("shortname",member.Name);
			elem.SetAttribute("returns",member.PropertyType.FullName);
			MethodInfo getmethod, setmethod;
			// Passing true also finds non-public accessors, so private getters and setters are
			// reported.
			if( (getmethod = member.GetGetMethod(true)) != null )
				elem.SetAttribute("get","get");
			if( (setmethod = member.GetSetMethod(true)) != null )
				elem.SetAttribute("set","set");

			// When both accessors exist, the modifier flags are taken from the setter.
			if( setmethod!=null ) getmethod = setmethod;
			if( getmethod != null )
			{
				if( getmethod.IsStatic )
					elem.SetAttribute("static","static");
				if( getmethod.IsAbstract )
					elem.SetAttribute("abstract","abstract");
				if( getmethod.IsFinal )
					elem.SetAttribute("final","final");
				if( getmethod.IsVirtual )
					elem.SetAttribute("virtual","virtual");
			}		
			
		}

	}
}
