/*
 * Builds the rule-sets a Segmenter draws on. Each set pairs a Language label and a Pattern, which
 * is matched case-insensitively against a culture name, with an ordered list of before/after regex
 * rules that either mark or forbid a split. Segmenter joins the Rules of every set whose Pattern
 * matches, or of every set when no culture is given. It sorts them by Priority with LINQ's stable
 * OrderBy and compiles each rule into a lookbehind/lookahead pair whose match index is a candidate
 * split. At any index the first rule in that order to match claims it, so a lower Priority number
 * wins a conflict between a break and a non-break rule. Each factory returns a new instance, so
 * changing one set's Rules never reaches another.
 */
namespace NLP.Common.Text
{
    using System.Collections.Generic;

    /// <summary>
    /// Rule-set for Word segmentation ("tokanization").
    /// </summary>
    public class SegmentationRuleSet
    {
        /// <summary>
        /// Gets or sets the language of the rule set.
        /// </summary>
        /// <value>
        /// The language for which the rule set defines rules.
        /// </value>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the pattern.
        /// </summary>
        /// <value>
        /// The pattern. This pattern is matched using a case-insensitve regular expression to determine if the rule-set applies to the iven language.
        /// </value>
        public string Pattern { get; set; }

        /// <summary>
        /// Creates a rule-set that only consideres control chars.
        /// </summary>
        /// <returns>A rule-set that only considers control chars.</returns>
        public static SegmentationRuleSet ControlsOnly()
        {
            // The only rule splits after a tab, vertical tab, carriage return or line feed plus
            // any whitespace that follows it, right before the next non-whitespace character, so
            // the whitespace stays with the preceding segment. For "a\n\nb" Segmenter finds index
            // 3 (before "b") but not 2, because the lookahead needs a non-whitespace character
            // there. This gives "a\n\n" and "b". Pattern ".*" matches any culture name.
            return new SegmentationRuleSet()
            {
                Language = "ControlOnly",
                Pattern = ".*",
                Rules =
                {
                    SegmentationRule.Breaking("(\\t|\\v|\\r|\\n)\\s*", "\\S", Priorities.High),
                }
            };
        }

