/*
 * Unit tests, run by xUnit, for the shared XML, set, range and exception helpers. The XML tests
 * either write to a uniquely named file in the temporary folder or read from an in-memory string.
 * Each chunk test places an XmlReader on an element before wrapping it in XmlChunkReader, so only
 * that element's subtree is read. Those tests check what the chunk yields and also where the outer
 * reader stands afterwards, because the next read continues on the element's sibling. SavedItem is
 * the plain type that every XML test round-trips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using VeltaDex.Global;
using VeltaDex.Print;
using VeltaDex.Tending;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// Has only public fields, which XmlSerializer writes as child elements named after them, as
    /// the exact string expected further down shows.
    /// </summary>
    public class SavedItem
    {
        public string Name;
        public int Value;
    }

    public class GlobalTests
    {
        [Fact]
        public void XmlFileSaverWritesAListThatXmlFileLoaderReadsBack()
        {
            // A fresh GUID name keeps concurrent runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            List<SavedItem> items = new List<SavedItem>
            {
                new SavedItem { Name = "cyan", Value = 1 },
                new SavedItem { Name = "magenta", Value = 2 },
                new SavedItem { Name = "yellow", Value = 3 }
            };
            Assert.True(XmlFileSaver.SaveFile(items, file));
            // The raw text is checked, so the saved document must carry no namespace declaration
            // anywhere.
            Assert.DoesNotContain("xmlns", File.ReadAllText(file));

            List<SavedItem> loaded = XmlFileLoader.LoadFile<SavedItem>(file);
            File.Delete(file);

            // Joining each item as name:value checks order and contents of all three items in one
            // assertion, e.g. the second must read magenta:2.
            Assert.Equal(new[] { "cyan:1", "magenta:2", "yellow:3" }, loaded.Select(i => i.Name + ":" + i.Value));
        }

        [Fact]
        public void ConfigXmlReadsBackThroughTheSectionHandler()
        {
            SavedItem item = new SavedItem { Name = "white", Value = 7 };
            // With no second argument the output keeps an XML declaration naming utf-8; passing
            // true leaves the declaration out.
            string withDeclaration = XmlSerializerSectionHandler.SerializeObjectToConfigXml(item);
            string withoutDeclaration = XmlSerializerSectionHandler.SerializeObjectToConfigXml(item, true);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The saved file's text goes through the same reading loop as the two strings.
            XmlSerializerSectionHandler.SaveObjectToFile(file, item);
            string saved = File.ReadAllText(file);
            File.Delete(file);

            Assert.Contains("encoding=\"utf-8\"", withDeclaration.ToLowerInvariant());
            Assert.DoesNotContain("<?xml", withoutDeclaration);
            // Each form must parse as a document whose root element the section handler turns back
            // into an equal SavedItem; the first two arguments are null, so Create must work from
            // the section node alone.
            foreach (string xml in new[] { withDeclaration, withoutDeclaration, saved })
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);
                SavedItem read = (SavedItem)new XmlSerializerSectionHandler().Create(null, null, document.DocumentElement);
                Assert.Equal("white", read.Name);
                Assert.Equal(7, read.Value);
            }
        }

        /// <summary>
        /// Leaves the reader on the start tag of the first element with the given name, the
        /// position every chunk test starts from.
        /// </summary>
        private static XmlReader ReaderOn(string xml, string element)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xml));
            reader.ReadToFollowing(element);
            return reader;
        }

        [Fact]
        public void XmlChunkReaderReadsOneElementAndStopsBeforeItsSibling()
        {
            // When the chunk is done the outer reader must sit on b, so the chunk consumes a's end
            // tag and nothing after it.
            XmlReader reader = ReaderOn("<r><a x=\"1\"><c>t</c></a><b/></r>", "a");
            XmlChunkReader chunk = new XmlChunkReader(reader);
            List<string> nodes = new List<string>();
            while (chunk.Read())
            {
                // Elements have an empty Value and text nodes an empty LocalName, so entries read
                // "Element:a" for an element and "Text:t" for the text node.
                nodes.Add(chunk.NodeType + ":" + chunk.LocalName + chunk.Value);
            }
            Assert.Equal(new[] { "Element:a", "Element:c", "Text:t", "EndElement:c", "EndElement:a" }, nodes);
            Assert.Equal("b", reader.LocalName);

            // XmlSerializer by default writes namespace declarations on the root element; the
            // exact expected string has none, so the chunk writer must drop them.
            StringWriter text = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment };
            XmlChunkWriter writer = new XmlChunkWriter(XmlWriter.Create(text, settings));
            new System.Xml.Serialization.XmlSerializer(typeof(SavedItem)).Serialize(writer, new SavedItem { Name = "n", Value = 1 });
            // Pushes buffered output into the StringWriter before its text is compared.
            writer.Flush();
            Assert.Equal("<SavedItem><Name>n</Name><Value>1</Value></SavedItem>", text.ToString());
        }

        [Fact]
        public void XmlChunkReaderEndsAtTheElementAfterReadingItsAttributes()
        {
            // A self-closing element with an attribute: visiting the attribute must not keep the
            // chunk from ending at a.
            XmlReader reader = ReaderOn("<r><a x=\"1\"/><b/></r>", "a");
            XmlChunkReader chunk = new XmlChunkReader(reader);
            Assert.True(chunk.Read());
            Assert.True(chunk.MoveToFirstAttribute());
            Assert.Equal("1", chunk.Value);
            // The next Read after the attribute returns false and sets EOF, with the outer reader
            // already moved on to b.
            Assert.False(chunk.Read());
            Assert.True(chunk.EOF);
            Assert.Equal("b", reader.LocalName);

            // Same check with two attributes walked through to the end, leaving the chunk on the
            // last attribute before the final Read.
            reader = ReaderOn("<r><a x=\"1\" y=\"2\"/><b/></r>", "a");
            chunk = new XmlChunkReader(reader);
            Assert.True(chunk.Read());
            while (chunk.MoveToNextAttribute())
            {
            }
            Assert.False(chunk.Read());
            Assert.Equal("b", reader.LocalName);
        }

        [Fact]
        public void XmlSerializerReadsEachElementThroughAChunkReader()
        {
            // Two sibling SavedItem elements; each Deserialize call gets a new chunk over the
            // shared reader, and the loop ends only if the reader lands on r's end tag after the
            // second item.
            XmlReader reader = ReaderOn("<r><SavedItem><Name>a</Name><Value>1</Value></SavedItem><SavedItem><Name>b</Name><Value>2</Value></SavedItem></r>", "SavedItem");
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SavedItem));
            List<string> read = new List<string>();
            // Running on a task with a five-second wait turns a chunk that never reports its end
            // into a failure instead of a hung run.
            Task reading = Task.Run(() =>
            {
                while (reader.NodeType == XmlNodeType.Element)
                {
                    SavedItem item = (SavedItem)serializer.Deserialize(new XmlChunkReader(reader));
                    read.Add(item.Name + ":" + item.Value);
                }
            });
            Assert.True(reading.Wait(5000));
            Assert.Equal(new[] { "a:1", "b:2" }, read);
        }

        [Fact]
        public void ClosingAnUnreadChunkReturnsAndSkipsIt()
        {
            // Close is called with no Read first; it must return within five seconds and move the
            // outer reader past a and its child c onto b.
            XmlReader reader = ReaderOn("<r><a><c/></a><b/></r>", "a");
            XmlChunkReader chunk = new XmlChunkReader(reader);
            Assert.True(Task.Run(() => chunk.Close()).Wait(5000));
            Assert.Equal("b", reader.LocalName);
        }

        [Fact]
        public void SetCombinesSetsAndRefusesDuplicates()
        {
            // Results are sorted before comparing so the tests do not depend on enumeration order;
            // Difference is symmetric here, giving 1 from a and 4 from b.
            Set<int> a = new Set<int> { 1, 2, 3 };
            Set<int> b = new Set<int> { 2, 3, 4 };
            Assert.Equal(new[] { 1, 2, 3, 4 }, a.Union(b).OrderBy(i => i));
            Assert.Equal(new[] { 2, 3 }, a.Intersect(b).OrderBy(i => i));
            Assert.Equal(new[] { 1, 4 }, a.Difference(b).OrderBy(i => i));
            Assert.True(new Set<int> { 2, 3 }.IsSubsetOf(a));
            // Adding an item already present throws rather than being ignored.
            Assert.Throws<SetItemAlreadyExistsException>(() => a.Add(2));
        }

        [Fact]
        public void LongRangeComparesRanges()
        {
            // Both ends count as inside: 10-20 overlaps 20-25 at 20 but not 21-25. Combine takes
            // the lowest start and highest end, 5-20, and a start above the end throws.
            LongRange range = new LongRange(10, 20);
            Assert.True(range.IsAbove(new LongRange(21, 30)));
            Assert.True(new LongRange(21, 30).IsBelow(range));
            Assert.True(new LongRange(12, 20).IsInside(range));
            Assert.False(new LongRange(5, 12).IsInside(range));
            Assert.True(range.DoesOverlap(new LongRange(20, 25)));
            Assert.False(range.DoesOverlap(new LongRange(21, 25)));
            Assert.Equal(new LongRange(5, 20), range.Combine(new LongRange(5, 12)));
            Assert.Throws<ArgumentOutOfRangeException>(() => new LongRange(3, 2));
        }

        [Fact]
        public void ExceptionsShowTheirMessageThroughException()
        {
            // Each type takes its message as a constructor argument, TendingComException after one
            // extra argument, and must expose it through the base Message property.
            Exception[] errors =
            {
                new PrintFailException("head cold"),
                new TendingComException("Cyan", "head cold")
            };
            Assert.All(errors, e => Assert.Equal("head cold", e.Message));
        }
    }
}
