/*
 * Covers the translation data model: segments with source and target text, word ranges, formatting
 * and an alignment score matrix. It also covers the root document that holds segments, a
 * dictionary, ignored validation errors and translation memories, and the XML serializer that
 * writes and parses the root. `MakeRoot` builds one fully populated segment that several tests
 * reuse. The tests check what survives a round trip, how formatting moves from source to target
 * through the alignment, how older files are migrated, and how memory-backed segments are added
 * and removed.
 */
using System;
using System.IO;
using System.Linq;
using NLP.Common.Models;
using Xunit;

namespace NLPCommon.Tests
{
    public class TranslationDataTests
    {
        /// <summary>
        /// Source words are "The" (0,3), "valve" (4,5) and "opens" (10,5), and target words are
        /// "Das" (0,3), "Ventil" (4,6) and "öffnet" (11,6). The nine bytes form a 3×3 matrix with
        /// 255 on the diagonal, which aligns word i with word i. Only "valve" is bold.
        /// </summary>
        private static IPTranslatorRoot MakeRoot()
        {
            var root = new IPTranslatorRoot { SourceLanguage = "en", TargetLanguage = "de", DocumentCustomRef = "EP01" };
            var bold = new FormattedTextRange { Start = 4, Length = 5, Format = new Format { Bold = true, Font = new Font { Ascii = "Arial" } } };
            var seg = root.EnsureSegment("A1", "The valve opens", new[] { bold });
            seg = seg.UpdateTranslation("Das Ventil öffnet",
                new[] { new TextRange(0, 3), new TextRange(4, 5), new TextRange(10, 5) },
                new[] { new TextRange(0, 3), new TextRange(4, 6), new TextRange(11, 6) },
                new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255 }, Stage.Machine).UpdateMeta("P1", 0);
            root.UpdateSegment(seg);
            root.Dictionary.AddEntry(new DictionaryEntry("valve", "Ventil", false));
            root.IgnoreValidationError("A1", "Missing number");
            return root;
        }

