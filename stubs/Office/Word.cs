// Stand-in for the Word object model (Microsoft.Office.Interop.Word) and Office's custom XML parts
// (Microsoft.Office.Core): a plain text document with the members the add-in and its tests call. The document
// is a string whose paragraphs end with '\r', the last one with the final paragraph mark that stays; ranges are
// positions in it and follow its edits as in Word, and paragraphs, tables and cells hand out a new range on each
// call; content controls are tagged ranges (a control's range is its own, with its character formatting as plain
// values); an inline shape or formula is one character in the text, kept with the XML it came with; tables hold
// their cells' text apart. WordOpenXML and InsertXML speak flat OPC with the text, paragraphs, content controls,
// drawings (w:drawing runs) and formulas (m:oMath, m:oMathPara). No layout, and no image data beyond the XML.
// The add-in handles WindowSelectionChange, which nothing here raises: its handler reaches WPF.
#pragma warning disable CS0067
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public class CustomXMLPart
    {
        private readonly CustomXMLParts parts;

        public string XML { get; }

        internal CustomXMLPart(CustomXMLParts parts, string xml)
        {
            this.parts = parts;
            XML = xml;
        }

        public void Delete() => parts.Remove(this);
    }

    public class CustomXMLParts : IEnumerable<CustomXMLPart>
    {
        private readonly List<CustomXMLPart> parts = new List<CustomXMLPart>();

        public CustomXMLPart Add(string XML)
        {
            var part = new CustomXMLPart(this, XML);
            parts.Add(part);
            return part;
        }

        internal void Remove(CustomXMLPart part) => parts.Remove(part);

        public IEnumerator<CustomXMLPart> GetEnumerator() => parts.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Microsoft.Office.Interop.Word
{
    public enum WdColor { wdColorAutomatic = -16777216, wdColorDarkBlue = 8388608, wdColorOrange = 26367, wdColorRed = 255 }
    public enum WdLanguageID { wdEnglishUS = 1033, wdFrench = 1036, wdGerman = 1031 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }
    public enum WdUnits { wdCharacter = 1 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdFindWrap { wdFindStop = 0 }
    public enum WdBreakType { wdPageBreak = 7 }
    public enum WdAutoFitBehavior { wdAutoFitWindow = 2 }
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1 }

    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();

    public class Window
    {
        public int Hwnd { get; set; }
    }

    public class Selection
    {
        public Range Range { get; set; }
    }

    /// <summary>
    /// Word itself: its documents, the active window and selection, and its events.
    /// </summary>
    public class Application
    {
        public Documents Documents { get; }
        public Document ActiveDocument => Documents.LastOrDefault();
        public Window ActiveWindow { get; } = new Window { Hwnd = 1 };
        public Selection Selection { get; } = new Selection();

        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;

        public Application()
        {
            Documents = new Documents(this);
        }

        internal void RaiseDocumentChange() => DocumentChange?.Invoke();
    }

    public class Documents : IEnumerable<Document>
    {
        private readonly Application application;
        private readonly List<Document> documents = new List<Document>();

        internal Documents(Application application)
        {
            this.application = application;
        }

        public Document Add()
        {
            var document = new Document { Name = $"Document{documents.Count + 1}" };
            documents.Add(document);
            application.Selection.Range = document.Range(0, 0);
            application.RaiseDocumentChange();
            return document;
        }

        public IEnumerator<Document> GetEnumerator() => documents.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Document
    {
        private readonly StringBuilder text = new StringBuilder("\r");
        private readonly List<WeakReference<Range>> ranges = new List<WeakReference<Range>>();
        internal readonly List<ContentControl> contentControls = new List<ContentControl>();
        /// <summary>The inline shapes and formulas: one character each, with the XML that stands for it.</summary>
        internal readonly List<(Range Range, XElement Xml)> pieces = new List<(Range, XElement)>();

        public string Name { get; set; }
        public bool TrackRevisions { get; set; }
        public bool ShowRevisions { get; set; } = true;
        public Core.CustomXMLParts CustomXMLParts { get; } = new Core.CustomXMLParts();
        public Tables Tables { get; }
        public Paragraphs Paragraphs { get; }
        public Range Content => Range(0, text.Length);
        public ContentControls ContentControls => Content.ContentControls;

        public Document()
        {
            Tables = new Tables(this);
            Paragraphs = new Paragraphs(this);
        }

        public Range Range(int start, int end)
        {
            var range = new Range(this, start, end);
            ranges.Add(new WeakReference<Range>(range));
            return range;
        }

        internal string GetText(int start, int end) => text.ToString(start, end - start);

        /// <summary>
        /// Replaces the text between two positions, with the pieces, content controls and tables inside it; ranges behind it
        /// move, ranges around it grow or shrink. As in Word, text inserted at a range's start goes before it, at its end
        /// after it.
        /// </summary>
        internal void Replace(int start, int end, string value)
        {
            pieces.RemoveAll(p => p.Range.Start >= start && p.Range.Start < end);
            contentControls.RemoveAll(c => c.Range.Start >= start && c.Range.End <= end && c.Range.End - c.Range.Start < end - start);
            Tables.tables.RemoveAll(t => start < end && t.Range.Start >= start && t.Range.End <= end);
            text.Remove(start, end - start).Insert(start, value);
            var delta = value.Length - (end - start);
            ranges.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weak in ranges)
            {
                weak.TryGetTarget(out var range);
                if (range.Start >= end) range.Start += delta;
                else if (range.Start > start) range.Start = start;
                if (range.End > end || (range.End == end && start < end)) range.End += delta;
                else if (range.End > start) range.End = start + value.Length;
                range.End = Math.Max(range.End, range.Start);
            }
        }
    }

    /// <summary>A range's character formatting, as plain values.</summary>
    public class Font
    {
        public WdColor Color { get; set; } = WdColor.wdColorAutomatic;
        public int Bold { get; set; }
        public int Italic { get; set; }
        public WdUnderline Underline { get; set; }
        public int StrikeThrough { get; set; }
        public int Superscript { get; set; }
        public int Subscript { get; set; }
        public string Name { get; set; }
        public float Size { get; set; }

        /// <summary>Removes the manual character formatting.</summary>
        public void Reset()
        {
            Color = WdColor.wdColorAutomatic;
            Bold = Italic = StrikeThrough = Superscript = Subscript = 0;
            Underline = WdUnderline.wdUnderlineNone;
            Name = null;
            Size = 0;
        }
    }

    public class Find
    {
        private readonly Range range;

        internal Find(Range range)
        {
            this.range = range;
        }

        /// <summary>Moves the range to the first match of the text (^p is a paragraph mark).</summary>
        public bool Execute(object FindText = null, object Forward = null, object Wrap = null, object ReplaceWith = null)
        {
            var index = range.Text.IndexOf(((string)FindText).Replace("^p", "\r"), StringComparison.Ordinal);
            if (index < 0) return false;
            range.End = range.Start + index + ((string)FindText).Replace("^p", "\r").Length;
            range.Start += index;
            return true;
        }
    }

    public class Range
    {
        private static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private static readonly XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        private static readonly XNamespace m = "http://schemas.openxmlformats.org/officeDocument/2006/math";

        internal Document Document { get; }
        public int Start { get; set; }
        public int End { get; set; }
        public Font Font { get; } = new Font();
        public WdLanguageID LanguageID { get; set; }
        public Find Find => new Find(this);
        public InlineShapes InlineShapes => new InlineShapes(Pieces(false).Select(r => new InlineShape(r)));
        public OMaths OMaths => new OMaths(Pieces(true).Select(r => new OMath(r)));
        public ContentControls ContentControls => new ContentControls(this);
        public Paragraphs Paragraphs => new Paragraphs(Document, this);

        internal Range(Document document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
        }

        public string Text
        {
            get => Document.GetText(Start, End);
            set
            {
                var start = Start;
                Document.Replace(Start, End, value ?? "");
                Start = start;
            }
        }

        /// <summary>The ranges of the pieces inside this range: formulas or inline shapes.</summary>
        private IEnumerable<Range> Pieces(bool math) => Document.pieces
            .Where(p => p.Range.Start >= Start && p.Range.End <= End && (p.Xml.Name.Namespace == m) == math)
            .OrderBy(p => p.Range.Start).Select(p => Document.Range(p.Range.Start, p.Range.End)).ToList();

        public ContentControl ParentContentControl => Document.contentControls
            .Where(c => c.Range.Start <= Start && End <= c.Range.End).OrderBy(c => c.Range.End - c.Range.Start).FirstOrDefault();

        public void InsertBefore(string text)
        {
            var start = Start;
            Document.Replace(Start, Start, text);
            Start = start;
        }

        public void InsertBreak(WdBreakType type) => Text = "\f";

        /// <summary>Deletes the text; the document's final paragraph mark stays, as in Word.</summary>
        public void Delete() => Document.Range(Start, Math.Max(Start, Math.Min(End, Document.Content.End - 1))).Text = "";

        /// <summary>As in Word, a range collapsed to its end stands before the document's final paragraph mark, not after it.</summary>
        public void Collapse(object direction)
        {
            if ((WdCollapseDirection)direction == WdCollapseDirection.wdCollapseStart) End = Start; else Start = End = Math.Min(End, Document.Content.End - 1);
        }

        public void Collapse(ref object direction) => Collapse(direction);

        public void MoveStart(WdUnits unit, int count) => Start = Math.Max(0, Math.Min(End, Start + count));

        public void MoveEnd(WdUnits unit, int count) => End = Math.Max(Start, Math.Min(Document.Content.End, End + count));

        public void MoveEnd(ref object unit, ref object count) => MoveEnd((WdUnits)unit, (int)count);

        /// <summary>
        /// The range as a flat OPC package: its paragraphs, with its content controls as tagged w:sdt elements and its
        /// pieces as the XML they came with.
        /// </summary>
        public string WordOpenXML
        {
            get
            {
                var body = new XElement(w + "body");
                var start = Start;
                foreach (var part in Text.Split('\r'))
                {
                    var par = new XElement(w + "p");
                    var pos = start;
                    foreach (var cc in Document.contentControls.Where(c => c.Range.Start >= start && c.Range.End <= start + part.Length).OrderBy(c => c.Range.Start))
                    {
                        par.Add(Content(pos, cc.Range.Start),
                            new XElement(w + "sdt", new XElement(w + "sdtPr", new XElement(w + "tag", new XAttribute(w + "val", cc.Tag ?? ""))),
                                new XElement(w + "sdtContent", Content(cc.Range.Start, cc.Range.End))));
                        pos = cc.Range.End;
                    }
                    par.Add(Content(pos, start + part.Length));
                    body.Add(par);
                    start += part.Length + 1;
                }
                if (Text.EndsWith("\r")) body.LastNode.Remove();
                return new XDocument(new XElement(pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", pkg),
                    new XElement(pkg + "part", new XAttribute(pkg + "name", "/word/document.xml"),
                        new XElement(pkg + "xmlData", new XElement(w + "document", new XAttribute(XNamespace.Xmlns + "w", w), body))))).ToString();
            }
        }

        /// <summary>The text between two positions as runs, and the pieces in it.</summary>
        private IEnumerable<XElement> Content(int from, int to)
        {
            foreach (var piece in Document.pieces.Where(p => p.Range.Start >= from && p.Range.Start < to).OrderBy(p => p.Range.Start))
            {
                yield return Run(Document.GetText(from, piece.Range.Start));
                yield return new XElement(piece.Xml);
                from = piece.Range.End;
            }
            yield return Run(Document.GetText(from, to));
        }

        private static XElement Run(string text) => text.Length == 0 ? null
            : new XElement(w + "r", new XElement(w + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text));

        /// <summary>
        /// Replaces the range, and the content controls in it, with the paragraphs of a flat OPC package or document: their
        /// text, tagged content controls, and pieces (a drawing's run, a formula) as one character each.
        /// </summary>
        public void InsertXML(string XML)
        {
            var start = Start;
            var sb = new StringBuilder();
            var controls = new List<(int start, int end, string tag)>();
            var pieces = new List<(int at, XElement xml)>();
            foreach (var par in XDocument.Parse(XML).Descendants(w + "body").Elements(w + "p"))
            {
                if (sb.Length > 0) sb.Append('\r');
                foreach (var element in par.Elements())
                {
                    var from = sb.Length;
                    if (element.Name.Namespace == m || element.Descendants(w + "drawing").Any())
                    {
                        pieces.Add((from, element));
                        sb.Append('\u0001');
                        continue;
                    }
                    sb.Append(string.Concat(element.Descendants(w + "t").Select(t => t.Value)));
                    if (element.Name == w + "sdt")
                        controls.Add((from, sb.Length, (string)element.Element(w + "sdtPr")?.Element(w + "tag")?.Attribute(w + "val")));
                }
            }
            Document.contentControls.RemoveAll(c => c.Range.Start >= Start && c.Range.End <= End);
            Text = sb.ToString();
            foreach (var (from, to, tag) in controls)
                Document.Range(start + from, start + to).ContentControls.Add(WdContentControlType.wdContentControlRichText).Tag = tag;
            foreach (var (at, xml) in pieces)
                Document.pieces.Add((Document.Range(start + at, start + at + 1), xml));
        }
    }

    public class ContentControl
    {
        public Range Range { get; }
        public string Tag { get; set; }

        internal ContentControl(Range range)
        {
            Range = range;
        }

        /// <summary>Removes the control; its text stays unless DeleteContents.</summary>
        public void Delete(bool DeleteContents = false)
        {
            if (DeleteContents) Range.Delete();
            Range.Document.contentControls.Remove(this);
        }
    }

    /// <summary>The content controls inside a range.</summary>
    public class ContentControls : IEnumerable<ContentControl>
    {
        private readonly Range range;

        internal ContentControls(Range range)
        {
            this.range = range;
        }

        private List<ContentControl> Items => range.Document.contentControls
            .Where(c => c.Range.Start >= range.Start && c.Range.End <= range.End).OrderBy(c => c.Range.Start).ToList();

        public int Count => Items.Count;

        public ContentControl Add(WdContentControlType type)
        {
            var control = new ContentControl(range.Document.Range(range.Start, range.End));
            range.Document.contentControls.Add(control);
            return control;
        }

        public IEnumerator<ContentControl> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Paragraph
    {
        private readonly Range range;

        /// <summary>A new range on each call, as in Word: moving it leaves the paragraph as it is.</summary>
        public Range Range => range.Document.Range(range.Start, range.End);

        internal Paragraph(Range range)
        {
            this.range = range;
        }
    }

    /// <summary>The paragraphs of the document, each ending with its paragraph mark.</summary>
    public class Paragraphs : IEnumerable<Paragraph>
    {
        private readonly Document document;
        private readonly Range range;

        internal Paragraphs(Document document, Range range = null)
        {
            this.document = document;
            this.range = range;
        }

        private List<Paragraph> Items
        {
            get
            {
                var list = new List<Paragraph>();
                var text = document.Content.Text;
                for (int start = 0, end; start < text.Length; start = end)
                {
                    end = text.IndexOf('\r', start) + 1;
                    if (end == 0) end = text.Length;
                    if (range == null || (start <= range.End && end > range.Start))
                        list.Add(new Paragraph(document.Range(start, end)));
                }
                return list;
            }
        }

        public Paragraph First => Items.First();

        public Paragraph Add()
        {
            var end = document.Content.End;
            document.Range(end, end).Text = "\r";
            return Items.Last();
        }

        public IEnumerator<Paragraph> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InlineShape
    {
        public Range Range { get; }

        internal InlineShape(Range range)
        {
            Range = range;
        }
    }

    public class OMath
    {
        public Range Range { get; }

        internal OMath(Range range)
        {
            Range = range;
        }
    }

    public class InlineShapes : List<InlineShape>
    {
        internal InlineShapes(IEnumerable<InlineShape> shapes) : base(shapes) { }

        public new InlineShape this[int index] => base[index - 1];
    }

    public class OMaths : List<OMath>
    {
        internal OMaths(IEnumerable<OMath> formulas) : base(formulas) { }

        public new OMath this[int index] => base[index - 1];
    }

    /// <summary>A table cell: a document of its own, whose whole content is its range (a new one on each call).</summary>
    public class Cell
    {
        private readonly Document document = new Document();

        public Range Range => document.Content;
    }

    public class Row
    {
        private readonly Table table;
        private readonly List<Cell> cells;

        internal Row(Table table, int columns)
        {
            this.table = table;
            cells = Enumerable.Range(0, columns).Select(_ => new Cell()).ToList();
        }

        public Cells Cells => new Cells(cells);

        public void Delete() => table.RowList.Remove(this);
    }

    public class Cells
    {
        private readonly List<Cell> cells;

        internal Cells(List<Cell> cells)
        {
            this.cells = cells;
        }

        public Cell this[int index] => cells[index - 1];
    }

    public class Rows : IEnumerable<Row>
    {
        private readonly Table table;

        internal Rows(Table table)
        {
            this.table = table;
        }

        public Row this[int index] => table.RowList[index - 1];

        public Row Add()
        {
            var row = new Row(table, table.Columns.Count);
            table.RowList.Add(row);
            return row;
        }

        public IEnumerator<Row> GetEnumerator() => table.RowList.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Columns
    {
        public int Count { get; internal set; }
    }

    /// <summary>A table placed at a range of the document; its cells hold their own text.</summary>
    public class Table
    {
        internal readonly List<Row> RowList = new List<Row>();
        private readonly Range range;

        public Range Range => range.Document.Range(range.Start, range.End);
        public string Descr { get; set; }
        public bool AllowAutoFit { get; set; }
        public Columns Columns { get; } = new Columns();
        public Rows Rows => new Rows(this);

        internal Table(Range range, int rows, int columns)
        {
            this.range = range;
            Columns.Count = columns;
            for (int i = 0; i < rows; i++) Rows.Add();
        }

        public void AutoFitBehavior(WdAutoFitBehavior behavior) { }

        public void AutoFormat(object AutoFit = null) { }
    }

    public class Tables : IEnumerable<Table>
    {
        private readonly Document document;
        internal readonly List<Table> tables = new List<Table>();

        internal Tables(Document document)
        {
            this.document = document;
        }

        public Table Add(Range range, int NumRows, int NumColumns)
        {
            var table = new Table(document.Range(range.Start, range.End), NumRows, NumColumns);
            tables.Add(table);
            return table;
        }

        public IEnumerator<Table> GetEnumerator() => tables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
