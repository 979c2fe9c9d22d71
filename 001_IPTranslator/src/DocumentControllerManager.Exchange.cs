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
        private IPTranslatorRoot Root => root ?? throw new InvalidOperationException("The document is not prepared for translation.");

        private IWin32Window Owner => NativeWindow.FromHandle(new IntPtr(Application.ActiveWindow.Hwnd));

        public void ExportSegments()
        {
            var data = Root;
            using (var dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv|TSV (*.tsv)|*.tsv", FileName = Path.GetFileNameWithoutExtension(Document.Name) })
            {
                if (dialog.ShowDialog(Owner) != DialogResult.OK)
                {
                    return;
                }

                using (var writer = new StreamWriter(dialog.FileName))
                {
                    SegmentTable.Write(writer, dialog.FilterIndex == 1 ? ',' : '\t', data.GetSegments(s => !s.FromTranslationMemory));
                }
            }
        }

        public void ImportSegments()
        {
            var data = Root;
            using (var dialog = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv|TSV (*.tsv)|*.tsv" })
            {
                if (dialog.ShowDialog(Owner) != DialogResult.OK)
                {
                    return;
                }

                var controls = SegmentControls().ToDictionary(cc => cc.Tag);
                using (var reader = new StreamReader(dialog.FileName))
                {
                    foreach (var (segId, stage, source, target) in SegmentTable.Read(reader, dialog.FilterIndex == 1 ? ',' : '\t'))
                    {
                        if (controls.TryGetValue(segId, out var cc))
                        {
                            WriteTarget(cc, data.GetSegment(segId).UpdateTarget(target).UpdateStage(stage));
                        }
                    }
                }
            }
            SaveRoot();
        }

        public void ExportTmx()
        {
            var data = Root;
            using (var dialog = new SaveFileDialog { Filter = "Translation memory (*.tmx)|*.tmx", FileName = Path.GetFileNameWithoutExtension(Document.Name) })
            {
                if (dialog.ShowDialog(Owner) != DialogResult.OK)
                {
                    return;
                }

                var segments = data.GetSegments(s => !s.FromTranslationMemory && (s.Stage == Stage.Human || s.Stage == Stage.Approved));
                TranslationMemoryUtils.CreateTmx(data.SourceLanguage, data.TargetLanguage, segments.Select(s => (s.SegId, s.SourceText, s.TargetText)))
                    .Save(dialog.FileName);
            }
        }

        public void ImportTmx()
        {
            var data = Root;
            using (var dialog = new OpenFileDialog { Filter = "Translation memory (*.tmx)|*.tmx", Multiselect = true })
            {
                if (dialog.ShowDialog(Owner) != DialogResult.OK)
                {
                    return;
                }

                foreach (var path in dialog.FileNames)
                {
                    data.AddTranslationMemory(path, true);
                }
            }
            SaveRoot();
        }

        public void ManageTmx()
        {
            using (var dialog = new TranslationMemoriesDialog(Root))
            {
                dialog.ShowDialog(Owner);
            }
            SaveRoot();
        }

        public void ExportXml()
        {
            var data = Root;
            using (var dialog = new SaveFileDialog { Filter = "XML (*.xml)|*.xml", FileName = Path.GetFileNameWithoutExtension(Document.Name) })
            {
                if (dialog.ShowDialog(Owner) != DialogResult.OK)
                {
                    return;
                }

                using (var writer = new StreamWriter(dialog.FileName))
                {
                    IPTranslatorRootSerializer.Write(writer, data);
                }
            }
        }

        /// <summary>Writes a segment's target into its content control, in the stage's colour and the target language, and stores it.</summary>
        private void WriteTarget(Word.ContentControl cc, Segment segment)
        {
            using (RevisionsUtils.TrackingOff(Document))
            {
                cc.Range.Text = segment.TargetText;
                cc.Range.Font.Color = GetColor(segment.Stage);
                cc.Range.LanguageID = State.TargetLanguageId;
            }
            root.UpdateSegment(segment);
        }
    }
}
