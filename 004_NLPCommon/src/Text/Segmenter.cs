namespace NLP.Common.Text
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using Newtonsoft.Json;

    /// <summary>
    /// Splits strings in words. Uses regular expressions and <seealso cref="CultureInfo"/> to figure out how and when things are to be split.
    /// </summary>
    public class Segmenter
    {
        /// <summary>
        /// Gets the culture information used to identify the correct rule sets given their patterns.
        /// </summary>
        public CultureInfo CultureInfo { get; }

        /// <summary>
        /// Gets the rule-sets used to split strings.
        /// </summary>
        public List<SegmentationRuleSet> RuleSets { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ruleSets">The rule sets for segmentation. If null, the default rule set is used.</param>
        /// <param name="cultureInfo">The culture information. LEAVE THIS EMPTY! Use .ForCultureInfo(..) to get a new Segmenter which uses the given culture info.</param>
        public Segmenter(IReadOnlyList<SegmentationRuleSet> ruleSets = null, CultureInfo cultureInfo = null)
        {
            // The list is copied, but the rule-set objects are shared with the caller and with
            // every segmenter made by ForCultureInfo.
            RuleSets = ruleSets?.ToList() ?? new List<SegmentationRuleSet>()
            {
                SegmentationRuleSet.Default()
            };

            CultureInfo = cultureInfo;
            // The rule order is fixed here. Later changes to RuleSets, or to a rule set's Rules,
            // do not reach this instance; use ForCultureInfo or a new Segmenter to pick them up.
            orderedRules = GetRules(RuleSets, CultureInfo);
        }

        private static List<SegmentationRule> GetRules(List<SegmentationRuleSet> ruleSets, CultureInfo cultureInfo)
        {
            List<SegmentationRule> rules = new List<SegmentationRule>();

            // Find all applicable rule sets - this creates an implicit order that might work depening on rule sets

            foreach (var ruleSet in ruleSets)
            {
                // With no culture, every rule set is merged whatever its Pattern. Otherwise the
                // Pattern is an unanchored, case-insensitive match against the culture name, so
                // "de-.*" selects "de-DE".
                if ((cultureInfo == null) || Regex.IsMatch(cultureInfo.Name, ruleSet.Pattern, RegexOptions.IgnoreCase))
                {
                    // OrderBy is stable, so rules with equal priority keep rule-set order first
                    // and then list order. With Default listed before DE, Default's Normal rules
                    // run before DE's.
                    rules.AddRange(ruleSet.Rules);
                }
            }

            // Don't overthink things: just order them by priority. That's what we have them for.
            return rules.OrderBy(r => r.Priority).ToList();
        }

        private List<SegmentationRule> orderedRules;

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> with default settings.
        /// </summary>
        /// <returns>A default <seealso cref="Segmenter"/>.</returns>
        public static Segmenter Default()
        {
            return new Segmenter(
                new List<SegmentationRuleSet>()
                {
                    SegmentationRuleSet.Default()
                },
                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> with settings for the German culture.
        /// </summary>
        /// <returns>A <seealso cref="Segmenter"/> for the "de-DE" culture.</returns>
        public static Segmenter DE()
        {
            return new Segmenter(
                new List<SegmentationRuleSet>()
                {
                    SegmentationRuleSet.Default(),
                    SegmentationRuleSet.DE()
                },
                new CultureInfo("de-DE"));
        }

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> with settings for the U.S. English culture.
        /// </summary>
        /// <returns>A <seealso cref="Segmenter"/> for the "en-US" culture.</returns>
        public static Segmenter EN()
        {
            return new Segmenter(
                new List<SegmentationRuleSet>()
                {
                    SegmentationRuleSet.Default(),
                    SegmentationRuleSet.EN()
                },
                new CultureInfo("en-US"));
        }

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> from a JSON serialization of a <seealso cref="SegmentationConfig"/>.
        /// </summary>
        /// <param name="file">The serialized <see cref="SegmentationConfig"/>.</param>
        /// <param name="cultureInfo">The target culture. LEAVE THIS NULL! Use .ForCultureInfo(..) to fix this.</param>
        /// <returns>A <seealso cref="Segmenter"/> using the <seealso cref="SegmentationRuleSet">rule-sets</seealso> of the <seealso cref="SegmentationConfig"/>.</returns>
        public static Segmenter FromSegmentationConfig(string file, CultureInfo cultureInfo = null)
        {
            return Segmenter.FromSegmentationConfig(JsonConvert.DeserializeObject<SegmentationConfig>(File.ReadAllText(file)), cultureInfo);
        }

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> from a <seealso cref="SegmentationConfig"/>.
        /// </summary>
        /// <param name="config">The <see cref="SegmentationConfig"/> which contains the <seealso cref="SegmentationRuleSet"/>s.</param>
        /// <param name="cultureInfo">The target culture. LEAVE THIS NULL! Use .ForCultureInfo(..) to fix this.</param>
        /// <returns>A <seealso cref="Segmenter"/> using the <seealso cref="SegmentationRuleSet">rule-sets</seealso> of the <seealso cref="SegmentationConfig"/>.</returns>
        public static Segmenter FromSegmentationConfig(SegmentationConfig config, CultureInfo cultureInfo = null)
        {
            return new Segmenter(config.RuleSets, cultureInfo);
        }

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> from a OmegaT configuration file.
        /// </summary>
        /// <param name="file">The serialized <see cref="SegmentationConfig"/>.</param>
        /// <param name="cultureInfo">The target culture. LEAVE THIS NULL! Use .ForCultureInfo(..) to fix this.</param>
        /// <returns>A <seealso cref="Segmenter"/> using the <seealso cref="SegmentationRuleSet">rule-sets</seealso> of the <seealso cref="SegmentationConfig"/>.</returns>
        public static Segmenter FromOmegaTSegmentationConfig(string file, CultureInfo cultureInfo = null)
        {
            var ruleSets = new List<SegmentationRuleSet>();

            XDocument doc;
            // A DOCTYPE is skipped instead of failing the load, and with no resolver nothing
            // external is fetched.
            using (var reader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                doc = XDocument.Load(reader);
            }

            // The path is relative to the document, so the root element must be "java".
            var mappings = doc.XPathSelectElements("java/object/void[@property='mappingRules']/void/object");

            // Priorities count up by one per rule across all mappings, so file order becomes
            // application order. With 3 rules in the first mapping and 2 in the second, they get
            // 200 to 204. The 101st rule reaches 300 and ties with Low.
            var priority = SegmentationRuleSet.Priorities.Normal; // prio (if none is set, than all these rules should be considered "normal", the should stay close most of the time)

            foreach (var mapping in mappings)
            {
                var language = (string)mapping.XPathSelectElement("void[@property='language']/string");
                var pattern = (string)mapping.XPathSelectElement("void[@property='pattern']/string");

                var ruleSet = new SegmentationRuleSet()
                {
                    Language = language,
                    Pattern = pattern,
                };

                var rules = mapping.XPathSelectElements("void[@property='rules']/object/void/object");

                foreach (var rule in rules)
                {
                    var beforeBreak = (string)rule.XPathSelectElement("void[@property='beforebreak']/string");
                    var afterBreak = (string)rule.XPathSelectElement("void[@property='afterbreak']/string");
                    // A rule without a breakRule element is read as non-breaking.
                    var breakRule = ((bool?)rule.XPathSelectElement("void[@property='breakRule']/boolean")).GetValueOrDefault();

                    var segRule = new SegmentationRule()
                    {
                        BeforeBreak = beforeBreak,
                        AfterBreak = afterBreak,
                        Break = breakRule,
                        Priority = priority++
                    };

                    ruleSet.Rules.Add(segRule);
                }

                ruleSets.Add(ruleSet);
            }

            return new Segmenter(ruleSets, cultureInfo);
        }

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> from JSON serialized list of <seealso cref="SegmentationRuleSet">rule-sets</seealso>.
        /// </summary>
        /// <param name="file">The serialized <see cref="SegmentationRuleSet">rule-sets</see>.</param>
        /// <param name="cultureInfo">The target culture. LEAVE THIS NULL! Use .ForCultureInfo(..) to fix this.</param>
        /// <returns>A <seealso cref="Segmenter"/> using the <seealso cref="SegmentationRuleSet">rule-sets</seealso> in the file.</returns>
        public static Segmenter FromJsonSegmentationConfig(string file, CultureInfo cultureInfo = null)
        {
            return new Segmenter(JsonConvert.DeserializeObject<List<SegmentationRuleSet>>(File.ReadAllText(file)), cultureInfo);
        }

        /// <summary>
        /// Creates a new <see cref="Segmenter"/> with the given <seealso cref="CultureInfo"/>.
        /// </summary>
        /// <param name="cultureInfo">The target <seealso cref="CultureInfo"/> used to identify the rule sets that are used to define the splitting procedure.</param>
        /// <returns>A new <seealso cref="Segmenter"/> using the given culture info.</returns>
        public Segmenter ForCultureInfo(CultureInfo cultureInfo)
        {
            return new Segmenter(RuleSets, cultureInfo);
        }

        /// <summary>
        /// Segments multiple lines of text by sentences.
        /// </summary>
        /// <param name="lines">The lines of text.</param>
        /// <returns>An <seealso cref="IEnumerable{String}">IEnumerable&lt;string&gt;</seealso> of sentences.</returns>
        public IEnumerable<string> Segment(string[] lines)
        {
            // Each line is segmented on its own, so no segment spans two lines.
            return lines.SelectMany(line => Segment(line));
        }

        /// <summary>
        /// Segments a given <paramref name="text"/> given the <seealso cref="SegmentationRuleSet">rule-sets</seealso> and the target <seealso cref="CultureInfo"/>.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>A IEnumerable&lt;string&gt; of words.</returns>
        public IEnumerable<string> Segment(string text)
        {
            // Empty or whitespace-only input yields exactly one empty string rather than nothing,
            // so the array overload returns one entry per blank line.
            if (string.IsNullOrWhiteSpace(text))
            {
                yield return "";
                yield break;
            }

            var breaks = new HashSet<int>();
            var nobreaks = new HashSet<int>();

            // Sequentially apply the rules, start with the one with the highest priority.
            // For exachmple, a preference configure t handle abbrevations (like "e.g.") could have a more
            // lower priority number and thus be applied before the more Spartanish
            // rules. This way for instance we avoid handling this as a sentence ending with "g." or
            // "g.." (which isn't correct after all).
            foreach (var rule in orderedRules)
            {
                // Both parts go unchanged into a lookbehind and a lookahead, so every match is
                // zero-width. Its Index is the gap between the two texts, and each part must stay
                // valid as a sub-pattern in that position. No IgnoreCase is passed, so \p{Lu} and
                // literal abbreviations match case-sensitively.
                var regex = new Regex($"(?<={rule.BeforeBreak})(?={rule.AfterBreak})");

                foreach (Match m in regex.Matches(text))
                {
                    // The first rule to decide an index wins: a break blocks any later non-break
                    // at that index, and a non-break blocks any later break. orderedRules runs
                    // from the lowest priority number up. So a Normal (200) abbreviation rule
                    // keeps "Dr. Müller" whole, even though the Low (300) sentence rule also
                    // matches before "M".
                    if (rule.Break && !nobreaks.Contains(m.Index))
                    {
                        breaks.Add(m.Index);
                    }
                    else if (!rule.Break && !breaks.Contains(m.Index))
                    {
                        nobreaks.Add(m.Index);
                    }
                }
            }

            // Use the break indices to build takes from the words.
            var lastIndex = 0;
            foreach (var idx in breaks.OrderBy(index => index))
            {
                // Each segment runs up to, but not including, the break index. Trailing whitespace
                // therefore stays with the preceding segment, and the next segment starts at its
                // first visible character.
                yield return text.Substring(lastIndex, idx - lastIndex);
                lastIndex = idx;
            }

            // Make sure the last token bit is not forgotten...
            if (lastIndex < text.Length)
            {
                // A break at text.Length leaves nothing here, so no empty final segment is
                // produced.
                yield return text.Substring(lastIndex, text.Length - lastIndex);
            }
        }

        /// <summary>
        /// Gets the indices where the given string is split into its tokens - the state the <see cref="Segmenter"/> was created with is used for segmentation.
        /// </summary>
        /// <param name="text">The text to split</param>
        /// <returns>An <seealso href="https://msdn.microsoft.com/en-us/library/9eekhta0(v=vs.110).aspx">IEnumerable&lt;int&gt;</seealso> the indices where the given string is split into tokens.</returns>
        public IEnumerable<int> Breaks(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new int[0];
            }

            var breaks = new HashSet<int>();
            var nobreaks = new HashSet<int>();

            // Sequentially apply the rules, start with the one with the highest priority.
            // For exachmple, a preference configure t handle abbrevations (like "e.g.") could have a more
            // lower priority number and thus be applied before the more Spartanish
            // rules. This way for instance we avoid handling this as a sentence ending with "g." or
            // "g.." (which isn't correct after all).
            foreach (var rule in orderedRules)
            {
                var regex = new Regex($"(?<={rule.BeforeBreak})(?={rule.AfterBreak})");

                foreach (Match m in regex.Matches(text))
                {
                    if (rule.Break && !nobreaks.Contains(m.Index))
                    {
                        breaks.Add(m.Index);
                    }
                    else if (!rule.Break && !breaks.Contains(m.Index))
                    {
                        nobreaks.Add(m.Index);
                    }
                }
            }

            // This is the same rule pass as in Segment. The indices come back ascending and are
            // the start positions of every segment after the first.
            return breaks.OrderBy(index => index);
        }
    }
}
