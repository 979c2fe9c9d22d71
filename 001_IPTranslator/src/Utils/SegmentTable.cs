/*
 * Converts segments to and from delimited text with a separator chosen by the caller. Write emits
 * a header and one row per segment, quoting only the fields that need it. Read parses characters
 * with a small quote-aware state machine. It keeps only rows whose second field parses as a stage,
 * so the header and short or malformed lines are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NLP.Common.Models;

namespace IPTranslator.Utils
{
    /// <summary>
    /// Segments as CSV or TSV: a header, then one row per segment with its id, stage, source and target text;
    /// a field holding the separator, a quote or a line break is quoted, its quotes doubled.
    /// </summary>
    public static class SegmentTable
    {
        public static void Write(TextWriter writer, char separator, IEnumerable<Segment> segments)
        {
            WriteRow(writer, separator, "SegId", "Stage", "Source", "Target");
            foreach (var segment in segments)
            {
                // The stage is written by name, which Read parses back with Enum.TryParse.
                WriteRow(writer, separator, segment.SegId, segment.Stage.ToString(), segment.SourceText, segment.TargetText);
            }
        }

        private static void WriteRow(TextWriter writer, char separator, params string[] fields)
        {
            // A null field is written as empty text.
            writer.Write(string.Join(separator.ToString(), fields.Select(f => Quote(f ?? "", separator))));
            writer.Write("\r\n");
        }

        private static string Quote(string field, char separator)
        {
            // Example with a comma separator: a,b becomes "a,b" and He said "hi" becomes "He said
            // ""hi"""; plain text is written as it is.
            return field.IndexOfAny(new[] { separator, '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>The rows of a table written by Write (the header too): id, stage, source and target text.</summary>
        public static IEnumerable<(string SegId, Stage Stage, string Source, string Target)> Read(TextReader reader, char separator)
        {
            foreach (var row in ReadRows(reader, separator))
            {
                // Rows with fewer than four fields, or whose second field does not parse as a
                // Stage, are skipped; numeric text also parses, and fields after the fourth are
                // ignored.
                if (row.Count >= 4 && Enum.TryParse<Stage>(row[1], out var stage))
                {
                    yield return (row[0], stage, row[2], row[3]);
                }
            }
        }

        private static IEnumerable<List<string>> ReadRows(TextReader reader, char separator)
        {
            var row = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            // Reads one character at a time; Peek is used only inside quotes, to tell a doubled
            // quote from a closing one.
            for (int c = reader.Read(); c >= 0; c = reader.Read())
            {
                var ch = (char)c;
                if (quoted)
                {
                    // Inside quotes, separators and line breaks are kept as text, a doubled quote
                    // gives one quote, and a single quote ends the quoted part.
                    if (ch != '"') field.Append(ch);
                    else if (reader.Peek() == '"') field.Append((char)reader.Read());
                    else quoted = false;
                }
                else if (ch == '"') quoted = true;
                else if (ch == separator)
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\n')
                {
                    // Rows end at a line feed, and a carriage return just before it is trimmed, so
                    // both CRLF and LF line endings are read.
                    row.Add(field.ToString().TrimEnd('\r'));
                    field.Clear();
                    yield return row;
                    row = new List<string>();
                }
                else field.Append(ch);
            }
            // A last row without a line break is still returned; after a trailing line break
            // nothing is pending, so no empty row is added.
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                yield return row;
            }
        }
    }
}