        /// <summary>
        /// Creates a default rule-set.
        /// </summary>
        /// <returns>A default rule-set.</returns>
        public static SegmentationRuleSet Default()
        {
            // The inline break rules split in four places: after sentence punctuation followed by
            // two or more spaces, after a line-break character plus whitespace, after a list
            // marker such as "1." or "[2]" at the very start of the text, and, at Low (300), after
            // periods and whitespace before an uppercase letter. The High and Normal non-break
            // rules outrank that last one. In "am 3. Mai" the index before "M" matches both the
            // Low break and the High day-before-month rule, and High (100) is applied first, so
            // the index goes to nobreaks and the break is skipped. Initials like "J. R." are held
            // together the same way at Normal.
            var defaultRule = new SegmentationRuleSet()
            {
                Language = "Default",
                Pattern = ".*",
                Rules =
                {
                    SegmentationRule.Breaking("(\\.|\\?|;|:|!) {2,}", "\\S", Priorities.High),
                    SegmentationRule.Breaking("(\\t|\\v|\\n|\\r)\\s*", "\\S", Priorities.High),
                    SegmentationRule.Breaking("^\\s*(\\[\\d+\\w*\\]|\\d+\\w*\\.)\\s+", "\\S", Priorities.Normal),
                    SegmentationRule.Breaking("\\.+\\s+", "\\p{Lu}", Priorities.Low),
                    SegmentationRule.NonBreaking("\\d{1,2}\\. *", "(Jan|Feb|Mar|Mär|Mrz|Apr|May|Mai|Jun|Jul|Aug|Sep|Oct|Okt|Nov|Dec|Dez)", Priorities.High),
                    SegmentationRule.NonBreaking("\\b(Jan|Feb|Mar|Mär|Mrz|Apr|Jun|Jul|Aug|Sep|Oct|Okt|Nov|Dec|Dez)\\. *", "\\d{2,4}", Priorities.High),
                    SegmentationRule.NonBreaking("\\b(Jan|Feb|Mar|Mär|Mrz|Apr|Jun|Jul|Aug|Sep|Oct|Okt|Nov|Dec|Dez)\\. *", ".", Priorities.Lower),
                    SegmentationRule.NonBreaking("\\d+\\. *", "(Auflage|Aufl\\.|Edition|Jahr)", Priorities.High),
                    SegmentationRule.NonBreaking("\\b\\p{Lu}\\. *", "\\p{Lu}", Priorities.Normal),
                    SegmentationRule.NonBreaking("\\./\\. *", "\\p{Lu}", Priorities.Normal),
                },
            };

            // NonBreakingAbbrevation rules
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Nr.", false, Priorities.Normal));
            // Each call appends whatever NonBreakingAbbrevation returns for one abbreviation, and
            // the third argument is a priority constant. Normal (200) sorts ahead of the Low (300)
            // period-then-uppercase break rule. So a Normal rule here that matches the same index
            // as that break rule is applied first, puts the index in nobreaks, and the later break
            // is ignored.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Nrs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("No.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Nos.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Art.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("R.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Sec.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Prot.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("pp.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Prot.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("f.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("ff.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Fig.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Pat.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Pub.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Tab.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("et.al.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Mio.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Mrd.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Dr.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Prof.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Phd.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Mr.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Hr.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Mrs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Ms.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Fr.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("jun.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("sen.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("v.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("vs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("cf.", false, Priorities.Normal));
            // Unlike the Normal entries, this one is added at Lower (400), which Segmenter applies
            // after the Low (300) break rule. In "etc. The" the break rule has already put the
            // index before "T" into breaks, so nothing added here can cancel that split. Only
            // indices the break rule left alone, such as one before a lowercase word, are still
            // open to it.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("etc.", true, Priorities.Lower));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("a.A.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("a.a.O.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Abb.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Abl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Abh.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Abs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Abschn.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("a.D.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("a.E.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("a.F.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("allg.", false, Priorities.Normal));
            // Passes true like etc., but at Normal rather than Lower, so unlike etc. it is applied
            // before the Low break rule and can claim that index first.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Alt.", true, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Anl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Anh.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Anm.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Anw.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("a.p.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Aufl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Az.", true, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("b.b.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("bes.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Bd.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Beschl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Beschl.v.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Bsp.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("bspw.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("BT-Drs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("bzgl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("bzw.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("ca.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Co.AG", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Co.KG", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("d.h.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("ders.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("d.F.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("dgl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("D.O.P.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("dt.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("e.V.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("evtl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Fn.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("gem.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("ggf.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("grds.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("h.A.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.H.v.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("h.M.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Hrsg.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Hs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.A.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.d.F.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.d.R.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.d.S.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.E.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.Gs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.R.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.R.d.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.R.e.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.R.v.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.S.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.S.d.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.S.v.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.Ü.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.V.m.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("inkl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("insb.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("max.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("m.E.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("min.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("m.w.N.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("MwSt.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("n.F.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("N.N.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("o.a.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("o.ä.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("o.g.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("p.a.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Pos.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("rd.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Rn.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Rs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Rspr.", false, Priorities.Normal));
            // A lone uppercase letter with a period is also matched by the inline Normal rule for
            // an uppercase letter, period and spaces before another uppercase letter. Both rules
            // are non-breaking at the same priority, so whichever the stable sort places first
            // simply records the index in nobreaks.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("S.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("s.a.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("s.o.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("sog.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("sogen.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Std.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("s.u.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Tel.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Tsd.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("u.a.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("UAbs.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("u.E.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("u.U.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Urt.v.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("v.a.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("v.H.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("vgl.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Vorb.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("z.B.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("z.Hd.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("z.T.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("zz.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("zzt.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Ziff.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("zit.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("zzgl.", false, Priorities.Normal));
            // This run of entries shares the true flag and Lower (400) priority with etc. They are
            // applied after the Low break rule, so any split that rule has already claimed before
            // an uppercase word stands.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("u.a.m.", true, Priorities.Lower));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("usw.", true, Priorities.Lower));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("u.v.m.", true, Priorities.Lower));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("u.ä.", true, Priorities.Lower));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("o.ä.", true, Priorities.Lower));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("dergl.", true, Priorities.Lower));
            // From here the entries are English abbreviations. Like the German ones above they sit
            // at Normal, ahead of the Low break rule.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("approx.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("appt.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("apt.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("a.s.a.p.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("b.y.o.b.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("dept.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("est.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("e.g.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("e.t.a.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("d.i.y.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("i.e.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("min.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("misc.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("rev.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("r.s.v.p.", false, Priorities.Normal));
            // Segmenter compiles every rule regex without the IgnoreCase option it uses only when
            // matching culture names. That is why this lowercase spelling is listed in addition to
            // Tel. above rather than relying on case folding.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("tel.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("temp.", false, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("vet.", false, Priorities.Normal));
            // The street-name entries all pass true at Normal. So, unlike the Lower entries that
            // share the flag, they are applied before the Low break rule.
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Ave.", true, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Blvd.", true, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Cyn.", true, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Ln.", true, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("Rd.", true, Priorities.Normal));
            defaultRule.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("St.", true, Priorities.Normal));


