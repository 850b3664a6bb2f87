/*
 * Wraps an XmlReader that is positioned on an element and presents only that element and its
 * descendants as a standalone document. Depth is reported relative to the starting element. A
 * private state moves from Idle to InProcess, switches between InProcess and OnAttribute, and ends
 * at Completed. The first Read returns the element the base reader is already on. When the base
 * reader comes back to the starting depth on the end tag, or on an empty root, the chunk ends and
 * the base reader is stepped past it.
 */
using System;
using System.Linq;
using System.Xml;

namespace VeltaDex.Global
{
  public class XmlChunkReader : XmlReader
  {
    #region Members
    private XmlReader baseReader;
    /// <summary>
    /// Depth of the base reader at the starting element; the Depth property subtracts it so the
    /// chunk root reports 0, and Read compares against it to find the chunk's end.
    /// </summary>
    private int depth;
    private State state;
    /// <summary>
    /// Recorded on the first Read because an empty root such as &lt;a/&gt; has no EndElement, so
    /// the next Read at the starting depth has to end the chunk instead of reading on.
    /// </summary>
    private bool isRootElementEmpty;
    public XmlReader BaseReader
    {
      get { return this.baseReader; }
    }
    #endregion

    #region Constructor
    public XmlChunkReader(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // The chunk is bounded by the element under the base reader; on any other node there would
      // be no matching end to detect.
      if (reader.NodeType != XmlNodeType.Element)
        throw new ArgumentException(
            "Invalid reader state. Reader must point to element node.", "reader");

      this.baseReader = reader;
      this.depth = this.baseReader.Depth;
      this.state = State.Idle;
    }
    #endregion

    #region XmlReader Members
    public override int AttributeCount
    {
      get { return this.BaseReader.AttributeCount; }
    }
    public override string BaseURI
    {
      get { return this.BaseReader.BaseURI; }
    }
    public override void Close()
    {
      // An unread chunk is read into first, since Skip does nothing before the first Read.
      if (this.state == State.Idle)
        this.Read();
      while (this.state != State.Completed)
        this.Skip();
    }
    public override int Depth
    {
      get { return this.BaseReader.Depth - this.depth; }
    }
    public override bool EOF
    {
      get { return this.state == State.Completed; }
    }
    public override string GetAttribute(int i)
    {
      return this.BaseReader.GetAttribute(i);
    }
    public override string GetAttribute(string name, string namespaceURI)
    {
      return this.BaseReader.GetAttribute(name, namespaceURI);
    }
    public override string GetAttribute(string name)
    {
      return this.BaseReader.GetAttribute(name);
    }
    public override bool HasValue
    {
      get { return this.BaseReader.HasValue; }
    }
    public override bool IsEmptyElement
    {
      get { return this.BaseReader.IsEmptyElement; }
    }
    public override string LocalName
    {
      get { return this.BaseReader.LocalName; }
    }
    public override string LookupNamespace(string prefix)
    {
      return this.BaseReader.LookupNamespace(prefix);
    }
    /// <summary>
    /// The state changes only when the base reader's move succeeded, so a failed MoveTo call leaves
    /// the state as it was.
    /// </summary>
    private bool ChangeStateIfTrue(bool check, State newState)
    {
      if (check)
        this.state = newState;
      return check;
    }
    public override bool MoveToAttribute(string name, string ns)
    {
      return this.ChangeStateIfTrue(
          this.BaseReader.MoveToAttribute(name, ns),
          State.OnAttribute);
    }
    public override bool MoveToAttribute(string name)
    {
      return this.ChangeStateIfTrue(
          this.BaseReader.MoveToAttribute(name),
          State.OnAttribute);
    }
    public override bool MoveToElement()
    {
      return this.ChangeStateIfTrue(
          this.BaseReader.MoveToElement(),
          State.InProcess);
    }
    public override bool MoveToFirstAttribute()
    {
      return this.ChangeStateIfTrue(
          this.BaseReader.MoveToFirstAttribute(),
          State.OnAttribute);
    }
    public override bool MoveToNextAttribute()
    {
      return this.ChangeStateIfTrue(
          this.BaseReader.MoveToNextAttribute(),
          State.OnAttribute);
    }
    public override XmlNameTable NameTable
    {
      get { return this.BaseReader.NameTable; }
    }
    public override string NamespaceURI
    {
      get { return this.BaseReader.NamespaceURI; }
    }
    public override XmlNodeType NodeType
    {
      // Before the first Read there is no current node, so a consumer that looks for content
      // reads first.
      get { return this.state == State.Idle ? XmlNodeType.None : this.BaseReader.NodeType; }
    }
    public override string Prefix
    {
      get { return this.BaseReader.Prefix; }
    }
    /// <summary>
    /// Example on &lt;a&gt;&lt;b/&gt;&lt;/a&gt; with the base depth at 0: the first call returns
    /// true on &lt;a&gt; without moving, the second reads to &lt;b/&gt;, and the third reads to
    /// &lt;/a&gt;; the fourth finds depth 0 with an EndElement, completes, steps past &lt;/a&gt;
    /// and returns false.
    /// </summary>
    public override bool Read()
    {
      switch (this.state)
      {
        case State.Idle:
          {
            this.state = State.InProcess;
            this.isRootElementEmpty =
                this.BaseReader.IsEmptyElement;
            return true;
          }

        case State.OnAttribute:
          // Reading from an attribute goes back to the element first, then on with the end check.
          this.BaseReader.MoveToElement();
          this.state = State.InProcess;
          break;

        case State.Completed:
          return false;
      }

      // Only nodes at the starting depth can close the chunk, and after the first Read such a node
      // is the root's own end tag or the empty root itself.
      if (this.BaseReader.Depth == this.depth)
      {
        if (this.isRootElementEmpty ||
            this.BaseReader.NodeType == XmlNodeType.EndElement)
        {
          this.state = State.Completed;
          // Advancing past the end tag leaves the base reader on whatever follows the chunk, ready
          // for the caller to continue on the outer stream.
          this.BaseReader.Read();
          return false;
        }
      }

      // Deeper nodes are read straight through; if the base stream itself runs out, the chunk is
      // marked finished too.
      bool res = this.BaseReader.Read();
      if (!res)
        this.state = State.Completed;
      return res;
    }
    public override bool ReadAttributeValue()
    {
      return this.BaseReader.ReadAttributeValue();
    }
    /// <summary>
    /// Idle and Completed are answered from the local state, because the base reader is still
    /// positioned on the root or has already moved beyond the chunk.
    /// </summary>
    public override ReadState ReadState
    {
      get
      {
        switch (this.state)
        {
          case State.Idle:
            return ReadState.Initial;
          case State.Completed:
            return ReadState.EndOfFile;
          default:
            return this.BaseReader.ReadState;
        }
      }
    }
    public override void ResolveEntity()
    {
      this.BaseReader.ResolveEntity();
    }
    public override string Value
    {
      get { return this.BaseReader.Value; }
    }
    
    #endregion

    private enum State
    {
      Idle, InProcess, OnAttribute, Completed
    }
  }
}
