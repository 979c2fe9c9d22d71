using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NLP.Common.Text
{
    /// <summary>
    /// Represents our (languages specific) rule set that tells us where to break and where not to break.
    /// </summary>
    public class SegmentationConfig
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new instance has no null RuleSets.
        /// </summary>
        public List<SegmentationRuleSet> RuleSets { get; set; } = new List<SegmentationRuleSet>();
    }

    public class SegmentationRule
    {
        /// <summary>
        /// Same default as the factory methods below.
        /// </summary>
        public int Priority { get; set; } = SegmentationRuleSet.Priorities.Normal;

        /// <summary>
        /// Regular expression to break before.
        /// </summary>
        public string BeforeBreak { get; set; }

        /// <summary>
        /// Regular expression to break after.
        /// </summary>
        public string AfterBreak { get; set; }

        /// <summary>
        /// true forces a break between the two matches; false prevents one.
        /// </summary>
        public bool Break { get; set; }

        public override string ToString()
        {
            // Prints as "+'x'||'y' (p)" for a breaking rule and "-'x'||'y' (p)" for a non-breaking
            // one.
            return (Break ? '+' : '-') + $"'{BeforeBreak}'||'{AfterBreak}' ({Priority})";
        }

        public static SegmentationRule Breaking(string beforeBreak, string afterBreak, int priority = SegmentationRuleSet.Priorities.Normal)
        {
            return new SegmentationRule()
            {
                BeforeBreak = beforeBreak,
                AfterBreak = afterBreak,
                Priority = priority,
                Break = true
            };
        }

        public static SegmentationRule NonBreaking(string beforeBreak, string afterBreak, int priority = SegmentationRuleSet.Priorities.Normal)
        {
            return new SegmentationRule()
            {
                BeforeBreak = beforeBreak,
                AfterBreak = afterBreak,
                Priority = priority,
                Break = false
            };
        }

        /// <summary>
        /// Match the in-sentence part of the abbreviation.
        /// </summary>
        /// <param name="abbrevation"></param>
        /// <param name="caseSensitive"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public static IEnumerable<SegmentationRule> NonBreakingAbbrevation(string abbrevation, bool caseSensitive = false, int priority = SegmentationRuleSet.Priorities.Normal)
        {
            // The lookbehind splits after each dot and keeps the dot on the preceding piece; the
            // empty piece after a final dot is dropped. "z.B." -> "z.", "B.".
            var parts = Regex.Split(abbrevation, @"(?<=\.)").Where(p => p.Length > 0).ToList();
            // One rule per piece, each placing the candidate break after piece i.
            for (int i = 0; i < parts.Count; ++i)
            {
                // For "z.B.", i = 0 gives `(?i)\bz\.\s*`, and i = 1 gives `(?i)\bz\.\s*B\.\s*`.
                var beforeBreak =
                    (caseSensitive ? @"\b" : @"(?i)\b") + // Case sensitive / case insensitive
                    String.Join(@"\s*", parts.Take(i + 1).Select(p => Regex.Escape(p.Trim()))) +  // "dr" is most likely being followed either by a space or a point
                    @"\s*"; // We want a matching group to put the linebreak right in between
                // For "z.B.", i = 0 gives `B\..`, and the last piece gives just `.`. The appended
                // "." is unescaped, so it matches any single character.
                var afterBreak =
                    String.Join(@"\s*", parts.Skip(i + 1).Select(p => Regex.Escape(p.Trim()))) +  // E.g. "dr" -> match on r only: r\s*\.
                    @"."; // Exactly one part of an abbrevation is only dot
                yield return new SegmentationRule()
                {
                    BeforeBreak = beforeBreak,
                    AfterBreak = afterBreak,
                    Priority = priority,
                    Break = false
                };
            }
        }
    }
}