            // The set is built fresh on every call, so Segmenter.Default, DE and EN each hold
            // their own Rules list and changes made through one segmenter's RuleSets do not leak
            // into another.
            return defaultRule;
        }

        /// <summary>
        /// Creates a rule-set for German.
        /// </summary>
        /// <returns>A rule-set for German.</returns>
        public static SegmentationRuleSet DE()
        {
            // Segmenter tests "de-.*" with a case-insensitive, unanchored IsMatch, so culture
            // names such as "de-DE" or "de-CH" select this set. A bare "de" does not, because the
            // hyphen is required. Segmenter.DE lists this set after Default, so the stable
            // priority sort keeps these Normal rules behind Default's Normal rules.
            var result = new SegmentationRuleSet()
            {
                Language = "German",
                Pattern = "de-.*",
            };

            // NonBreakingAbbrevation rules
            result.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("li.", true, Priorities.Normal));
            // Like li. above, the remaining German entries pass true at Normal. They go into the
            // list the property initializer created, since the object initializer set no Rules.
            // The order of these calls is therefore their order among equal-priority rules.
            result.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("lit.", true, Priorities.Normal));
            result.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("gel.", true, Priorities.Normal));
            result.Rules.AddRange(SegmentationRule.NonBreakingAbbrevation("re.", true, Priorities.Normal));

            // A new instance per call, as with Default, so appending here never changes another
            // segmenter's German rules.
            return result;
        }

        /// <summary>
        /// Creates a rule-set for English.
        /// </summary>
        /// <returns>A rule-set for English.</returns>
        public static SegmentationRuleSet EN()
        {
            // No rules are added, so this set only takes part in culture matching. Segmenter.EN,
            // which pairs it with Default for "en-US", ends up with exactly Default's rules.
            // English-only rules can be added to this instance's Rules.
            return new SegmentationRuleSet()
            {
                Language = "English",
                Pattern = "en-.*",
            };
        }

        /// <summary>
        /// The segmentation rules.
        /// </summary>
        /// <value>
        /// The ordered list of segmentation rules.
        /// </value>
        public List<SegmentationRule> Rules { get; set; } = new List<SegmentationRule>();

        /// <summary>
        /// Returns string that represents the current object.
        /// </summary>
        /// <returns>A string containing the language and pattern.</returns>
        public override string ToString()
        {
            // For the German set this gives "German (de-.*)", which identifies a set by its label
            // and the pattern Segmenter matches culture names against.
            return $"{Language} ({Pattern})";
        }

        /// <summary>
        /// Priority values for segmentation rules. Rules with a lower numerical value are applied first.
        /// </summary>
        public static class Priorities
        {
            /// <summary>
            /// Negative, so it sorts ahead of every other constant. Segmenter only compares
            /// priorities through OrderBy, so any int works, and the gaps of 100 leave room for
            /// values in between.
            /// </summary>
            public const int Highest = -100;

            public const int Higher = 0;

            /// <summary>
            /// Used in Default by the line-break, punctuation-spacing, date and edition rules. They
            /// are applied before any abbreviation entry at Normal, so they claim their indices
            /// first.
            /// </summary>
            public const int High = 100;

            /// <summary>
            /// Segmenter.FromOmegaTSegmentationConfig starts from this value and adds one per rule
            /// across all sets in the file. The first rule gets 200 and the 101st gets 300, tying
            /// with Low, while later rules sort after it.
            /// </summary>
            public const int Normal = 200;

            public const int Low = 300;

            /// <summary>
            /// Applied after Low (300), so rules at this level can only keep indices that no break
            /// rule at a lower number has already claimed.
            /// </summary>
            public const int Lower = 400;

            /// <summary>
            /// Set far past Lower (400), so a rule here acts only on indices that every other rule
            /// has left unclaimed.
            /// </summary>
            public const int Lowest = 1000;
        }
    }
}
