/*
 * Maps between character indices in a FlowDocument's plain text and TextPointers into it, and also
 * reads that text and makes deep copies. Both mapping methods walk the document's context
 * positions in the same way. They add each text run's length and two for every paragraph end, so
 * their counts match GetText, whose text ends each paragraph with a line break. GetText trims the
 * final line break, and both mappers clamp out-of-range input to that trimmed length.
 */
using System.Windows.Documents;
using System.Windows.Markup;

namespace IPTranslator.Client.UI.Utils
{
    public static class FlowDocumentUtils
    {
        public static string GetText(this FlowDocument doc)
        {
            if (doc == null)
            {
                return null;
            }
            TextPointer contentStart = doc.ContentStart;
            TextPointer contentEnd = doc.ContentEnd;
            TextRange textRange = new TextRange(contentStart, contentEnd);

            // The trailing line break after the last paragraph is dropped. The resulting length is
            // the bound both mapping methods clamp to.
            return textRange.Text.TrimEnd('\r', '\n');
        }

        public static TextPointer GetTextPointerForCharIndex(this FlowDocument doc, int index)
        {
            if (doc == null || index < 0)
            {
                return null;
            }

            // Negative indices were already rejected, so only zero reaches here.
            if (index <= 0)
            {
                return doc.ContentStart;
            }

            string text = doc.GetText();

            // Indices at or past the trimmed length map to ContentEnd, so the walk below only has
            // to find interior positions.
            if (index >= text.Length)
            {
                return doc.ContentEnd;
            }

            TextPointer contentStart = doc.ContentStart;
            TextPointer contentEnd = doc.ContentEnd;

            TextPointer p = contentStart;
            int charCount = 0;

            // Loop through all runs
            while (p != null && p.CompareTo(contentEnd) < 0)
            {
                if (p.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string runText = p.GetTextInRun(LogicalDirection.Forward);

                    // Example: one paragraph with runs "ab" and "cd", index 3. The first run fails
                    // 3 <= 2, so charCount becomes 2. The second run passes 3 <= 4 and returns
                    // offset 1 inside "cd". Because the test uses <=, an index at a run's end
                    // lands at that run's end, not at the next run's start.
                    if (index <= charCount + runText.Length)
                    {
                        return p.GetPositionAtOffset(index - charCount);
                    }

                    charCount += runText.Length;
                }
                else if (p.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd && p.GetAdjacentElement(LogicalDirection.Forward) is Paragraph)
                {
                    charCount += 2; // the "\r\n" that the text has after each paragraph
                }

                // Move to the next context position
                p = p.GetNextContextPosition(LogicalDirection.Forward);
            }

            // Reached only if the walk ends before the index is counted.
            return null;
        }

        public static int GetCharIndexForTextPointer(this FlowDocument doc, TextPointer tpToFind)
        {
            if (doc == null)
            {
                return -1;
            }

            // Only doc is checked for null, so tpToFind must not be null.
            if (tpToFind.CompareTo(doc.ContentStart) <= 0)
            {
                return 0;
            }
            if (tpToFind.CompareTo(doc.ContentEnd) >= 0)
            {
                // Positions at or past the end give the trimmed text length, the same bound
                // GetTextPointerForCharIndex uses.
                return doc.GetText().Length;
            }

            TextPointer contentStart = doc.ContentStart;
            TextPointer contentEnd = doc.ContentEnd;

            TextPointer p = contentStart;
            int charCount = 0;

            // Loop through all runs
            while (p != null && p.CompareTo(contentEnd) < 0)
            {
                if (p.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string runText = p.GetTextInRun(LogicalDirection.Forward);

                    // Only runs starting at or before the target are tested. Inside a run, the
                    // symbol offset equals the character offset, so an offset no longer than the
                    // run means the target lies in it.
                    if (tpToFind.CompareTo(p) >= 0)
                    {
                        int offset = p.GetOffsetToPosition(tpToFind);
                        if (offset <= runText.Length)
                        {
                            return charCount + offset;
                        }
                    }

                    charCount += runText.Length;
                }
                else if (p.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd && p.GetAdjacentElement(LogicalDirection.Forward) is Paragraph)
                {
                    charCount += 2; // the "\r\n" that the text has after each paragraph
                }

                p = p.GetNextContextPosition(LogicalDirection.Forward);
            }
            
            // Returned when the target falls outside every text run, for example inside element
            // markup.
            return -1;
        }

        public static FlowDocument Clone(this FlowDocument doc)
        {
            if (doc == null)
            {
                return null;
            }
            // Saves the document as XAML and parses it back, which builds a new object tree
            // separate from the source.
            return (FlowDocument)XamlReader.Parse(XamlWriter.Save(doc));
        }
    }
}
