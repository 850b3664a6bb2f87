/*
 * Wraps an XmlWriter so that each object serialized into it is written as a fragment of one shared
 * output. Document start, document end and doctype calls are dropped. On the outermost element of
 * each fragment, xmlns:xsi and xmlns:xsd declarations can be suppressed. Suppression works through
 * a SkipAttribute state: it is set by WriteStartAttribute, value writes are discarded while it
 * holds, and WriteEndAttribute clears it. A depth counter of open elements limits the suppression
 * to the top level.
 */
using System;
using System.Xml;

namespace VeltaDex.Global
{
  public class XmlChunkWriter : XmlWriter
  {
    private const string XmlnsPrefix = "xmlns";
    private const string XmlnsXsiName = "xsi";
    private const string XmlnsXsdName = "xsd";

    private XmlWriter baseWriter;
    /// <summary>
    /// When true, namespace declarations matched by IsXsiAttribute are dropped on top-level
    /// elements; the one-argument constructor passes true.
    /// </summary>
    private bool skipXsiNsAttributes;
    /// <summary>
    /// Open-element count, raised by WriteStartElement and lowered by both end-element calls; a
    /// value of 1 means an attribute belongs to the outermost element of the current fragment.
    /// </summary>
    private int depth;
    private State state;
    public XmlWriter BaseWriter
    {
      get
      {
        // After Close, every member that goes through this property throws, including Flush and a
        // second Close.
        if (this.state == State.Completed)
          throw new InvalidOperationException("Writer is closed.");
        return this.baseWriter;
      }
    }
    #region Constructors
    public XmlChunkWriter(XmlWriter writer)
      : this(writer, true)
    { }
    public XmlChunkWriter(XmlWriter writer, bool skipXsiNsAttributes)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      this.baseWriter = writer;
      this.skipXsiNsAttributes = skipXsiNsAttributes;
      this.depth = 0;
      this.state = State.Idle;
    }
    #endregion

    #region XmlWriter Members
    /// <summary>
    /// The base writer is flushed but not closed, so the caller keeps ownership of it and of its
    /// stream.
    /// </summary>
    public override void Close()
    {
      this.BaseWriter.Flush();
      this.state = State.Completed;
    }
    public override void Flush()
    {
      this.BaseWriter.Flush();
    }
    public override string LookupPrefix(string ns)
    {
      return this.BaseWriter.LookupPrefix(ns);
    }
    public override void WriteBase64(byte[] buffer, int index, int count)
    {
      this.BaseWriter.WriteBase64(buffer, index, count);
    }
    public override void WriteCData(string text)
    {
      this.BaseWriter.WriteCData(text);
    }
    public override void WriteCharEntity(char ch)
    {
      if (this.state == State.SkipAttribute)
        return;
      this.BaseWriter.WriteCharEntity(ch);
    }
    public override void WriteChars(char[] buffer, int index, int count)
    {
      if (this.state == State.SkipAttribute)
        return;
      this.BaseWriter.WriteChars(buffer, index, count);
    }
    public override void WriteComment(string text)
    {
      this.BaseWriter.WriteComment(text);
    }
    /// <summary>
    /// Doctype and document start/end calls are ignored, so consecutive serialized objects land as
    /// sibling fragments in the base writer.
    /// </summary>
    public override void WriteDocType(string name, string pubid, string sysid, string subset)
    {
    }
    public override void WriteEndAttribute()
    {
      if (this.state != State.SkipAttribute)
      {
        this.BaseWriter.WriteEndAttribute();
        return;
      }
      // Ending a suppressed attribute writes nothing and returns the state to InProcess, so later
      // attributes are written again.
      this.state = State.InProcess;
    }
    public override void WriteEndDocument()
    {
    }
    public override void WriteEndElement()
    {
      this.BaseWriter.WriteEndElement();
      this.depth--;
    }
    public override void WriteEntityRef(string name)
    {
      if (this.state == State.SkipAttribute)
        return;

      this.BaseWriter.WriteEntityRef(name);
    }
    public override void WriteFullEndElement()
    {
      this.BaseWriter.WriteFullEndElement();
      this.depth--;
    }
    public override void WriteProcessingInstruction(string name, string text)
    {
      this.BaseWriter.WriteProcessingInstruction(name, text);
    }
    public override void WriteRaw(string data)
    {
      this.BaseWriter.WriteRaw(data);
    }
    public override void WriteRaw(char[] buffer, int index, int count)
    {
      this.BaseWriter.WriteRaw(buffer, index, count);
    }

    protected virtual bool IsXsiAttribute(string prefix, string localName, string ns)
    {
      return prefix == XmlChunkWriter.XmlnsPrefix &&
          (localName == XmlChunkWriter.XmlnsXsiName
          || localName == XmlChunkWriter.XmlnsXsdName);
    }
    /// <summary>
    /// Example: an attribute with prefix xmlns and local name xsi on the fragment's root element
    /// (depth 1) is skipped, while the same declaration on a nested element (depth 2) is written.
    /// </summary>
    public override void WriteStartAttribute(string prefix, string localName, string ns)
    {
      if (this.depth == 1 && this.skipXsiNsAttributes &&
      this.IsXsiAttribute(prefix, localName, ns))
      {
        this.state = State.SkipAttribute;
        return;
      }
      this.BaseWriter.WriteStartAttribute(prefix, localName, ns);
    }
    public override void WriteStartDocument(bool standalone)
    {
    }
    public override void WriteStartDocument()
    {
    }
    public override void WriteStartElement(string prefix, string localName, string ns)
    {
      this.BaseWriter.WriteStartElement(prefix, localName, ns);
      this.state = State.InProcess;
      this.depth++;
    }
    /// <summary>
    /// Idle, SkipAttribute and Completed are answered locally; Completed must not use BaseWriter,
    /// which throws after Close.
    /// </summary>
    public override WriteState WriteState
    {
      get
      {
        switch (this.state)
        {
          case State.Idle:
            return WriteState.Start;
          case State.SkipAttribute:
            return WriteState.Attribute;
          case State.Completed:
            return WriteState.Closed;
          default:
            return this.BaseWriter.WriteState;
        }
      }
    }
    public override void WriteString(string text)
    {
      if (this.state == State.SkipAttribute)
        return;

      this.BaseWriter.WriteString(text);
    }
    public override void WriteSurrogateCharEntity(char lowChar, char highChar)
    {
      if (this.state == State.SkipAttribute)
        return;

      this.BaseWriter.WriteSurrogateCharEntity(lowChar, highChar);
    }
    public override void WriteWhitespace(string ws)
    {
      this.BaseWriter.WriteWhitespace(ws);
    }

    #endregion

    private enum State
    {
      Idle, InProcess, SkipAttribute, Completed
    }

  }
}