        [Fact]
        public void RootSurvivesWriteAndParse()
        {
            var root = MakeRoot();
            root.AddTranslationMemory("/nowhere/memory.tmx", false);

            // `ToString` writes the root as XML and `Parse` reads it back into a separate root.
            var copy = IPTranslatorRootSerializer.Parse(IPTranslatorRootSerializer.ToString(root));

            Assert.Equal(root.DocumentId, copy.DocumentId);
            Assert.Equal("EP01", copy.DocumentCustomRef);
            var seg = copy.GetSegment("A1");
            Assert.Equal(("Das Ventil öffnet", Stage.Machine, "P1"), (seg.TargetText, seg.Stage, seg.ParId));
            Assert.Equal(new TextRange(4, 6), seg.TargetRanges[1]);
            Assert.Equal(new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255 }, seg.AlignmentScores.ToArray());
            Assert.True(seg.SourceFormattedRanges.Single().Format.Bold);
            Assert.Equal("Arial", seg.SourceFormattedRanges.Single().Format.Font.Ascii);
            Assert.Equal("Ventil", copy.Dictionary.Entries.Single().TargetText);
            Assert.True(copy.ShouldIgnoreValidationError("A1", "Missing number"));
            Assert.Equal("/nowhere/memory.tmx", copy.GetTranslationMemories().Single().Path);
        }

        [Fact]
        public void FormatsCompareByTheirValues()
        {
            var arial = new Format { Bold = true, Font = new Font { Ascii = "Arial" } };

            // By default an empty `HAnsi` counts as equal to an unset one. With `exact: true` it
            // does not, and a different `Ascii` font never compares equal.
            Assert.True(Format.Equals(arial, new Format { Bold = true, Font = new Font { Ascii = "Arial", HAnsi = "" } }));
            Assert.False(Format.Equals(arial, new Format { Bold = true, Font = new Font { Ascii = "Arial", HAnsi = "" } }, exact: true));
            Assert.False(Format.Equals(arial, new Format { Bold = true, Font = new Font { Ascii = "Cambria" } }));
        }

        [Fact]
        public void AlignmentThatDoesNotFitItsRangesIsDropped()
        {
            // Deleting the third target range leaves 3 source ranges and 2 target ranges against 9
            // score bytes. The parser must then drop the alignment instead of keeping a matrix
            // that does not fit. Ranges are written as space-separated "start-length" pairs.
            var xml = IPTranslatorRootSerializer.ToString(MakeRoot()).Replace("trgr=\"0-3 4-6 11-6\"", "trgr=\"0-3 4-6\"");

            Assert.False(IPTranslatorRootSerializer.Parse(xml).GetSegment("A1").HasAlignment);
        }

        [Fact]
        public void UnreadableXmlThrowsInvalidOperation()
        {
            Assert.Throws<InvalidOperationException>(() => IPTranslatorRootSerializer.Read(new StringReader("<nope")));
        }

        [Fact]
        public void VersionOneDictionaryAndNumericIdsAreMigrated()
        {
            // The root has no languages of its own here. They must be taken from the dictionary's
            // `src` and `trg` attributes, and the `lit` flag becomes the entry's third constructor
            // argument.
            var xml = "<GarraNor-IPTranslator Version=\"16777216\">" +
                      "<Dictionaries><Dictionary src=\"en\" trg=\"de\"><e><src>valve</src><trg>Ventil</trg><lit>true</lit></e></Dictionary></Dictionaries>" +
                      "<Segments><seg id=\"42\" src=\"The valve\" stg=\"0\" /></Segments></GarraNor-IPTranslator>";

            var root = IPTranslatorRootSerializer.Parse(xml);

            Assert.Equal(("en", "de"), (root.SourceLanguage, root.TargetLanguage));
            Assert.Equal(new DictionaryEntry("valve", "Ventil", true), root.Dictionary.Entries.Single());
            // The numeric id 42 is migrated to its hexadecimal form 0x2A, left-padded to eight
            // digits.
            Assert.Equal("The valve", root.GetSegment("0000002A").SourceText);
        }

        [Fact]
        public void SegmentsAreKeptInOrderAndReplaced()
        {
            var root = new IPTranslatorRoot();
            root.UpdateSegment(root.EnsureSegment("b", "Second").UpdateMeta("P", 1));
            root.UpdateSegment(root.EnsureSegment("a", "First").UpdateMeta("P", 0));
            // Because "a" already exists, `EnsureSegment` returns it unchanged, and the new source
            // and target are ignored.
            var same = root.EnsureSegment("a", "ignored", null, "Erste");

            Assert.Equal("First", same.SourceText);
            // "b" was added first, but "a" has paragraph index 0, so `GetSegments` lists "a"
            // first.
            Assert.Equal(new[] { "a", "b" }, root.GetSegments().Select(s => s.SegId));
            // A new segment created with a target text starts at the `Machine` stage.
            Assert.Equal(Stage.Machine, root.EnsureSegment("c", "Third", null, "Dritte").Stage);

            root.RemoveSegment("a");
            Assert.Null(root.GetSegment("a"));
            Assert.Equal(2, root.GetSegments().Count);
        }

        [Fact]
        public void TranslationCarriesFormattingThroughTheAlignment()
        {
            var seg = MakeRoot().GetSegment("A1");

            var fmt = seg.TargetFormattedRanges.Single();
            // Bold "valve" (4,5) is aligned to "Ventil", so the bold range moves to the target
            // word's range (4,6).
            Assert.Equal((4, 6), (fmt.Start, fmt.Length));
            Assert.True(fmt.Format.Bold);
            // Scores map 0 to 0.0 and 255 to 1.0. Index [0,1] reads byte 1, which is 0, and the
            // transposed matrix swaps rows and columns.
            Assert.Equal(0.0f, seg.GetDequantizedScores()[0, 1]);
            Assert.Equal(1.0f, seg.GetDequantizedScores(transposed: true)[2, 2]);
        }

        [Fact]
        public void PartlyFormattedWordIsFoundInItsTranslation()
        {
            var part = new FormattedTextRange { Start = 4, Length = 3, Format = new Format { Italic = true } };
            // The italic part covers only "123" inside the source word "123kg" (4,5). That word is
            // aligned to the target word "123kg" at the same place.
            var seg = new Segment("x", "The 123kg load", new[] { part }, "", Stage.None)
                .UpdateTranslation("Die 123kg Last", new[] { new TextRange(4, 5) }, new[] { new TextRange(4, 5) }, new byte[] { 255 }, Stage.Machine);

            // The partial range keeps its offset and length inside the aligned target word instead
            // of widening to the whole word.
            Assert.Equal((4, 3), (seg.TargetFormattedRanges.Single().Start, seg.TargetFormattedRanges.Single().Length));
        }

        [Fact]
        public void SourceAsTranslationTargetAndStageUpdates()
        {
            var seg = new Segment("x", "A B", null, "", Stage.None);
            Assert.False(seg.HasTranslation);

            // The stage is passed as null, and the 2×1 scores {9,9} are replaced by the next call.
            var copied = seg.UpdateTranslation("a b", new[] { new TextRange(0, 1), new TextRange(2, 1) }, new[] { new TextRange(0, 1) }, new byte[] { 9, 9 }, null)
                .SetSourceAsTranslation(Stage.Human);
            Assert.Equal(("A B", Stage.Human), (copied.TargetText, copied.Stage));
            // Copying the source makes both sides the two source words, so the alignment becomes
            // the 2×2 identity.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, copied.AlignmentScores.ToArray());

            var edited = copied.UpdateTarget("X Y", null);
            Assert.Equal("X Y", edited.TargetText);
            // Editing the target with no new ranges clears the alignment.
            Assert.False(edited.HasAlignment);
            Assert.Equal(Stage.Approved, edited.UpdateStage(Stage.Approved).Stage);
            // Zero source ranges against one target range and one score byte must throw, either
            // from `UpdateTranslation` or from the dequantization inside the same lambda.
            Assert.Throws<ArgumentOutOfRangeException>(() => seg.UpdateTranslation("a", new TextRange[0], new[] { new TextRange(0, 1) }, new byte[] { 1 }, null).GetDequantizedScores());
        }

        [Fact]
        public void IgnoredValidationErrorsAreRestored()
        {
            var root = new IPTranslatorRoot();
            // Ignored errors are keyed by the pair of segment id and message, so each of the
            // following checks needs both values to match.
            root.IgnoreValidationError("s1", "Number missing");
            root.IgnoreValidationError("s2", "Term missing");

            Assert.True(root.ShouldIgnoreValidationError("s1", "Number missing"));
            Assert.False(root.ShouldIgnoreValidationError("s1", "Term missing"));
            Assert.False(root.ShouldIgnoreValidationError("s2", "Number missing"));

            // Restoring "s1" clears only that segment's entries, while
            // `RestoreAllValidationErrors` clears every entry.
            root.RestoreValidationErrors("s1");
            Assert.False(root.ShouldIgnoreValidationError("s1", "Number missing"));
            Assert.True(root.ShouldIgnoreValidationError("s2", "Term missing"));

            root.RestoreAllValidationErrors();
            Assert.False(root.ShouldIgnoreValidationError("s2", "Term missing"));
        }

        [Fact]
        public void TranslationMemoryRoundTripKeepsIdsAndSkipsOtherLanguages()
        {
            var path = Path.Combine(Path.GetTempPath(), $"tm-{Guid.NewGuid()}.tmx");
            var tmx = TranslationMemoryUtils.CreateTmx("en", "de", new[] { ("s1", "The valve", "Das Ventil"), ("s2", "The pipe", "Das Rohr") });
            // This unit has only a French variant, so loading it as English to German must skip
            // it.
            var french = new System.Xml.Linq.XElement("tu", new System.Xml.Linq.XAttribute("tuid", "s3"),
                new System.Xml.Linq.XElement("tuv", new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xml + "lang", "fr"), new System.Xml.Linq.XElement("seg", "La vanne")));
            tmx.Descendants("body").Single().Add(french);
            tmx.Save(path);

            // Only the two English–German units come back, and they come back in the order s2, s1.
            Assert.Equal(new[] { ("s2", "The pipe", "Das Rohr"), ("s1", "The valve", "Das Ventil") }, TranslationMemoryUtils.Load(path, "en", "de").ToArray());

            var root = new IPTranslatorRoot { SourceLanguage = "en", TargetLanguage = "de" };
            root.AddTranslationMemory(path, true);
            root.LoadTranslationMemory(path, true);
            // Segments loaded from a memory take the id "path?tuid".
            Assert.Equal(new[] { path + "?s1", path + "?s2" }, root.GetSegments().Select(s => s.SegId).OrderBy(s => s));
            // Memory segments are not written into the root's XML.
            Assert.DoesNotContain("<seg ", IPTranslatorRootSerializer.ToString(root));

            // Removing the memory removes its segments together with its entry in the memory list.
            root.RemoveTranslationMemory(path);
            Assert.Empty(root.GetSegments());
            Assert.Empty(root.GetTranslationMemories());
        }

        [Fact]
        public void MissingMemoryFileIsReportedOnTheMemory()
        {
            var root = new IPTranslatorRoot { SourceLanguage = "en", TargetLanguage = "de" };
            // A missing file does not throw here. The failure shows up as `IsLoaded` being false
            // and `Error` being set on the memory.
            root.AddTranslationMemory("/nowhere/missing.tmx", true);

            var tm = root.GetTranslationMemories().Single();
            Assert.False(tm.IsLoaded);
            Assert.NotNull(tm.Error);
        }
    }
}
