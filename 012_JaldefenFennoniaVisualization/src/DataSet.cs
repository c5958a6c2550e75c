/*
 * Keeps an optional dictionary of user tags, keyed by string, and saves it to and loads it from
 * XML. The dictionary is created only when UserTags is first read or when a UserTags element is
 * loaded. WriteData and ReadData handle only these tags: each entry becomes a UserTag element with
 * a Key attribute and the serialized object. Reading walks the XML node by node, so it depends on
 * the element order that writing produces.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Elementals;
using System.Collections;
using System.Xml;



namespace Jaldefen.Fennonia.Visualization
{
  /// <summary>
  /// Base class for all composed data types.
  /// </summary>
  [DataObject("Base class for all composed data types.")]
  public abstract class DataSet : DataObject
  {
    #region Members

    /// <summary>
    /// Transformation of data set.
    /// </summary>
    public AbstractTransform Trans = null;

    /// <summary>
    /// Stays null until UserTags is read or tags are loaded, which lets serialization tell "never
    /// used" apart from "empty".
    /// </summary>
    private Dictionary<string, IDataObject> userTags = null;

    #endregion // Members

    #region Constructors

    /// <summary>
    /// Empty ctor.
    /// </summary>
    public DataSet()
    {
      this.UpdateModificationTime();
    }
    #endregion // Constructors

    #region Properties

    /// <summary>
    /// Gets the user tags.
    /// </summary>
    /// <value>The user tags.</value>
    public System.Collections.Generic.Dictionary<string, Jaldefen.Fennonia.Core.IDataObject> UserTags
    {
      get
      {
        if (userTags == null)
        {
          // 100 is only the starting capacity; the dictionary grows past it.
          userTags = new System.Collections.Generic.Dictionary<string, Jaldefen.Fennonia.Core.IDataObject>(100);
        }
        return userTags;
      }
    }

    #endregion // Properties

    #region DataSerialization

    /// <summary>
    /// Writes user defined tags.
    /// </summary>
    /// <param name="writer">The writer.</param>
    protected void SerializeUserTags(XmlTextWriter writer)
    {
      // Checks the field, not the property, so an unused collection writes nothing; a created but
      // empty one still writes an empty UserTags element.
      if (userTags != null)
      {
        writer.WriteStartElement("UserTags");

        foreach (string tag in UserTags.Keys)
        {
          writer.WriteStartElement("UserTag");
          writer.WriteAttributeString("Key", tag);

          IDataObject ob = userTags[tag];
          XmlSaver.WriteDataObjectXML(writer, ob);

          writer.WriteEndElement();
        }

        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Reads user tags.
    /// </summary>
    /// <param name="reader">The XML reader.</param>
    protected void DeserializeUserTags(XmlTextReader reader)
    {
      // Whitespace nodes are skipped so the Name checks below land on elements.
      reader.WhitespaceHandling = WhitespaceHandling.None;
      reader.Read();

      // Earlier tags are dropped; if the next node is not UserTags the field stays null, and that
      // node has already been read past.
      userTags = null;

      if (reader.Name == "UserTags")
      {
        userTags = new Dictionary<string, IDataObject>();
        reader.Read();

        // Each pass must end on the next sibling, which the ReadEndElement calls below ensure.
        while (reader.Name == "UserTag")
        {          
          string key = reader.GetAttribute("Key");

          reader.Read();
          if (reader.Name == "dataobject")
          {
            ArrayList libNames = new ArrayList();

            reader.Read();
            if (reader.Name == "libraries")
            {
              reader.Read();

              while (reader.Name == "lib")
              {
                reader.Read();
                string libName = reader.ReadString().Trim();
                // Drops the last four characters, so a seven-character name keeps three; a name
                // shorter than four throws.
                libName = libName.Substring(0, libName.Length - 4);

                libNames.Add(libName);
                reader.ReadEndElement();
              }

              reader.ReadEndElement();
            }

            if (reader.Name == "data")
            {
              string name = reader.GetAttribute("type");

              IDataObject ob = XmlLoader.ReadFromDataElement(reader, libNames, name);
              reader.ReadEndElement();

              // Add throws if the same key appears twice in the file.
              userTags.Add(key, ob);
            }            

            // Closes dataobject; the next call closes UserTag.
            reader.ReadEndElement();
          }

          reader.ReadEndElement();
        }
        
      } // end of reading UserTags
    }

    #endregion // DataSerialization

    #region IO Methods

    /// <summary>
    /// Reads data from XML file.
    /// </summary>
    /// <param name="xmlTextReader">An XML text reader.</param>
    public override void ReadData(System.Xml.XmlTextReader xmlTextReader)
    {
      this.DeserializeUserTags(xmlTextReader);
    }

    /// <summary>
    /// Writes data to XML file.
    /// </summary>
    /// <param name="xmlTextWriter">An XML text writer.</param>
    public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
    {
      this.SerializeUserTags(xmlTextWriter);
    }

    #endregion // IO Methods
  }
}
