/*
 * Builds four segments in three paragraphs and checks what TranslatorContext.GetContext returns
 * for one of them. That result holds support from another segment sharing content words, the
 * following sentences as future, and earlier paragraphs as past. SupportGraph is also tested on
 * its own, and Reset is shown to drop the built support.
 */
using System.Linq;
using NLP.Common.Models;
using NLP.Common.Text;
using Xunit;

namespace NLPCommon.Tests
{
    public class ContextTests
    {
        private static IPTranslatorRoot MakeRoot()
        {
            var root = new IPTranslatorRoot { SourceLanguage = "en", TargetLanguage = "de" };
            // The segment from EnsureSegment gets its paragraph id and order through UpdateMeta
            // before UpdateSegment hands it back to the root.
            void Add(string id, string par, int order, string source, string target) =>
                root.UpdateSegment(root.EnsureSegment(id, source, null, target).UpdateMeta(par, order));
            Add("s0", "p0", 0, "A cover closes the valve housing.", "");
            Add("s1", "p0", 1, "It is made of steel.", "Es ist aus Stahl.");
            Add("s2", "p1", 2, "It is of the pump.", "Es ist von der Pumpe.");
            Add("s3", "p2", 3, "The valve housing withstands pressure.", "Das Ventilgehäuse hält Druck stand.");
            return root;
        }

        [Fact]
        public void ContextHoldsPastSupportAndFuture()
        {
            var context = new TranslatorContext(MakeRoot(), build: true);

            var result = context.GetContext("s0", 500, 300);

            // s3 supports s0 because both mention the valve housing. Support and past entries end
            // in a blank line, while future entries do not.
            Assert.Equal(new[] { "The valve housing withstands pressure.\n\n" }, result.SourceSupport);
            Assert.Equal(new[] { "Das Ventilgehäuse hält Druck stand.\n\n" }, result.TargetSupport);
            Assert.Equal(new[] { "It is made of steel.", "It is of the pump." }, result.SourceFuture);
            Assert.Empty(result.SourcePast);
            Assert.Equal(new[] { "It is made of steel.\n\n" }, context.GetContext("s2", 500, 300).SourcePast);
        }

        [Fact]
        public void SupportGraphKeepsLowerScoringNeighboursOnceBuilt()
        {
            var graph = new SupportGraph(new[] { ("a", "valve housing cover"), ("b", "valve housing cover steel"), ("c", "valve pump motor flange seal") }, "en");

            Assert.Equal(new[] { "b", "c" }, graph.Edges["a"].OrderBy(id => id));
        }

        [Fact]
        public void StopWordsAloneGiveNoSupportAndResetDropsIt()
        {
            var context = new TranslatorContext(MakeRoot(), build: true);
            Assert.NotEmpty(context.GetContext("s0", 500, 300).SourceSupport);

            // s1 shares only words such as "It is" with other segments; by the test's name these
            // are stop words and give no support.
            Assert.Empty(context.GetContext("s1", 500, 300).SourceSupport);

            context.Reset();
            Assert.Empty(context.GetContext("s0", 500, 300).SourceSupport);
        }
    }
}
