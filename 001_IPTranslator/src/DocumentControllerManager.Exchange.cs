/*
 * Moves a document's translation data in and out through files chosen in Windows dialogs: segments
 * as CSV or TSV, reviewed segments as TMX, translation memories added or managed, and the whole
 * data as XML. Each command reads Root before it opens any dialog, and Root throws when the
 * document has no translation data. Segment imports write each changed target back into its
 * content control through WriteTarget. Imports and the memory dialog then save the data once with
 * SaveRoot. For segment tables, the chosen file's extension decides the separator.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IPTranslator.UI;
using IPTranslator.Utils;
using NLP.Common.Models;
using Word = Microsoft.Office.Interop.Word;

namespace IPTranslator
{
    internal partial class DocumentControllerManager
    {
        /// <summary>
        /// Throws instead of returning null, so every command below fails before a dialog opens
        /// when the document was never prepared.
        /// </summary>
        private IPTranslatorRoot Root => root ?? throw new InvalidOperationException("The document is not prepared for translation.");

        private IWin32Window Owner => NativeWindow.FromHandle(new IntPtr(Application.ActiveWindow.Hwnd));

        /// <summary>
        /// Segment tables may be comma- or tab-separated; GetSeparator later decides which from the
        /// chosen file's extension, not from the filter entry picked.
        /// </summary>
        private const string SegmentFiles = "CSV (*.csv)|*.csv|TSV (*.tsv)|*.tsv";
        private const string MemoryFiles = "Translation memory (*.tmx)|*.tmx";

        /// <summary>The files the user chose in the dialog, none if cancelled.</summary>
        private string[] AskFiles(FileDialog dialog)
        {
            using (dialog)
            {
                // A save dialog is prefilled with the document's name without its extension, e.g.
                // report.docx gives report; an open dialog starts blank.
                dialog.FileName = dialog is SaveFileDialog ? Path.GetFileNameWithoutExtension(Document.Name) : "";
                // FileNames is read before the using block disposes the dialog. A cancelled dialog
                // gives an empty array, so the callers' loops run zero times.
                return dialog.ShowDialog(Owner) == DialogResult.OK ? dialog.FileNames : new string[0];
            }
        }

        /// <summary>
        /// Only a .csv extension, in any letter case, gives a comma; every other extension, or
        /// none, gives a tab. Example: Data.CSV gives ',', notes.txt gives a tab.
        /// </summary>
        private static char GetSeparator(string path) => Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase) ? ',' : '\t';

        public void ExportSegments()
        {
            var data = Root;
            foreach (var path in AskFiles(new SaveFileDialog { Filter = SegmentFiles }))
            {
                using (var writer = new StreamWriter(path))
                {
                    // Segments that came from a translation memory are left out, so the table
                    // holds only the document's own segments.
                    SegmentTable.Write(writer, GetSeparator(path), data.GetSegments(s => !s.FromTranslationMemory));
                }
            }
        }

        public void ImportSegments()
        {
            var data = Root;
            // Maps each content control's tag, the segment id, to its control; ToDictionary throws
            // on a repeated tag, which stops the import before any dialog opens.
            var controls = SegmentControls().ToDictionary(cc => cc.Tag);
            foreach (var path in AskFiles(new OpenFileDialog { Filter = SegmentFiles }))
            {
                using (var reader = new StreamReader(path))
                {
                    foreach (var (segId, stage, source, target) in SegmentTable.Read(reader, GetSeparator(path)))
                    {
                        // a row without a translation leaves its segment as it is
                        if (stage != Stage.None && controls.TryGetValue(segId, out var cc))
                        {
                            // Rows whose id has no content control in the document are skipped.
                            // The stored segment takes the row's target and stage, then
                            // WriteTarget puts it into the control and stores it.
                            WriteTarget(cc, data.GetSegment(segId).UpdateTarget(target).UpdateStage(stage));
                        }
                    }
                }
            }
            // Saved once after all files are read, and also when the dialog was cancelled.
            SaveRoot();
        }

        public void ExportTmx()
        {
            var data = Root;
            foreach (var path in AskFiles(new SaveFileDialog { Filter = MemoryFiles }))
            {
                // Only segments a person translated or approved go into the TMX, and none taken
                // from a translation memory.
                var segments = data.GetSegments(s => !s.FromTranslationMemory && (s.Stage == Stage.Human || s.Stage == Stage.Approved));
                // Each translation unit carries the segment id with its source and target text,
                // tagged with the data's two languages.
                TranslationMemoryUtils.CreateTmx(data.SourceLanguage, data.TargetLanguage, segments.Select(s => (s.SegId, s.SourceText, s.TargetText))).Save(path);
            }
        }

        public void ImportTmx()
        {
            var data = Root;
            // Several memories can be chosen at once; each path is added to the data in the order
            // the dialog returns them.
            foreach (var path in AskFiles(new OpenFileDialog { Filter = MemoryFiles, Multiselect = true }))
            {
                data.AddTranslationMemory(path, true);
            }
            SaveRoot();
        }

        public void ManageTmx()
        {
            using (var dialog = new TranslationMemoriesDialog(Root))
            {
                dialog.ShowDialog(Owner);
            }
            // Saved whatever the dialog did, because its Remove and Reload buttons change the data
            // directly.
            SaveRoot();
        }

        public void ExportXml()
        {
            var data = Root;
            foreach (var path in AskFiles(new SaveFileDialog { Filter = "XML (*.xml)|*.xml" }))
            {
                using (var writer = new StreamWriter(path))
                {
                    // Writes the whole data object, not only the segments.
                    IPTranslatorRootSerializer.Write(writer, data);
                }
            }
        }

        /// <summary>Writes a segment's target into its content control, in the stage's colour and the target language, and stores it.</summary>
        private void WriteTarget(Word.ContentControl cc, Segment segment)
        {
            // Revision tracking is turned off for the span of the using block, so replacing the
            // text is not recorded as a tracked change.
            using (RevisionsUtils.TrackingOff(Document))
            {
                cc.Range.Text = segment.TargetText;
                // Clears direct formatting left from the previous target before the stage colour
                // and language are applied.
                cc.Range.Font.Reset();
                cc.Range.Font.Color = GetColor(segment.Stage);
                cc.Range.LanguageID = State.TargetLanguageId;
                // the source's formatting, carried to the target through the alignment
                foreach (var formatted in segment.TargetFormattedRanges.Where(f => f.IsValid && f.Format != null))
                {
                    var format = formatted.Format;
                    // Offsets are relative to the control's start. Example: a control starting at
                    // 100 with a formatted range 4 to 9 formats document positions 104 to 109.
                    var font = Document.Range(cc.Range.Start + formatted.Start, cc.Range.Start + formatted.End).Font;
                    font.Bold = format.Bold ? 1 : 0;
                    font.Italic = format.Italic ? 1 : 0;
                    font.Underline = format.Underlined ? Word.WdUnderline.wdUnderlineSingle : Word.WdUnderline.wdUnderlineNone;
                    font.StrikeThrough = format.StrikedOut ? 1 : 0;
                    font.Superscript = format.Superscript ? 1 : 0;
                    font.Subscript = format.Subscript ? 1 : 0;
                    // Font name and size change only when the format supplies them; otherwise the
                    // reset font stays.
                    if (format.Font?.Ascii != null) font.Name = format.Font.Ascii;
                    if (format.FontSize != null) font.Size = format.FontSize.Value;
                }
            }
            // Stored only after the document text is written, so an exception from Word above
            // leaves the data unchanged.
            root.UpdateSegment(segment);
        }
    }
}
