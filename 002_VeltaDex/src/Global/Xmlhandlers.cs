using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace VeltaDex.Global
{
  /// <summary>
  /// A class that loads and deserializes XML to a list of specified type.
  /// </summary>
  public class XmlFileLoader
  {
    /// <summary>
    /// Load a file and deserialize it into a list.
    /// </summary>
    public static List<T> LoadFile<T>(string file) where T : class
    {
      // An existing file with no root element of type T gives back an empty list.
      List<T> loadedList = new List<T>();
      XmlSerializer x;
      XmlReader reader = null;
      XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
      FileStream fileStream = null;

      // Checked before opening so a missing path always throws FileNotFoundException.
      if (!File.Exists(file))
        throw new FileNotFoundException();

      try
      {
        fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);

        //Needed so the serializer doesn't choke on the newlines and other whitespace characters.
        xmlReaderSettings.IgnoreComments = true;
        xmlReaderSettings.IgnoreWhitespace = true;
        // Fragment conformance lets the file hold several top-level elements one after another,
        // which is the layout SaveFile writes.
        xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
        reader = XmlReader.Create(fileStream, xmlReaderSettings);
        
        x = new XmlSerializer(typeof(T));

        T element = (T)x.Deserialize(reader);
        // Keeps deserializing consecutive root elements. Deserialize is expected to yield null
        // once the reader reaches end of input.
        while (element != null)
        {
          loadedList.Add(element);
          element = (T)x.Deserialize(reader);
        }
      
      }
      finally
      {
        if(reader != null)
          reader.Close();
        if (fileStream != null)
          fileStream.Close();
      }

      return loadedList;
    }
  }//End XmlFileLoader class.

  /// <summary>
  /// Writes each list item as its own top-level XML element without a declaration, so LoadFile can
  /// read them back in sequence.
  /// </summary>
  public class XmlFileSaver
  {
    
    /// <summary>
    /// Save a list of serializable objects to a file.
    /// The method creates a temp file to backup the existing file in order to avert data loss if serializing
    /// the saved objects fails.
    /// </summary>
    public static bool SaveFile<T>(List<T> elementList, string saveFile) where T : class
    {
      FileStream fileStream = null;
      XmlChunkWriter xmlWriter = null;
      XmlSerializerNamespaces xmlns;
      XmlSerializer x;
      string backupFileName = "";
      bool retValue = false;


      try
      {
        // GetTempFileName creates a real empty file, so the finally block always has a temp file
        // to delete.
        backupFileName = Path.GetTempFileName();
        //Create a backup file if save file already exits.
        if (File.Exists(saveFile))
        {
          File.Copy(saveFile, backupFileName, true);
          // The save file is deleted so that FileMode.CreateNew below does not fail on an existing
          // file.
          File.Delete(saveFile);
        }

        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
        xmlWriterSettings.OmitXmlDeclaration = true;
        xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
        xmlWriterSettings.Indent = true;
        fileStream = new FileStream(saveFile, FileMode.CreateNew, FileAccess.Write);
        // The chunk writer drops the xmlns:xsi and xmlns:xsd attributes on each item's root and
        // ignores start and end document calls. This lets many items share one fragment file.
        xmlWriter = new XmlChunkWriter(XmlWriter.Create(fileStream, xmlWriterSettings));
        
        //Create a namespace that doesn't contain the extra default namespaces.
        xmlns = new XmlSerializerNamespaces();
        // An empty prefix and namespace stop the serializer from adding its default namespace
        // declarations.
        xmlns.Add("", "");

        //Create a serializer.
        x = new XmlSerializer(typeof(T));

        //Serialize the info in the element list.
        foreach (T o in elementList)
          x.Serialize(xmlWriter, o);

        retValue = true;
      }
      catch
      {
        //Close the save file so that it can be removed; its writer is not flushed again.
        if (fileStream != null)
          fileStream.Close();
        xmlWriter = null;
        //Remove the save file if it still exists.
        if (File.Exists(saveFile))
          File.Delete(saveFile);
        //Restore the save file from the backup if the backup file exists.
        if (File.Exists(backupFileName))
          File.Copy(backupFileName, saveFile, false);
        
        // On any failure the old contents are put back from the temp copy. If the original file
        // did not exist, the temp file is empty and is copied in its place.
        retValue = false;
      }
      finally
      {
        //Close the files.
        if (xmlWriter != null)
          xmlWriter.Close();
        // The chunk writer's Close only flushes, so the stream must be closed separately.
        if (fileStream != null)
          fileStream.Close();
        //Delete the backup file.
        if (File.Exists(backupFileName))
          File.Delete(backupFileName);
      }

      return retValue;
    }
    /// <summary>
    /// Save a list of serializable objects to a file and a backup file.
    /// The existing save file is copied to the backup file before saving.
    /// </summary>
    public static bool SaveFile<T>(List<T> elementList, string saveFile, string backupFile) where T : class
    {
      //Copy the existing save file to the backup file.
      if (File.Exists(saveFile))
      {
        // The extra backup is overwritten on every save, so it holds only the previous version.
        if (File.Exists(backupFile))
          File.Delete(backupFile);
        File.Copy(saveFile, backupFile);
      }

      return SaveFile<T>(elementList, saveFile);
    }
  }//End XMLFileSaver class.

  /// <summary>
  /// The section's type attribute names the class to build, as an assembly-qualified name. This is
  /// the same attribute SerializeObjectToConfigXml puts in.
  /// </summary>
  public class XmlSerializerSectionHandler : IConfigurationSectionHandler
  {

    /// <summary>
    /// Generic options that are read in from the config file for ease of use. The derived classes don't have
    /// to deal with the config file at all.
    /// </summary>
    public object Create(object parent, object configContext,
                         System.Xml.XmlNode section)
    {
      XmlNodeReader
          reader;
      XmlSerializer
          serializer;
      System.Xml.XPath.XPathNavigator
          nav = section.CreateNavigator();
      string
          typename = nav.Evaluate("string(@type)").ToString();
      // Type.GetType needs the assembly name in the string, "Full.Name, Assembly", unless the type
      // is in the calling assembly or mscorlib.
      Type
          t = Type.GetType(typename);

      serializer = new XmlSerializer(t);
      reader = new XmlNodeReader(section);

      // The reader starts at the section node, so the section element name must match the root
      // element name the serializer expects for the type.
      return serializer.Deserialize(reader);
    }
    #region Public Static Methods
    /// <summary>
    /// Converts an object into its XML representation
    /// </summary>
    /// <param name="configObject">
    /// The object to serialize. This object should be attributed for XML serialization.
    /// </param>
    /// <returns>
    /// A string that contains the serialized object.
    /// </returns>
    public static string SerializeObjectToConfigXml(object configObject)
    {
      //Create a StringBuilder object with a StringWriter that uses that builder.
      StringBuilder stringBuilder = new StringBuilder();
      // The encoding is given so the declaration written below reports UTF-8 rather than the
      // UTF-16 of an ordinary StringWriter.
      EncodingStringWriter stringWriter = new EncodingStringWriter(stringBuilder, Encoding.UTF8);
      
      //Create a serializer.
      XmlSerializer configSerializer = new XmlSerializer(configObject.GetType());
      XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
      //Don't add any of the default namespaces.
      xmlns.Add("", "");

      //Serialize the configuration object with the custom namespace.
      XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
      xmlWriter.Formatting = Formatting.Indented;
      xmlWriter.WriteStartDocument();
      configSerializer.Serialize(xmlWriter, configObject, xmlns);

      //Add the type name string to the XML string.
      string addTypeToXmlString = stringBuilder.ToString();
      // Adds the type attribute that Create reads back. The pattern only matches a root tag with
      // no attributes that is written by the short class name. For example, "<Opts>" becomes
      // "<Opts type=\"A.Opts, A\">".
      addTypeToXmlString = Regex.Replace(addTypeToXmlString, "(<" + configObject.GetType().Name + ")(>)", "$1 type=\"" + configObject.GetType().FullName + ", " + configObject.GetType().Assembly.GetName().Name + "\"$2");

      //Return the serialized object.
      return addTypeToXmlString;
    }
     /// <summary>
    /// Converts an object into its XML representation
    /// </summary>
    /// <param name="configObject">
    /// The object to serialize. This object should be attributed for XML serialization.
    /// </param>
    /// <param name="suppressStartDocument">
    /// Suppresses the start document declaration in the returned xml when true.
    /// </param>
    /// <returns>
    /// A string that contains the serialized object.
    /// </returns>
    public static string SerializeObjectToConfigXml(object configObject, bool suppressStartDocument)
    {
      //Create a StringBuilder object with a StringWriter that uses that builder.
      StringBuilder stringBuilder = new StringBuilder();
      EncodingStringWriter stringWriter = new EncodingStringWriter(stringBuilder, Encoding.UTF8);
      
      //Create a serializer.
      XmlSerializer configSerializer = new XmlSerializer(configObject.GetType());
      XmlWriterSettings writerSettings = new XmlWriterSettings();
      XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
      xmlns.Add("", "");

      writerSettings.Indent = true;

      //Write the xml declaration.
      if (!suppressStartDocument)
      {
        writerSettings.OmitXmlDeclaration = false; 
      }
      else
      {
        writerSettings.OmitXmlDeclaration = true;
      }

      //Serialize the configuration object.
      XmlWriter writer = XmlWriter.Create(stringWriter, writerSettings);
      // With OmitXmlDeclaration set, WriteStartDocument writes no declaration, so the flag alone
      // controls it.
      writer.WriteStartDocument();
      configSerializer.Serialize(writer, configObject, xmlns);
      writer.Flush();

      //Add the type name string to the XML string.
      string addTypeToXmlString = stringWriter.ToString();
      // Same type attribute insertion as the other overload. Any XmlRoot name that differs from
      // the class name leaves the output unchanged.
      addTypeToXmlString = Regex.Replace(addTypeToXmlString, "(<" + configObject.GetType().Name + ")(>)", "$1 type=\"" + configObject.GetType().FullName + ", " + configObject.GetType().Assembly.GetName().Name + "\"$2");

      //Return the serialized object.
      return addTypeToXmlString;
    }
    public static void SaveObjectToFile(string fileName, object o)
    {
      // FileMode.Create replaces an existing file. The output includes the XML declaration.
      string xml = SerializeObjectToConfigXml(o);
      FileStream fs = new FileStream(fileName, FileMode.Create);
      StreamWriter sw = new StreamWriter(fs);
      sw.Write(xml);
      sw.Close();
    }

    #endregion
  }
}
