using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace Jaldefen.Fennonia.Core
{
  /// <remarks>
  /// Abstract class for FENNONIA modules. Every FENNONIA module must inherit from
  /// this class.
  /// </remarks>
  public abstract class Module
  {
    private bool alluserSettingsSame = false;
    private bool isAllUserSettingsSame;
    /// <remarks>
    /// Array of lists of module permutations of port linking.
    /// </remarks>
    protected List<int>[] portPermutations = new List<int>[4];

    private SortedList inPorts = new SortedList(5);
    private SortedList outPorts = new SortedList(5);
    internal string name = "undefined";
    internal int hlp = 0;


    private ModuleType procObjType = ModuleType.Sink;

    public readonly bool isDealyModule = false;
    public readonly bool isGroup = false;

    internal ModuleGroup parentGroup = null;

    protected Point position = new Point(0, 0);
    protected Point setupPosition = Point.Empty;
    protected Size guifiedSetupSize = Size.Empty;

    private bool updated;
    internal bool postUpdated;

    private Dictionary<string, object> userSettings = new Dictionary<string, object>(127);

    private ModuleState state = ModuleState.Waiting;

    private ModuleMap moduleMap;
    internal int mapLvl = 0;


    private int orientation = 0;

    internal bool isInGroup = false;

    #region Constructors

    /// <remarks>
    /// Creates new instance of Module class. BaseModule constructor must be called from
    /// constructors of derived ones! Input and output ports cannot be defined here.
    /// </remarks>
    public Module()
    {
      // Subscribing here makes every AddInPort, AddOutPort and RemoveInPort that raises
      // PortsChanged recompute the module type. Derived constructors add their ports only after
      // this runs.
      PortsChanged += new PortsChangedEventHandler(SetModuleType);
      // These compare exact types, so a class derived from DelayModule or ModuleGroup gets false.
      // AddForeignPort therefore accepts only a plain ModuleGroup.
      isDealyModule = this.GetType() == typeof(DelayModule);
      isGroup = this.GetType() == typeof(ModuleGroup);

      //progress info
      Stage = 0;
      StageCount = 1;
      StageDescription = String.Empty;
    }

    #endregion

    public abstract void Execute();

    #region Abort

    public void AbortExecute(Boolean abortImmediately)
    {
      // This only raises ModuleExecutionAborted; stopping any work is left to its handlers and to
      // overrides.
      OnModuleExecutionAborted(abortImmediately);
    }

    #endregion

    #region Get IO Objects

    protected IDataObject GetInput(String name)
    {
      // The order of checks matters. An unlinked optional port yields null, an unlinked required
      // port throws, and a linked port whose data is still null throws whatever its Required flag
      // says.
      if (GetInPort(name).Link == null)
      {
        if (GetInPort(name).Required)
          throw new FennoniaException(this, "Link to input module is null. Cannot get input data from input port "+name+" of module "+this.name+".");
        else
          return null;
      }
      if (GetInPort(name).Link.Data == null)
        throw new FennoniaException(this, "Input data couldn't be accessed, because they are not ready. Cannot get input data from input port " + name + " of module " + this.name + ".");

      InPort inPort = GetInPort(name);

      IDataObject dataObject = inPort.Link.Data;

      // These three checks all accept the object unchanged. IsAssignableFrom also covers the first
      // two and adds interface port types.
      if (dataObject.GetType().Equals(inPort.PortType)) return dataObject;

      if (dataObject.GetType().IsSubclassOf(inPort.PortType)) return dataObject;

      if (inPort.PortType.IsAssignableFrom(dataObject.GetType())) return dataObject;


      MethodInfo[] methods = dataObject.GetType().GetMethods(BindingFlags.Static | BindingFlags.Public);
      for (int i = 0; i < methods.Length; i++)
      {
        if (methods[i].Name != "op_Implicit") continue;
        if (methods[i].ReturnType.Equals(inPort.PortType))
        {
          dataObject = (IDataObject) methods[i].Invoke(null, new object[] {dataObject});
          return dataObject;
        }
      }

      methods = inPort.PortType.GetMethods(BindingFlags.Static | BindingFlags.Public);
      for (int i = 0; i < methods.Length; i++)
      {
        if (methods[i].Name != "op_Implicit") continue;
        // This second search runs on the port type and needs an implicit operator whose single
        // parameter is exactly the data's runtime type.
        if (methods[i].GetParameters()[0].ParameterType.Equals(dataObject.GetType()))
        {
          dataObject = (IDataObject)methods[i].Invoke(null, new object[] { dataObject });
          return dataObject;
        }
      }



      // Reached when no direct assignment and no implicit operator fits, so callers can get null
      // even from a required port that has a link.
      return null;
    }

    #endregion

    #region Module Info

    public bool ContainsInPort(String portID)
    {
      return inPorts.ContainsKey(portID);
    }

    public bool ContainsOutPort(String portID)
    {
      return outPorts.ContainsKey(portID);
    }

    public bool ContainsInPort(InPort port)
    {
      return inPorts.ContainsValue(port);
    }

    public bool ContainsOutPort(OutPort port)
    {
      return outPorts.ContainsValue(port);
    }

    [Browsable(false)]
    public ModuleState State
    {
      get
      {
        return state;
      }
      internal set
      {
        // The event fires on every assignment, even when the state does not change.
        state = value;
        OnStateChanged(state);
      }
    }

    #endregion

    public virtual ModuleSetup InvokeSetup()
    {
      return new GuifiedModuleSetup(this);
    }

    public override String ToString()
    {
      // The base string is the runtime type's full name, so the result reads like
      // "Namespace.Type[name]".
      return base.ToString() + "[" + Name + "]";
    }

    /// <summary>
    /// Foreign ports are stored under the caller's key. A key already in use makes SortedList.Add
    /// throw, and the port's groupOwner has already been set by then.
    /// </summary>
    internal void AddForeignPort(string tmpName, Port port)
    {

      if (!isGroup)
        throw new FennoniaException(this, "Only ModuleGroup can have foreign port.");

      port.groupOwner = this as ModuleGroup;

      if (port is InPort) inPorts.Add(tmpName, port as InPort);
      if (port is OutPort) outPorts.Add(tmpName, port as OutPort);
      
    }

    #region Properties

    [Browsable(false)]
    public ICollection InPorts { get { return inPorts.Values; } }
    [Browsable(false)]
    public ICollection InPortIDs { get { return inPorts.Keys; } }
    [Browsable(false)]
    public ICollection OutPorts { get { return outPorts.Values; } }
    [Browsable(false)]
    public ICollection OutPortIDs { get { return outPorts.Keys; } }

    [Browsable(false)]
    public int Orientation
    {
      get { return orientation; }
      set { orientation = value; }
    }

    [Browsable(false)]
    public Point SetupPosition
    {
      get { return setupPosition; }
      set { setupPosition = value; }
    }
    [Browsable(false)]
    public Size GuifiedSetupSize
    {
      get { return guifiedSetupSize; }
      set { guifiedSetupSize = value; }
    }

    [Description("Name of the module")]
    [Browsable(false)]
    public string Name { get { return name; } }

    internal ModuleMap ModuleMap
    {
      get { return moduleMap; }
      set { moduleMap = value; }
    }

    [Browsable(false)]
    public bool IsInGroup
    {
      get
      {
        return isInGroup;
      }
    }

    [Browsable(false)]
    public string GetInternalPortID(Port port)
    {
      // Ports are matched by reference. A port not owned by this module, or neither an InPort nor
      // an OutPort, yields "unknown".
      string ret = "unknown";

      if (port is InPort)
      {
        foreach (string id in InPortIDs)
        {
          if (port == GetInPort(id))
          {
            ret = id;
            break;
          }
        }
      }

      if (port is OutPort)
      {
        foreach (string id in OutPortIDs)
        {
          if (port == GetOutPort(id))
          {
            ret = id;
            break;
          }
        }
      }

      return ret;
    }

    #endregion

    #region Methods to handle log file

    /// <remarks>
    /// Writes collected information to log file.
    /// </remarks>
    /// <param name="identifier">Identifies the written information.</param>
    /// <param name="item">The information.</param>
    protected void WriteLog(String identifier, Object item)
    {
      Globals.experimentLog.WriteLog(this, identifier, item);
    }

    #endregion

    #region Module IO Setup

    /// <remarks>
    /// Serializes the module configuration to Xml element passed as argument.
    /// </remarks>
    /// <param name="config">The Xml element.</param>
    public virtual void WriteConfig(XmlElement config)
    {
      XmlElement properties = config.OwnerDocument.CreateElement("Properties");
      config.AppendChild(properties);

      Type thisType = this.GetType();
      PropertyInfo[] props = thisType.GetProperties();

      StringBuilder sb = new StringBuilder(256);
      XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
      xmlWriterSettings.Encoding = Encoding.Unicode;
      xmlWriterSettings.Indent = false;
      xmlWriterSettings.NewLineHandling = NewLineHandling.None;
      xmlWriterSettings.OmitXmlDeclaration = true;

      XmlSerializerNamespaces emptyNamespaces = new XmlSerializerNamespaces();

      foreach (PropertyInfo propInfo in props)
      {
        bool isBrowsable = true;
        // Only properties that can be both read and written and are not marked Browsable(false)
        // are saved. ReadConfig and CheckAllUserSettings use the same filter.
        if (propInfo.CanRead && propInfo.CanWrite)
        {
          foreach (BrowsableAttribute b in propInfo.GetCustomAttributes(typeof(BrowsableAttribute), false))
          {
            if (!b.Browsable) isBrowsable = false;
          };

          if (isBrowsable)
          {
            object value = propInfo.GetValue(this, null);
            Type t = propInfo.PropertyType;

            XmlElement node = config.OwnerDocument.CreateElement(propInfo.Name);
            properties.AppendChild(node);

            XmlAttribute attr;
            attr = config.OwnerDocument.CreateAttribute("type");
            // The type name is written so that ReadConfig can reject values whose property type
            // has changed since they were saved.
            attr.Value = t.ToString();
            node.Attributes.Append(attr);

            if (t == typeof(Boolean))
              node.InnerText = XmlConvert.ToString((Boolean)value);
            else if (t == typeof(Int16))
              node.InnerText = XmlConvert.ToString((Int16)value);
            else if (t == typeof(Int32))
              node.InnerText = XmlConvert.ToString((Int32)value);
            else if (t == typeof(Int64))
              node.InnerText = XmlConvert.ToString((Int64)value);
            else if (t == typeof(UInt16))
              node.InnerText = XmlConvert.ToString((UInt16)value);
            else if (t == typeof(UInt32))
              node.InnerText = XmlConvert.ToString((UInt32)value);
            else if (t == typeof(UInt64))
              node.InnerText = XmlConvert.ToString((UInt64)value);
            else if (t == typeof(Single))
              node.InnerText = XmlConvert.ToString((Single)value);
            else if (t == typeof(Double))
              node.InnerText = XmlConvert.ToString((Double)value);
            else if (t == typeof(Decimal))
              node.InnerText = XmlConvert.ToString((Decimal)value);
            else if (t == typeof(String))
              node.InnerText = XmlConvert.EncodeName((String)value);
            else if (t == typeof(Color))
            {
              // Only the RGB channels are written, so alpha is lost on the round trip.
              Color color = (Color)value;
              node.InnerText = color.R + "," + color.G + "," + color.B;
            }
            else if (t.BaseType == typeof(Enum))
              node.InnerText = XmlConvert.EncodeName(value.ToString());
            else
            {
              // The builder is reused for each property, so it must be cleared first. The settings
              // omit the XML declaration because the result is placed inside an element through
              // InnerXml.
              sb.Length = 0;
              XmlWriter writer = XmlWriter.Create(sb, xmlWriterSettings);
              writer.WriteStartDocument();
              XmlSerializer ser = new XmlSerializer(t);
              ser.Serialize(writer, value, emptyNamespaces);
              writer.WriteEndDocument();
              writer.Close();
              node.InnerXml = sb.ToString();
            }
          }
        }
      }
    }

    /// <remarks>
    /// Reconfigures the module using XML element passed as an argument.
    /// </remarks>
    /// <param name="config">XML element serialized by WriteConfig method.</param>
    public virtual void ReadConfig(XmlElement config)
    {
      Type thisType = this.GetType();
      XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
      xmlReaderSettings.IgnoreWhitespace = true;
      xmlReaderSettings.IgnoreComments = true;
      xmlReaderSettings.IgnoreProcessingInstructions = true;

      // Only the first Properties element is read. GetElementsByTagName searches all descendants,
      // not just direct children.
      XmlNodeList properties = config.GetElementsByTagName("Properties");
      if (properties.Count == 0) return;
      XmlNode props = properties[0];
      foreach (XmlNode node in props.ChildNodes)
      {
        XmlAttributeCollection attributes = node.Attributes;
        string type = "";
        string name = node.Name;
        foreach (XmlAttribute attribute in attributes)
        {
          if (attribute.Name == "type") type = attribute.Value;
        }

        // Properties are matched by element name. Elements with no matching public property on
        // this type are ignored.
        PropertyInfo propInfo = thisType.GetProperty(name);

        if (propInfo != null)
        {
          // A saved value is used only if its type attribute still matches the property's type, so
          // changing a property's type discards the stored setting. Both FullName and ToString are
          // compared because they differ for generic types.
          if (propInfo.PropertyType.FullName != type && propInfo.PropertyType.ToString() != type)
            continue;

          Type t = propInfo.PropertyType;
          object value = null;
          string valueString = node.InnerText;
          try
          {
            if (t == typeof(Boolean))
              value = XmlConvert.ToBoolean(valueString);
            else if (t == typeof(Int16))
              value = XmlConvert.ToInt16(valueString);
            else if (t == typeof(Int32))
              value = XmlConvert.ToInt32(valueString);
            else if (t == typeof(Int64))
              value = XmlConvert.ToInt64(valueString);
            else if (t == typeof(UInt16))
              value = XmlConvert.ToUInt16(valueString);
            else if (t == typeof(UInt32))
              value = XmlConvert.ToUInt32(valueString);
            else if (t == typeof(UInt64))
              value = XmlConvert.ToUInt64(valueString);
            else if (t == typeof(Single))
              value = XmlConvert.ToSingle(valueString);
            else if (t == typeof(Double))
              value = XmlConvert.ToDouble(valueString);
            else if (t == typeof(Decimal))
              value = XmlConvert.ToDecimal(valueString);
            else if (t == typeof(String))
              value = XmlConvert.DecodeName(valueString);
            else if (t == typeof(Color))
            {
              // Colors are stored as "R,G,B" with no alpha, so FromArgb(r, g, b) restores them as
              // fully opaque. For example, "128,0,255" becomes an opaque color with R=128, G=0,
              // B=255.
              string[] args = valueString.Split(new char[] {','});
              byte r = byte.Parse(args[0]);
              byte g = byte.Parse(args[1]);
              byte b = byte.Parse(args[2]);
              value = Color.FromArgb(r, g, b);
            }
            else if (t.BaseType == typeof(Enum))
            {
              valueString = XmlConvert.DecodeName(valueString);
              try
              {
                value = Enum.Parse(t, valueString);
              }
              catch (ArgumentException)
              {
                // An enum name that no longer exists, or a payload the serializer rejects, skips
                // this property and keeps its current value.
                continue;
              }
            }
            else
            {
              XmlReader xr = XmlReader.Create(new StringReader(node.InnerXml), xmlReaderSettings);
              XmlSerializer ser = new XmlSerializer(t);
              try
              {
                value = ser.Deserialize(xr);
              }
              catch (InvalidOperationException)
              {
                continue;
              }
              xr.Close();
            }
            propInfo.SetValue(this, value, null);
          }
          catch (FormatException)
          {
            // can be ignored
          }
          catch (System.OverflowException)
          {
            // can be ignored
          }
          catch (Exception)
          {
            // can be ignored
          }

        }

      }

    }
    #endregion

    #region Methods to change ports

    #region Change input ports

    /// <remarks>
    /// Removes input port. Is not possible to do when the owner
    /// module is in running state.
    /// </remarks>
    /// <param name="portName">The input port identification.</param>
    public void RemoveInPort(String portName)
    {
      RemoveInPort(portName, true);
    }

    /// <remarks>
    /// Removes input port. Is not possible to do when the owner
    /// module is in running state.
    /// </remarks>
    /// <param name="portName">The input port identification.</param>
    public void RemoveInPort(String portName, bool invokeDisconnect)
    {
      // GetInPort throws for an unknown name before anything is changed, so a failed removal
      // leaves links and ports as they were.
      InPort inPort = GetInPort(portName);
      if (inPort.Link != null)
      {
        moduleMap.RemoveConnection(inPort.Link, inPort, invokeDisconnect);
      }
      // The event is raised before the port leaves the list, so the second GetInPort call still
      // finds it. Reversing the two steps would make that lookup throw.
      if (PortsChanged != null)
        PortsChanged(this, GetInPort(portName), PortChangeType.RemovePort);

      inPorts.Remove(portName);
    }

    #endregion

    #region Change output ports

    /// <remarks>
    /// Removes output port. Is not possible to do when the owner
    /// module is in running state.
    /// </remarks>
    /// <param name="portName">The output port identification.</param>
    public void RemoveOutPort(String portName)
    {
      OutPort outPort = GetOutPort(portName);
      // The loop walks a copy of LinkList, so it is unaffected if RemoveConnection changes the
      // list while the out-port's links are dropped one by one.
      foreach (InPort port in (ArrayList) outPort.LinkList.Clone())
      {
        moduleMap.RemoveConnection(outPort, port);
      }
      // PortsChanged fires while the port is still in the list, so handlers can look it up by
      // name. That is also why SetModuleType is called again below, once the port is actually
      // gone.
      if (PortsChanged != null)
        PortsChanged(this, GetOutPort(portName), PortChangeType.RemovePort);
      outPorts.Remove(portName);
      // The type is worked out again after removal. Otherwise the PortsChanged handler would leave
      // it based on the port count from before the removal.
      SetModuleType(this, null, PortChangeType.RemovePort);
    }

    #endregion

    #endregion

    #region Set methods

    [Browsable(false)]
    public virtual Point Position { get { return position; } set { position = value; } }

    internal void SetName(string name)
    {
      this.name = name;
    }

    internal void SetOutPorts(PortState state)
    {
      foreach (OutPort port in OutPorts)
      {
        // Applies to every out-port, whether or not it is linked.
        port.state = state;
      }
    }

    internal void SetOutPortsNextStep()
    {
    }

    internal void SetModuleType(object source, Port port, PortChangeType change)
    {
      // Modules with no out-ports are sinks and modules with only out-ports are sources. A module
      // with both is a filter only if at least one out-port has EvokeUpdate set; otherwise it is
      // also treated as a sink.
      if (outPorts.Count == 0 && inPorts.Count == 0)
      {
        procObjType = ModuleType.Sink;
        return;
      }

      if (outPorts.Count == 0)
      {
        procObjType = ModuleType.Sink;
        return;
      }

      if (inPorts.Count == 0)
      {
        procObjType = ModuleType.Source;
        return;
      }


      foreach (OutPort outPort in outPorts.Values)
      {
        if (outPort.EvokeUpdate == true)
        {
          procObjType = ModuleType.Filter;
          return;
        }
      }
      procObjType = ModuleType.Sink;  
    }

    #endregion

    #region Module runtime methods

    #region Add ports

    /// <remarks>
    /// Creates and adds a new input port in the module.
    /// </remarks>
    /// <param name="name">The input port identification.</param>
    /// <param name="type">The input port type.</param>
    protected void AddInPort(String name, Type type)
    {
      AddInPort(name, type, true);
    }

    /// <summary>
    /// Creates and adds a new input port in the module.
    /// </summary>
    /// <param name="name">The input port identification.</param>
    /// <param name="type">The input port type.</param>
    /// <param name="required">Is this input port required to fire execution of this module?</param>
    protected void AddInPort(String name, Type type, bool required)
    {
      AddInPort(name, type, required, true);
    }

    /// <summary>
    /// Creates and adds a new input port in the module.
    /// </summary>
    /// <param name="name">The input port identification.</param>
    /// <param name="type">The input port type.</param>
    /// <param name="required">Is this input port required to fire execution of this module?</param>
    /// <param name="autoUpdate">Will the input data be updated automatically?</param>
    protected void AddInPort(String name, Type type, bool required, bool autoUpdate)
    {
      // Port names must be unique per direction; an in-port and an out-port may share a name.
      if (inPorts.ContainsKey(name))
      {
        throw new FennoniaException(this, "Port name " + name + " already exist in " + Name + " module.");
      }
      // The port is added before PortsChanged fires, so SetModuleType already counts it.
      InPort tmp = new InPort(name, this, type, required, autoUpdate);
      inPorts.Add(name, tmp);
      if (PortsChanged != null)
        PortsChanged(this, tmp, PortChangeType.AddPort);
    }

    /// <remarks>
    /// Creates and adds a new output port in the module.
    /// </remarks>
    /// <param name="name">The output port name.</param>
    /// <param name="type">The output port type.</param>
    /// <param name="evokeUpdate">Idicates if the output port does change input ports.</param>
    protected void AddOutPort(String name, Type type, bool evokeUpdate)
    {
      if (outPorts.ContainsKey(name))
      {
        throw new FennoniaException(this, "Port name " + name + " already exist in " + Name + " module.");
      }
      // The event fires after insertion, so a module's type changes to Filter as soon as its first
      // updating out-port is added next to existing in-ports.
      OutPort tmp = new OutPort(name, this, type, evokeUpdate); 
      outPorts.Add(name, tmp);
      if (PortsChanged != null)
        PortsChanged(this, tmp, PortChangeType.AddPort);
    }

    /// <remarks>
    /// Create and add a new output port. The port does change
    /// input ports by default.
    /// </remarks>
    /// <param name="name">The output port name.</param>
    /// <param name="type">The output port type.</param>
    protected void AddOutPort(String name, Type type)
    {
      // Out-ports added without a flag evoke updates, so modules with inputs become filters by
      // default.
      AddOutPort(name, type, true);
    }

    #endregion

    /// <remarks>
    /// Used to set the output data of the module.
    /// </remarks>
    /// <param name="portName">The output port name.</param>
    /// <param name="data">The output data object.</param>
    protected void SetOutput(String portName, IDataObject data)
    {
      OutPort outPort = GetOutPort(portName);
      outPort.state = PortState.Ready;

      // Plain IDataObject values always count as a new run. A DataObject counts only when its
      // ModificationTime differs from the port's LastModificationTime. IsDataSame downstream
      // compares this run count, so leaving it unchanged lets consumers skip work.
      if (!(data is DataObject) || ((DataObject)data).ModificationTime != outPort.LastModificationTime)
        outPort.NumberOfRuns++;

      outPort.Data = data;
    }

    /// <remarks>
    /// Used to set the output data of the module.
    /// </remarks>
    /// <param name="portName">The output port name.</param>
    /// <param name="data">The output data object.</param>
    protected void SetOutput(String portName, IDataObject data, bool dataSame)
    {
      OutPort outPort = GetOutPort(portName);
      outPort.state = PortState.Ready;

      // The caller decides whether the data is new. Passing true keeps NumberOfRuns the same, and
      // downstream modules may then treat their input as unchanged.
      if (!dataSame)
        outPort.NumberOfRuns++;

      outPort.Data = data;
    }

    #endregion

    #region Ports

    #region Get ports

    /// <remarks>
    /// Returns the input port specified by its name. Throws FennoniaException if such port
    /// is not registered.
    /// </remarks>
    /// <param name="name">The input port name.</param>
    /// <returns>The input port.</returns>
    public InPort GetInPort(String name)
    {
      // A null name is accepted only when the module has exactly one in-port, so single-port
      // modules can be addressed without a name.
      if (name == null)
      {
        if (inPorts.Count == 1)
        {
          InPort [] retPort = new InPort[1];
          // SortedList values have no indexer through ICollection, so the only value is copied out
          // through an array.
          inPorts.Values.CopyTo(retPort, 0);
          return retPort[0];
        }
        else
          throw new FennoniaConnectException(this, "Cannot distinguish between multiple ports. Port name must be specified.");
      }

      if (inPorts.ContainsKey(name))
        return (InPort)inPorts[name];
      else
        throw new FennoniaConnectException(this, String.Format("Port {0} does not exist.", name));
    }

    /// <remarks>
    /// Returns the output port specified by its name. Throws FennoniaException if such port
    /// is not registered.
    /// </remarks>
    /// <param name="name">The output port name.</param>
    /// <returns>The output port.</returns>
    public OutPort GetOutPort(String name)
    {
      // Same rule as GetInPort: null works only for a module with exactly one out-port.
      if (name == null)
      {
        if (outPorts.Count == 1)
        {
          OutPort[] retPort = new OutPort[1];
          outPorts.Values.CopyTo(retPort, 0);
          return retPort[0];
        }
        else
          throw new FennoniaConnectException(this, "Cannot distinguish between multiple ports. Port name must be specified.");
      }

      if (outPorts.ContainsKey(name))
        return (OutPort)outPorts[name];
      else
        throw new FennoniaConnectException(this, String.Format("Port {0} does not exist.", name));
    }
    #endregion

    [Browsable(false)]
    public List<int>[] PortPermutations { get { return portPermutations; } }

    internal bool Updated
    {
      get { return updated; }
      set { updated = value; }
    }

    internal ModuleType Type
    {
      get { return procObjType; }
    }

    #endregion

    #region Invoke ports manipulation

    public delegate void PortConnectingEventHandler(object sender, OutPort portFrom, InPort portTo, out bool allowed);
    public delegate void PortConnectedEventHandler(object sender, OutPort portFrom, InPort portTo);
    public delegate void PortDisconnectedEventHandler(object sender, OutPort portFrom, InPort portTo);
    public delegate void PortDisconnectingEventHandler(object sender, OutPort portFrom, InPort portTo, out bool allowed);
    public delegate void PortsChangedEventHandler(object sender, Port port, PortChangeType change);
    public delegate void DataReadyEventHandler(object sender, InPort inPort);

    #endregion

    #region Input data manipulation
    /// <summary>
    /// Updates InputPort to be the latest one.
    /// </summary>
    /// <param name="inPort">InPort connected to OutPort</param>
    protected void UpdateInput(InPort inPort)
    {
      // Requires the module to be placed in a map, because moduleMap is used without a check. The
      // same holds for the running-thread methods below.
      moduleMap.Runtime.UpdateInput(inPort);
    }

    /// <summary>
    /// Updates InputPort to be the latest one.
    /// </summary>
    /// <param name="inPortName">Name of Inport</param>
    protected void UpdateInput(string inPortName)
    {
      UpdateInput(GetInPort(inPortName));
    }

    #endregion

    [Browsable(false)]
    public int MapLvl { get { return mapLvl; } }

    #region Interals

    internal static void Connect(OutPort pFrom, InPort pTo)
    {
      bool allowed = true;
      bool allowedOutPort = true;
      if (pFrom == null || pTo == null)
      {
        throw new FennoniaConnectException(typeof(ModuleMap), "You're trying to connect nonexistent ports.");
      }

      // An in-port accepts one link only; an out-port may feed many in-ports.
      if (pTo.Link != null)
        throw new FennoniaConnectException(typeof(ModuleMap), "Input port can have one connection only. Modules:" + pFrom.Owner.Name + ", " + pTo.Owner.Name + " Ports: " + pFrom.Name + ", " + pTo.Name + ".");

      // Both owners are asked, the in-port owner first, and each can veto. Both hooks run before
      // the type check, so they also run for connections that fail on type.
      pTo.Owner.OnPortConnecting(pFrom, pTo, out allowed);
      pFrom.Owner.OnOutPortConnecting(pFrom, pTo, out allowedOutPort);

      if (Port.IsSameType(pFrom, pTo) && allowed && allowedOutPort)
      {
        // The link is recorded on both ends before the Connected events fire, so handlers already
        // see the finished connection.
        pFrom.AddLink(pTo);
        pTo.Link = pFrom;
        pTo.Owner.OnPortConnected(pFrom, pTo);
        pFrom.Owner.OnOutPortConnected(pFrom, pTo);
        return;
      }
      throw new FennoniaConnectException(typeof(ModuleMap), "Input port " + pTo.Name + " (" + pTo.PortTypeName + ") of module " + (pTo.Owner).Name + " and output port " + pFrom.Name + " (" + (pFrom.PortTypeName) + ") of module " + (pFrom.Owner).Name + " must be a same or derived type. This connection must be allowed by module.");
    }

    internal static void Disconnect(OutPort portFrom, InPort portTo)
    {
      Disconnect(portFrom, portTo, true);
    }

    internal static void Disconnect(OutPort portFrom, InPort portTo, bool invokeDisconnect)
    {
      bool allowed = true;
      bool allowedOutPort = true;
      if (portFrom == null || portTo == null)
      {
        throw new FennoniaConnectException(typeof(ModuleMap), "You're trying to remove connection of nonexistent ports.");
      }

      // When invokeDisconnect is false the veto hooks are skipped, allowed stays true, and the
      // removal cannot be refused.
      if (invokeDisconnect)
      {
        portTo.Owner.OnPortDisconnecting(portFrom, portTo, out allowed);
        portFrom.Owner.OnOutPortDisconnecting(portFrom, portTo, out allowedOutPort);
      }

      if (allowed && allowedOutPort)
      {
        // The out-port side is unlinked and the in-port's Path is cleared before Link is set to
        // null. The Disconnected events then see the connection already gone.
        portFrom.RemoveLink(portTo);
        portTo.Path.Clear();
        portTo.Link = null;
        portTo.Owner.OnPortDisconnected(portFrom, portTo);
        portFrom.Owner.OnOutPortDisconnected(portFrom, portTo);
      }
      else
        throw new FennoniaConnectException(typeof(ModuleMap), "Operation isn't allowed by module " + portTo.Owner.Name + ". You probably must remove all connections from outport.");
    }

    #endregion

    #region Invoke Events

    internal void InvokeSimulationStart()
    {
      OnSimulationStarted();
    }

    internal void InvokeSimulationEnd()
    {
      this.OnSimulationEnding();
    }

    internal void InvokePortsChanged(Port port, PortChangeType change)
    {
      this.OnPortsChanged(port, change);
    }

    internal void InvokeDataReady(InPort inPort)
    {
      this.OnDataReady(inPort);
    }

    internal void InvokeModuleCreated()
    {
      this.OnModuleCreated();
    }

    #endregion

    #region DeepCopy

    /// <remarks>
    /// Create new object with same attribute values.
    /// </remarks>
    /// <returns>A reference to a copy of the object.</returns>
    public virtual Module DeepCopy()
    {
      // This needs a public parameterless constructor. The copy gets its ports from that
      // constructor; links to other modules are not copied.
      Module dup = (Module)Activator.CreateInstance(this.GetType());
      // Name, position and orientation are copied directly because the config round trip skips
      // them: Name has no setter, and Position and Orientation are marked Browsable(false).
      dup.name = this.name;
      dup.position = this.position;
      dup.orientation = this.orientation;
      XmlDataDocument xmlDoc = new XmlDataDocument();
      XmlElement confignode = xmlDoc.CreateElement("modulecopy");
      this.WriteConfig(confignode);
      dup.ReadConfig(confignode);
      return dup;
    }

    #endregion

    #region Avoid useless computation
    /// <summary>
    /// Input counts as unchanged only when the linked out-port's name, its owner's name and its run
    /// count all equal the values recorded on the in-port, and the out-port is Ready. The port must
    /// be linked, because Link is dereferenced without a check.
    /// </summary>
    protected bool IsDataSame(string portName)
    {
      InPort port = GetInPort(portName);
      if (port.Link.Name == port.InputPort
        && port.Link.Owner.Name == port.inputModule
        && port.Link.numberOfRuns == port.numberOfRuns
        && port.Link.State == PortState.Ready)
        return true;
      return false;
    }

    protected bool IsAllDataSame()
    {
      // Unlinked ports are skipped, so a module with no linked inputs, or no inputs at all,
      // reports all data as the same.
      foreach (InPort port in InPorts)
      {
        if (port.Link != null)
          if (!(port.Link.Name == port.InputPort
          && port.Link.Owner.Name == port.inputModule
          && port.Link.numberOfRuns == port.numberOfRuns
          && port.Link.State == PortState.Ready))
            return false;
      }
      return true;
    }
    #endregion

    #region progress info

    protected int Stage
    {
      get;
      set;
    }

    protected string StageDescription
    {
      get;
      set;
    }

    protected int StageCount
    {
      get;
      set;
    }

    protected void ProgressInfo(double stageProgress)
    {
      //bounds
      if (stageProgress < 0) stageProgress = 0;
      if (stageProgress > 1) stageProgress = 1;

      // StageCount is expected to be at least 1; the constructor sets it to 1. Each stage gets an
      // equal share of the bar. For example, with StageCount 4, Stage 2 and stageProgress 0.5: 0.5
      // × 0.25 + 2 × 0.25 = 0.625.
      double stageHeight = 1.0f / StageCount;

      double progress = stageProgress * stageHeight + Stage * stageHeight;


      // The overall value is clamped again because Stage is not checked against StageCount. Stage
      // 5 of 4 would otherwise exceed 1.
      if (progress < 0) progress = 0;
      if (progress > 1) progress = 1;

      // Stages are counted from 0 internally but reported from 1, so Stage 2 is shown as stage 3.
      this.OnProgressInfoChanged(new ProgressInfoChangedEventArgs(this, progress, Stage + 1, stageProgress, this.StageDescription, StageCount));
    }

    protected void ProgressInfo(double stageProgress, string stageDescription)
    {
      // Stage, StageCount and StageDescription persist between calls, so later calls that omit
      // them reuse the last values.
      StageDescription = stageDescription;

      ProgressInfo(stageProgress);
    }

    protected void ProgressInfo(double stageProgress, int stage)
    {
      Stage = stage;

      ProgressInfo(stageProgress);
    }

    protected void ProgressInfo(double stageProgress, int stage, string stageDescription)
    {
      StageDescription = stageDescription;

      ProgressInfo(stageProgress, stage);
    }

    protected void ProgressInfo(double stageProgress, int stage, int stageCount)
    {
      StageCount = stageCount;

      ProgressInfo(stageProgress, stage);
    }

    protected void ProgressInfo(double stageProgress, int stage, int stageCount, string stageDescription)
    {
      StageDescription = stageDescription;

      ProgressInfo(stageProgress, stage, stageCount);
    }

    #endregion

    public virtual ICollection GetUsedDataTypes ()
    {
      // The Hashtable serves only as a set of port types, so each type appears once and in no
      // guaranteed order.
      Hashtable types = new Hashtable();
      foreach (InPort port in this.InPorts)
      {
        if (!types.ContainsKey(port.PortType))
          types.Add(port.PortType, null);
      }
      foreach (OutPort port in this.OutPorts)
      {
        if (!types.ContainsKey(port.PortType))
          types.Add(port.PortType, null);
      }
      return types.Keys;
    }

    #region debug messages

    public void WriteDebug(string message, bool pureDebug)
    {
      if (Globals.useTrace && !pureDebug)
      {
        // A module-name header is printed only when the writing module changes, so consecutive
        // lines from one module are grouped under one header.
        if (Globals.lastTraceModuleName != Name)
        {
          Globals.lastTraceModuleName = Name;
          Trace.WriteLine(Name + ":");
        }
        Trace.WriteLine("\t" + message);
      }
      else
      {
        if (Globals.lastDebugModuleName != Name)
        {
          Globals.lastDebugModuleName = Name;
          Trace.WriteLine(Name + ":");
        }
      }
    }

    public void WriteDebug (string message)
    {
      WriteDebug(message, false);
    }

    public void WriteDebug(string identifier, object item)
    {
      WriteDebug(identifier, item, false);
    }

    public void WriteDebug(string identifier, object item, bool pureDebug)
    {
      WriteDebug(identifier + ": " + item.ToString(), pureDebug);
    }

    public void WriteConsole(string message)
    {
      // The console keeps its own last-module name, separate from the trace output.
      if (Globals.lastConsoleModuleName != Name)
      {
        Globals.lastConsoleModuleName = Name;
        Console.WriteLine(Name + ":");
      }
      Console.WriteLine("\t" + message);
    }

    public void WriteConsole(string identifier, object item)
    {
      WriteConsole(identifier + "\t" + item);
    }

    public void Write(Globals.WriteTarget target, string identifier, object item)
    {
      // The target is a flag set; each selected destination is written independently.
      if ((target & Globals.WriteTarget.Console) == Globals.WriteTarget.Console)
        this.WriteConsole(identifier, item);
      if ((target & Globals.WriteTarget.Debug) == Globals.WriteTarget.Debug)
        this.WriteDebug(identifier, item);
      if ((target & Globals.WriteTarget.Log) == Globals.WriteTarget.Log)
        this.WriteLog(identifier, item);
    }

    #endregion 

    #region static methods

    public static ICollection GetUsedDataTypes (Type moduleType)
    {
      // Returns null for types that do not derive from Module, including Module itself. Other
      // types are created through their parameterless constructor, just to read their ports.
      if (!moduleType.IsSubclassOf(typeof(Module))) return null;

      Module module = (Module)Activator.CreateInstance(moduleType);

      return module.GetUsedDataTypes();
    }

    #endregion

    #region Runtime info
    protected void AddRunningThread(Thread thread)
    {
      this.moduleMap.Runtime.AddRunningThread(thread);
    }

    protected void RemoveRunningThread(Thread thread)
    {
      this.moduleMap.Runtime.RemoveRunningThread(thread);
    }
    #endregion

    #region User settings

    /// <remarks>
    /// Comparation USerSettings since last execution with current UserSettings.
    /// </remarks>
    protected bool IsAllUserSettingsSame()
    {
      // Returns the result of the last CheckAllUserSettings call, not a fresh comparison. That
      // method must run first for the answer to reflect current settings.
      return isAllUserSettingsSame;
    }

    public void CheckAllUserSettings()
    {
      Type thisType = this.GetType();
      PropertyInfo[] props = thisType.GetProperties();
      // The instance field is used as a scratch flag, and the result becomes visible through
      // IsAllUserSettingsSame only after the loop completes.
      alluserSettingsSame = true;
      foreach (PropertyInfo propInfo in props)
      {
        if (propInfo.CanRead && propInfo.CanWrite)
        {
          bool isBrowsable = true;
          foreach (BrowsableAttribute b in propInfo.GetCustomAttributes(typeof(BrowsableAttribute), false))
          {
            if (!b.Browsable) isBrowsable = false;
          };

          if (isBrowsable)
          {
            object value = propInfo.GetValue(this, null);
            Type t = propInfo.PropertyType;
            // Browsable properties of a reference type other than string force a false result on
            // every call. Only value types, enums and strings can ever compare as unchanged.
            if (!t.IsValueType && !t.IsEnum && t!=typeof(String))
              alluserSettingsSame = false;
            // Stored values are overwritten with the current ones, so a second call with no edits
            // in between returns true. The very first call always returns false because every
            // property is new.
            object storedValue;
            if (userSettings.TryGetValue(propInfo.Name, out storedValue))
            {
              if (!object.Equals(value, storedValue))
              {
                alluserSettingsSame = false;
                userSettings[propInfo.Name] = value;
              }
            }
            else
            {
              userSettings.Add(propInfo.Name, value);
              alluserSettingsSame = false;
            }
          }
        }
      }
      isAllUserSettingsSame = alluserSettingsSame;
    }

    public bool CheckExecutionNeed()
    {
      // inherit is false, so an attribute on a base class is not seen. With no attribute, or more
      // than one, the module always executes.
      object[] attrs = this.GetType().GetCustomAttributes(typeof(ModuleExecutionAttribute), false) as object[];
      if (attrs.Length != 1)
        return true;
      switch (((ModuleExecutionAttribute)attrs[0]).Condition)
      {
        case ModuleExecutionCondition.Always:
          break;
        case ModuleExecutionCondition.ChangedInputAndSettings:
          // Skipping requires both unchanged linked inputs and unchanged settings. Any other
          // condition value falls through to executing.
          if (this.IsAllDataSame() && this.IsAllUserSettingsSame())
            return false;
          break;
        default:
          break;
      }
      return true;
    }
    #endregion


    #region Events

    public delegate void StateChangedEventHandler (object sender, ModuleState newState); 
    public event StateChangedEventHandler StateChanged;

    /// <remarks>
    /// Event is invoked when connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortsChangedEventHandler PortsChanged;
    /// <remarks>
    /// Event is invoked when connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortConnectedEventHandler PortConnected;

    /// <remarks>
    /// Event is invoked when connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortConnectedEventHandler OutPortConnected;

    /// <remarks>
    /// Event is invoked before connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortConnectingEventHandler PortConnecting;

    /// <remarks>
    /// Event is invoked before connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortConnectingEventHandler OutPortConnecting;
    
    /// <remarks>
    /// Event is invoked when connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortDisconnectedEventHandler PortDisconnected;

    /// <remarks>
    /// Event is invoked when connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortDisconnectedEventHandler OutPortDisconnected;

    /// <remarks>
    /// Event is invoked before connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortDisconnectingEventHandler PortDisconnecting;

    /// <remarks>
    /// Event is invoked before connection between first irs of OutPorts 
    /// is created or removed. Handler handles updating.
    /// </remarks>
    public event PortDisconnectingEventHandler OutPortDisconnecting;


    /// <remarks>
    /// This event is raised when execution of the whole experiment is about to start.
    /// </remarks>
    public event SimulationStartedEventHandler SimulationStarted;
    public delegate void SimulationStartedEventHandler(Object sender);

    /// <summary>
    /// This event is raised when execution of the whole experiment is about to end.
    /// </summary>
    public event SimulationEndingEventHandler SimulationEnding;
    public delegate void SimulationEndingEventHandler(Object sender);

    /// <summary>
    /// This event is raised when execution of the module is aborted or all datapaths has been updated and module is idle.
    /// </summary>
    public event ModuleExecutionAbortedEventHandler ModuleExecutionAborted;
    public delegate void ModuleExecutionAbortedEventHandler(object sender, bool abortImmediately);

    public event DataReadyEventHandler DataReady;

    public event ModuleCreatedEventHandler ModuleCreated;
    public delegate void ModuleCreatedEventHandler (object sender);

    public event ProgressInfoChangedEventHandler ProgressInfoChanged;
    public delegate void ProgressInfoChangedEventHandler (object sender, ProgressInfoChangedEventArgs e);

    /// <summary>
    /// This event is raised when the module's setup dialog has been closed.
    /// </summary>
    public event SetupDialogClosedEventHandler SetupDialogClosed;
    
    public delegate void SetupDialogClosedEventHandler(object sender, bool cancelled);
    #endregion

    #region Handle events

    /// <summary>
    /// Handles StateChanged event. It is always called even if
    /// any subscribers exist.
    /// </summary>
    protected virtual void OnStateChanged(ModuleState newState)
    {
      if (StateChanged != null)
        StateChanged(this, newState);
    }
    /// <summary>
    /// Handles PortsChanged event.
    /// </summary>
    /// <param name="portIndex">Port added/removed as last.</param>
    protected virtual void OnPortsChanged(Port port, PortChangeType change)
    {
      if (PortsChanged != null)
        PortsChanged(this, port, change);
    }
    /// <summary>
    /// Handles PortConnected event. Is defined in BaseModul. Must be
    /// inherited and extended if need.
    /// </summary>
    /// <param name="port1">Port connected.</param>
    /// <param name="port2">Port on which port1 is connected.</param>
    protected virtual void OnPortConnected(OutPort portFrom, InPort portTo)
    {
      if (PortConnected != null)
        PortConnected(this, portFrom, portTo);
    }

    /// <summary>
    /// Handles OutPortConnected event. Is defined in BaseModul. Must be
    /// inherited and extended if need.
    /// </summary>
    /// <param name="port1">Port connected.</param>
    /// <param name="port2">Port on which port1 is connected.</param>
    protected virtual void OnOutPortConnected(OutPort portFrom, InPort portTo)
    {
      if (OutPortConnected != null)
        OutPortConnected(this, portFrom, portTo);
    }


		/// <summary>
		/// Handles PortConnecting event. Is defined in BaseModul. Must be
		/// inherited and extended if need.
		/// </summary>
		/// <param name="port1">Port connected.</param>
		/// <param name="port2">Port on which port1 is connected.</param>
    protected internal virtual void OnPortConnecting(OutPort portFrom, InPort portTo, out bool allowed)
    {
      // With several subscribers to a delegate that has an out parameter, only the last handler's
      // value is kept, so an earlier veto can be overridden by a later handler.
      if (PortConnecting != null)
        PortConnecting(this, portFrom, portTo, out allowed);
      else
        allowed = true;
    }

    /// <summary>
    /// Handles OutPortConnecting event. Is defined in BaseModul. Must be
    /// inherited and extended if need.
    /// </summary>
    /// <param name="port1">Port connected.</param>
    /// <param name="port2">Port on which port1 is connected.</param>
    protected internal virtual void OnOutPortConnecting(OutPort portFrom, InPort portTo, out bool allowed)
    {
      // As with PortConnecting, the last subscriber decides, and no subscribers means the
      // connection is allowed.
      if (OutPortConnecting != null)
        OutPortConnecting(this, portFrom, portTo, out allowed);
      else
        allowed = true;
    }

		/// <summary>
		/// Handles PortDisconnected event. Is defined in BaseModul. Must be
		/// inherited and extended if need.
		/// </summary>
		/// <param name="port1">Port disconnected.</param>
		/// <param name="port2">Port on which port1 was disconnected.</param>
    protected virtual void OnPortDisconnected(OutPort portFrom, InPort portTo)
    {
      if (PortDisconnected != null)
        PortDisconnected(this, portFrom, portTo);
    }

    /// <summary>
    /// Handles OutPortDisconnected event. Is defined in BaseModul. Must be
    /// inherited and extended if need.
    /// </summary>
    /// <param name="port1">Port disconnected.</param>
    /// <param name="port2">Port on which port1 was disconnected.</param>
    protected virtual void OnOutPortDisconnected(OutPort portFrom, InPort portTo)
    {
      if (OutPortDisconnected != null)
        OutPortDisconnected(this, portFrom, portTo);
    }


    /// <summary>
		/// Handles PortDisconnecting event. Is defined in BaseModul. Must be
		/// inherited and extended if need.
		/// </summary>
		/// <param name="port1">Port disconnected.</param>
		/// <param name="port2">Port on which port1 was disconnected.</param>
    protected virtual void OnPortDisconnecting(OutPort portFrom, InPort portTo, out bool allowed)
    {
      if (PortDisconnecting != null)
        PortDisconnecting(this, portFrom, portTo, out allowed);
      else
        allowed = true;
    }

    /// <summary>
    /// Handles OutPortDisconnecting event. Is defined in BaseModul. Must be
    /// inherited and extended if need.
    /// </summary>
    /// <param name="port1">Port disconnected.</param>
    /// <param name="port2">Port on which port1 was disconnected.</param>
    protected virtual void OnOutPortDisconnecting(OutPort portFrom, InPort portTo, out bool allowed)
    {
      if (OutPortDisconnecting != null)
        OutPortDisconnecting(this, portFrom, portTo, out allowed);
      else
        allowed = true;
    }


		/// <summary>
		/// Handles SimulationStarted event. Is defined in BaseModul. Must be
		/// inherited and extended if need.
		/// </summary>
    protected virtual void OnSimulationStarted()
    {
      if (SimulationStarted != null)
        SimulationStarted(this);
    }

		/// <summary>
		/// Handles SimulationEnding event. Is defined in BaseModul. Must be
		/// inherited and extended if need.
		/// </summary>
    protected virtual void OnSimulationEnding()
    {
      if (SimulationEnding != null)
        SimulationEnding(this);
    }

    /// <summary>
    /// Handles Stop event. Is defined in BaseModul. Must be
    /// inherited and extended if need.
    /// </summary>
    protected virtual void OnModuleExecutionAborted(bool abortImmediately)
    {
      if (ModuleExecutionAborted != null)
        ModuleExecutionAborted(this, abortImmediately);
    }

		/// <summary>
		/// Handles DataReady event. Is defined in BaseModul. Must be
		/// inherited and extended if need.
		/// </summary>
		/// <param name="index">Input port which contain new data.</param>
    protected virtual void OnDataReady(InPort inPort)
    {
      if (DataReady != null)
        DataReady(this, inPort);
    }

    /// <summary>
    /// Handles ModuleCreated event. Is defined in BaseModul. Must be
    /// inherited and extended if need.
    /// </summary>
    protected virtual void OnModuleCreated()
    {
      if (ModuleCreated != null)
        ModuleCreated(this);
    }

    /// <summary>
    /// Called when the module's setup dialog has been shown.
    /// </summary>
    public virtual void OnSetupDialogOpened()
    {
    }

    /// <summary>
    /// Handles SetupDialogClosed event.
    /// </summary>
    /// <param name="cancelled">
    /// Specifies if the setup was cancelled or not.
    /// </param>
    public virtual void OnSetupDialogClosed(bool cancelled)
    {
      if (SetupDialogClosed != null)
        SetupDialogClosed(this, cancelled);
    }

    /// <summary>
    /// Handles ProgressInfoChanged event.
    /// </summary>
    /// <param name="cancelled">
    /// Specifies progress information.
    /// </param>
    protected virtual void OnProgressInfoChanged(ProgressInfoChangedEventArgs e)
    {
      if (ProgressInfoChanged != null)
        ProgressInfoChanged(this, e);
    }


   

    #endregion

  }
}
