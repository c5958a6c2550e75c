using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Elementals
{
	#region XML

	#region XmlLoader
	/// <summary>
	/// Provides reading of DataObject from ordinary XML file format
	/// </summary>
	[PortInfo("Output","Readed data object (IDataObject)")]
	public class XmlLoader : Module
	{
		/// <summary>
		/// Always overwritten by the constructor, so it is never null; an empty name means no file
		/// is chosen.
		/// </summary>
		private string fileName;
		private ArrayList readedLibNames;
		/// <summary>
		/// Starts true, so the first Execute always parses the file, even with Reload false.
		/// </summary>
		bool paramsChanged=true;
		/// <summary>
		/// Cached object that Execute resends while nothing has changed.
		/// </summary>
		IDataObject data = null;
        bool reload = false;

		public XmlLoader()
			: base()
		{
			AddOutPort("Output",typeof(IDataObject));
			fileName = "";
		}

        [Description("Deterimines wether or not will the file be reparsed each time data are requested. Set to tru when some other program changes the xml data, " +
            "otherwise keep the false value to speed up the computation")]
        public bool Reload
        {
            get { return reload; }
            set { reload = value; }
        }

		[Editor(typeof(System.Windows.Forms.Design.FileNameEditor),typeof(System.Drawing.Design.UITypeEditor))]
		public string FileName
		{
			get {return fileName;}
			set
			{
				paramsChanged=true;
				fileName = value;
				// Cleared on every assignment, so library names from an earlier file never take
				// part in the type lookup for the new one.
				readedLibNames = new System.Collections.ArrayList();
				
				// With no file chosen, the output falls back to the generic DataObject type and
				// nothing is read.
				if (FileName=="")
				{
					RemoveOutPort("Output");
					AddOutPort("Output",typeof(DataObject));
				}
				else
				{
					try
					{
						// lets read FileName
						XmlTextReader reader = new XmlTextReader(FileName);
						// With no resolver, no external DTDs or entities are fetched while
						// parsing.
						reader.XmlResolver = null;
						// Only the first data element at depth 2, a child of the root, names the
						// output type; data elements nested deeper belong to embedded objects and
						// are ignored.
						int depth=0;
						string dataType = null;						
						while (reader.Read())
						{
							if (reader.NodeType==XmlNodeType.Element)
							{
								depth++;
								switch(reader.Name)
								{
									case "libraries":
										// The count attribute must be present and an integer;
										// otherwise int.Parse throws and this surfaces as an
										// FennoniaException below.
										int count = int.Parse(reader.GetAttribute("count"));
										int i=0;
										while(reader.Read() && i<count)
										{
											if (reader.NodeType==XmlNodeType.Element && reader.Name=="lib")
											{
												string libName = reader.ReadString().Trim();
												// Cuts the four characters of ".dll" that
												// WriteDataObjectXML appends, e.g. "Numerics.dll"
												// becomes "Numerics"; a name shorter than four
												// characters makes Substring throw.
												libName = libName.Substring(0, libName.Length-4); //do not include .dll extension in names. It is appended to the library name at runtime
												readedLibNames.Add(libName);
												i++;
											}
										}
										break;
									case "data":
                                        if (depth==2)
                                            if (dataType == null)
										        dataType = reader.GetAttribute("type");
										break;
								}
							}
							else if (reader.NodeType == XmlNodeType.EndElement)
							{
								depth--;
							}
						}
						reader.Close();
						
						// lets find the right data type
						if (dataType==null) throw new FennoniaException(this, "Corrupt XML file, data type name not found. Please check the saver used to create the XML, " +
                            "or changes made to the file.");
						Type outputType = Globals.FindType(readedLibNames,dataType);
						// The output port is rebuilt only when the found type differs from the
						// current one.
						if (outputType.FullName != GetOutPort("Output").PortType.FullName)
						{
							RemoveOutPort("Output");
							AddOutPort("Output",outputType);
						}
					}
					catch(Exception ex)
					{
						// Every failure goes to the debug output with the module name, then is
						// rethrown as an FennoniaException carrying only the message.
						System.Diagnostics.Debug.WriteLine("XmlLoader "+Name+":");
						System.Diagnostics.Debug.WriteLine(ex);
						throw new FennoniaException(this, ex.Message);
					}
				}
			}
		}
        

		/// <summary>
		/// Reparses when the file name changed, Reload is set or nothing has been loaded yet;
		/// otherwise it resends the cached object with true as the third SetOutput argument.
		/// </summary>
		public override void Execute()
		{
            // only loads when something was changed (params or the file changed)

			if (paramsChanged || reload || data==null)
			{
				try
				{
					// lets read FileName
					XmlTextReader reader = new XmlTextReader(FileName);
					reader.XmlResolver = null;
					string dataType = "";
					while (reader.Read())
					{
						if (reader.NodeType==XmlNodeType.Element && reader.Name=="data")
						{
							dataType = reader.GetAttribute("type");
							if (dataType!="")
							{
								data = XmlLoader.ReadFromDataElement(reader, readedLibNames, dataType);
								SetOutput("Output",data);
								// Cleared only after a successful read, so a failed load is
								// retried on the next Execute.
								paramsChanged=false;
							}
							else  throw new FennoniaException(this, "Data element found without a proper data type. Check the saver used to create the file, " +
                                "and the reader implementation.");
						}
					}
					reader.Close();
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("XmlLoader "+Name+":");
					System.Diagnostics.Debug.WriteLine(ex);
					throw new FennoniaException(this, ex.Message);
				}
			}
            else
            {
                SetOutput("Output", data, true);
            }

		}

		public override ModuleSetup InvokeSetup()
		{
			return new XmlLoaderSetup(this);
		}

		/// <summary>
		/// Static generic data parser.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="libNames"></param>
		/// <param name="dataTypeName">The type name derived from an attribute "type".</param>
		/// <returns>Readed data object of class derived from IDataObject.</returns>
		public static IDataObject ReadFromDataElement(XmlTextReader reader, System.Collections.ArrayList libNames, string dataTypeName)
		{
			// Needs at least one library name and a non-empty type name; otherwise it throws.
			if (libNames.Count>0 && dataTypeName!="")
			{
				Type t = Globals.FindType(libNames, dataTypeName);
			
				// Passing true lets types whose parameterless constructor is not public be
				// created.
				IDataObject o = (IDataObject)Activator.CreateInstance(t,true);
				if (typeof(DataObject).IsAssignableFrom(t))
				{
					// we must add used libraries to be able to use derived types inside
					foreach(string s in libNames)
						((DataObject)o).AddLibName(s);
				}

				// Runs after the library names are added, so ReadData can resolve nested types
				// through them.
				o.ReadData(reader);	
				return o;
			}
			else 
			{
				Debug.WriteLine("Bad data format in XML file.");
				throw new FennoniaException((Type)null,"Bad data format in XML file.");
			}
		}
	}
	#endregion

	#region XmlSaver
	/// <summary>
	/// Provides saving of DataObject into ordinary XML file format
	/// </summary>
	[PortInfo("Input", "Data to save")]
	public class XmlSaver:Module
	{
		private string fileName;
		/// <summary>
		/// Set only after a complete write; together with IsAllDataSame it lets Execute skip
		/// rewriting the file.
		/// </summary>
		private bool dataSaved = false;

		public XmlSaver():base()
		{
			AddInPort("Input",typeof(IDataObject));
			// Used until FileName is set or ReadConfig restores it.
			fileName = "Default_XmlSave.xml";

			// Output exists only while Input is connected, and it takes the type of the connected
			// source.
			PortConnected+=new PortConnectedEventHandler(XmlSaver_OnConnectEvent);
			PortDisconnected+=new PortDisconnectedEventHandler(XmlSaver_OnDisconnectEvent);
		}

		private void XmlSaver_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo)
		{
			if (portTo.Name == "Input")
			{
				RemoveOutPort("Output");
			}
		}

		private void XmlSaver_OnConnectEvent(object source, OutPort portFrom, InPort portTo)
		{
			if (portTo.Name == "Input")
			{
				AddOutPort("Output",portFrom.PortType);	
			}
		}

		[Editor(typeof(System.Windows.Forms.Design.FileNameEditor),typeof(System.Drawing.Design.UITypeEditor))]
		public string FileName
		{
			get {return fileName;}
			set {fileName = value; dataSaved = false;}
		}

		public override void Execute()
		{		
			// this should prevent saving data every time the module is executed, 
			// but only when data are consistent and we saved them successfully in the past
			if (IsAllDataSame() && dataSaved)
			{
				IDataObject dataObject = (IDataObject)GetInput("Input");
				SetOutput("Output",dataObject,true);	
				return;
			}
			else
			{
				// Opening is separated from writing so that a bad path gives its own "Cannot open
				// file" message.
				XmlTextWriter writer;
				try
				{
					// lets write file
					writer= new XmlTextWriter(FileName,System.Text.Encoding.Default);
				}
				catch(Exception )
				{
					throw new FennoniaException(this, "Cannot open file "+FileName+".");
				}

				try
				{
					IDataObject dataObject = (IDataObject)GetInput("Input");
					SetOutput("Output",dataObject);

					writer.Formatting = System.Xml.Formatting.Indented;
					writer.WriteStartDocument();	

					WriteDataObjectXML(writer,dataObject);
				
					writer.WriteEndDocument();					
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("XmlSaver "+Name+":");
					System.Diagnostics.Debug.WriteLine(ex);
					writer.WriteComment("Error ocured while writing XML data file!\r\n Exception message: "+ex.Message);
					throw new FennoniaException(this, ex.Message);
				}
				finally
				{
					// Flushes and closes the file whether or not the write succeeded.
					writer.Flush();		
					writer.Close();
				}

				// Not reached when writing throws, so the next Execute writes again.
				dataSaved = true;
				
			}

		}

		/// <summary>
		/// Static generic method for writing out a data object.
		/// Moreover it is used by other modules, which incorporate other data objects
		/// (e.g. Image2D that uses Image1D for storage), to store actual data.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="inputData"></param>
		public static void WriteDataObjectXML(XmlTextWriter writer,IDataObject inputData)
		{
			// Layout read back by XmlLoader: dataobject holds libraries (count attribute, one lib
			// per name, with ".dll" added), then data with the full type name and the object's own
			// content.
			writer.WriteStartElement("dataobject");

			writer.WriteStartElement("libraries");
			writer.WriteAttributeString("count",inputData.LibNames.Length.ToString());
			foreach(string libName in inputData.LibNames)
			{
				writer.WriteStartElement("lib");
				writer.WriteString(libName+".dll");
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteStartElement("data");
			writer.WriteAttributeString("type",inputData.GetType().FullName);
			inputData.WriteData(writer);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}


		public override void WriteConfig(XmlElement config)
		{
			// Only the file name is stored, as the element's inner text.
			config.InnerText = FileName;
		}

		public override void ReadConfig(XmlElement config)
		{
			FileName=config.InnerText;
		}

        public override ModuleSetup InvokeSetup()
        {
            return new XmlSaverSetup(this);
        }
    }
#endregion
    #endregion

	/// <summary>
	/// Forwards Input 0 or Input 1 to Output. A linked Control port overrides the Control property
	/// on each Execute.
	/// </summary>
	class GenericJunction : Module
	{
        public int Control
        {
            get { return control; }
            set { control = value; }
        }
		int control = 0;
		InPort p0, p1;
		OutPort o;

		public GenericJunction()
			: base()
		{
			AddInPort("Input 0", typeof(IDataObject),true,false);
			AddInPort("Input 1", typeof(IDataObject),true,false);
			AddInPort("Control", typeof(Integer),false,true);
			p0 = GetInPort("Input 0");
			p1 = GetInPort("Input 1");
			
			PortConnected+=new PortConnectedEventHandler(GenericJunction_PortConnecting);
			PortDisconnected+=new PortDisconnectedEventHandler(GenericJunction_PortDisconnecting);
		}

		private void GenericJunction_PortDisconnecting(object source, OutPort portFrom, InPort portTo)
		{
			if (portTo == p0)
			{
				if (p1.Link == null)
				{
					RemoveOutPort("Output");
					o = null;
					p1.PortType = typeof(IDataObject);
					p0.PortType = typeof(IDataObject);
				}
			}
			if (portTo == p1)
			{
				if (p0.Link == null)
				{
					RemoveOutPort("Output");
					o = null;
					p1.PortType = typeof(IDataObject);
					p0.PortType = typeof(IDataObject);
				}
			}
		}

		private void GenericJunction_PortConnecting(object source, OutPort portFrom, InPort portTo)
		{
			// Only the data inputs set the types; the Control port is an Integer of its own.
			if (portTo != p0 && portTo != p1)
				return;
			if (o == null)
			{
				AddOutPort("Output", portFrom.PortType);
				o = GetOutPort("Output");
			}
			// Both data inputs take the type of the latest connected source; Output keeps the type
			// it was created with.
			p0.PortType = portFrom.PortType;
			p1.PortType = portFrom.PortType;
		}


		public override void Execute()
		{
			if (GetInPort("Control").Link != null)
			{
				Integer ss = (Integer)GetInput("Control");
				control = ss.Value;
			}
			// Zero selects Input 0; any other value, negative included, selects Input 1.
			if (control == 0)
			{
				UpdateInput("Input 0");
				SetOutput("Output", GetInput("Input 0"), IsDataSame("Input 0"));
			}
			else
			{
				UpdateInput("Input 1");
				SetOutput("Output", GetInput("Input 1"), IsDataSame("Input 1"));
			}
		}
	}
}
