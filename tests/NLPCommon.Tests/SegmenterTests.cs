/*
 * Checks the rule-driven sentence segmenter: the built-in English, German and default rule sets,
 * configs given as objects, JSON files or OmegaT XML files, and per-culture selection of rule
 * sets. `Breaks` gives the character offsets where each new segment starts, and `Segment` gives
 * the text pieces between those offsets. The last test covers how a translator root picks its
 * source culture, and how it falls back to default rules when a rule file can't be read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using NLP.Common.Models;
using NLP.Common.Text;
using Xunit;

namespace NLPCommon.Tests
{
    public class SegmenterTests
    {
        private const string Text = "Dr. Smith opened the valve. It closed again.";

        /// <summary>
        /// One rule set that matches any culture pattern and breaks after a run of periods plus
        /// whitespace, wherever an uppercase letter follows. It defines no abbreviation exceptions,
        /// so "Dr. Smith" is split as well.
        /// </summary>
        private static SegmentationConfig PeriodOnly() => new SegmentationConfig
        {
            RuleSets = { new SegmentationRuleSet { Language = "Any", Pattern = ".*", Rules = { SegmentationRule.Breaking("\\.+\\s+", "\\p{Lu}") } } }
        };

        [Fact]
        public void SentencesBreakButAbbreviationsDoNot()
        {
            // The English rules must keep "Dr." inside the sentence and split only after "valve.",
            // with the trailing space staying on the first segment.
            Assert.Equal(new[] { "Dr. Smith opened the valve. ", "It closed again." }, Segmenter.EN().Segment(Text));
            // The offset counts the space after "valve.": "Dr. Smith opened the valve. " is 28
            // characters long, so the second sentence starts at 28.
            Assert.Equal(new[] { 28 }, Segmenter.Default().Breaks(Text));
            Assert.Equal(new[] { "Siehe li. Seite. ", "Dann rechts." }, Segmenter.DE().Segment("Siehe li. Seite. Dann rechts."));
            // Input made only of whitespace still yields one segment, and that segment is empty
            // rather than the spaces.
            Assert.Equal(new[] { "" }, Segmenter.EN().Segment("  "));
            Assert.Empty(Segmenter.EN().Breaks(""));
        }

        [Fact]
        public void ConfigRulesReplaceTheBuiltInOnes()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, JsonConvert.SerializeObject(PeriodOnly()));

            // With no abbreviation exception, the text splits at 4 ("Dr. |Smith") and at 28, so it
            // gives three segments.
            Assert.Equal(3, Segmenter.FromSegmentationConfig(PeriodOnly()).Segment(Text).Count());
            Assert.Equal(3, Segmenter.FromSegmentationConfig(file).Segment(Text).Count());

            File.WriteAllText(file, JsonConvert.SerializeObject(PeriodOnly().RuleSets));
            Assert.Equal(new[] { 4, 28 }, Segmenter.FromJsonSegmentationConfig(file).Breaks(Text));
        }

        [Fact]
        public void RuleSetsApplyOnlyToTheirCulture()
        {
            var config = PeriodOnly();
            config.RuleSets[0].Pattern = "de-.*";

            // The pattern "de-.*" does not match "en-US", so no rule set applies and no breaks are
            // found at all.
            Assert.Empty(Segmenter.FromSegmentationConfig(config, new CultureInfo("en-US")).Breaks(Text));
            // Switching the culture to "de-DE" makes the rule set apply, which gives the same two
            // breaks, 4 and 28.
            Assert.Equal(2, Segmenter.FromSegmentationConfig(config).ForCultureInfo(new CultureInfo("de-DE")).Breaks(Text).Count());
        }

        [Fact]
        public void OmegaTRulesAreRead()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file,
                "<java><object class=\"Srx\"><void property=\"mappingRules\"><void method=\"add\"><object class=\"MapRule\">" +
                "<void property=\"language\"><string>English</string></void><void property=\"pattern\"><string>EN.*</string></void>" +
                "<void property=\"rules\"><object class=\"java.util.ArrayList\">" +
                "<void method=\"add\"><object class=\"Rule\"><void property=\"beforebreak\"><string>Dr\\.</string></void><void property=\"afterbreak\"><string>\\s</string></void><void property=\"breakRule\"><boolean>false</boolean></void></object></void>" +
                "<void method=\"add\"><object class=\"Rule\"><void property=\"beforebreak\"><string>\\.</string></void><void property=\"afterbreak\"><string>\\s</string></void><void property=\"breakRule\"><boolean>true</boolean></void></object></void>" +
                "</object></void></object></void></void></object></java>");

            // The XML file holds one map rule with two rules: a non-breaking "Dr\." rule listed
            // first, and a breaking "\." rule.
            var segmenter = Segmenter.FromOmegaTSegmentationConfig(file, new CultureInfo("en-US"));

            Assert.Equal("English", segmenter.RuleSets.Single().Language);
            // These rules place the break between the period and the whitespace, not after the
            // whitespace. The break therefore falls at 27, right after "valve.", instead of at 28.
            // "Dr." is kept together by the non-breaking rule.
            Assert.Equal(new[] { 27 }, segmenter.Breaks(Text));
        }

        [Fact]
        public void RootPicksSegmenterAndFallsBackOnBadFile()
        {
            var root = new IPTranslatorRoot { SourceLanguage = "de" };
            // The two-letter language "de" must resolve to the "de-DE" culture, both with built-in
            // rules and with an explicit config.
            Assert.Equal("de-DE", root.GetSourceSegmenter().CultureInfo.Name);
            Assert.Equal("de-DE", root.GetSourceSegmenter(PeriodOnly()).CultureInfo.Name);

            var file = Path.GetTempFileName();
            File.WriteAllText(file, JsonConvert.SerializeObject(PeriodOnly()));
            // A readable rule file is used, so the period-only rules give three segments.
            Assert.Equal(3, root.LoadSourceSegmenterOrDefault(file).Segment(Text).Count());

            File.WriteAllText(file, "{ not json");
            // Malformed JSON, and on the next line a path that does not exist, both fall back to
            // the built-in rules, which give two segments.
            Assert.Equal(2, root.LoadSourceSegmenterOrDefault(file).Segment(Text).Count());
            Assert.Equal(2, root.LoadSourceSegmenterOrDefault("/nowhere/rules.json").Segment(Text).Count());
        }
    }
}
