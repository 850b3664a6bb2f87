using System.Collections.Generic;
using VeltaDex.Image;

namespace CppTypes
{
    /// <summary>
    /// A print mode as PrintModes.xml holds it: the passes, resolution and direction it prints
    /// with, and the chain of control blocks the passes follow.
    /// </summary>
    public class PrintMode
    {
        public string Name { get; set; }
        public int NumberOfPasses { get; set; }
        public double ImageVerticalDPI { get; set; }
        public PrintDirection Direction { get; set; }
        public int HorizontalInterlace { get; set; }
        public List<PrintPassControlBlock> ControlBlockList { get; set; } = new List<PrintPassControlBlock>();
    }

    /// <summary>
    /// One pass: the blank lines put before it, the image and media advance after it, the next
    /// block in the chain and whether the pass prints in reverse.
    /// </summary>
    public class PrintPassControlBlock
    {
        public int PrependedBlankLineCount { get; set; }
        public int PostPrintImageAdvance { get; set; }
        public int PostPrintMediaAdvance { get; set; }
        public int NextControlBlockIndex { get; set; }
        public bool PrintReverseFlag { get; set; }
    }
}
