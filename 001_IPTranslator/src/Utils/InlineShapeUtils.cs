/*
 * Replaces inline pictures and math equations in a Word document with numbered keys such as
 * "[:7:]", and stores each original object in a two-column table on a new page at the end of the
 * document. Unsubstitute reverses this by matching keys back to the table's rows. Both passes walk
 * only the paragraphs before that table and rewrite a paragraph by editing its WordOpenXML through
 * OpenXmlDocument, then reinserting it with ReplaceParagraph. The table is found by its
 * description text, and it is the state the two passes share. Errors are collected per paragraph
 * and thrown together only after every paragraph has been tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using IPTranslator.Client;
using NLP.Common.OpenXml;

using Microsoft.Office.Interop.Word;

using Document = Microsoft.Office.Tools.Word.Document;
using Range = Microsoft.Office.Interop.Word.Range;

using Serilog;

using static NLP.Common.OpenXml.OpenXmlDocument;

namespace IPTranslator.Utils
{
  public static class InlineShapeUtils
  {
    /// <summary>
    /// The anchored form matches text that is only one key plus optional whitespace, so " [:12:] "
    /// matches but "see [:12:]" does not; keyRegex finds keys anywhere in a text.
    /// </summary>
    static Regex keyExactRegex = new Regex(@"^\s*" + Regex.Escape(open) + @"(?<num>\d+)" + Regex.Escape(close) + @"\s*$");
    static Regex keyRegex = new Regex(Regex.Escape(open) + @"(?<num>\d+)" + Regex.Escape(close));

    private const string open = "[:";
    private const string close = ":]";

    /// <summary>
    /// Paragraphs that consist of a single shape or equation are not counted here, because isolated
    /// objects are excluded.
    /// </summary>
    public static bool HasAnyWithinText(Document document)
    {
      return GetInlineShapes(document, false).Any();
    }

    /// <summary>
    /// Text is trimmed of Word control characters before matching; any exception while reading the
    /// range yields false instead of propagating.
    /// </summary>
    public static bool IsSubstituteKey(Range range)
    {
      try {
        var txt = GetCleanText(range);
        return keyExactRegex.IsMatch(txt);
      } catch (System.Exception) { 
        return false;
      }
    }

    /// <summary>
    /// Substitutes all inline shapes and equations with bracketed values.
    /// </summary>
    /// <param name="document">Current document</param>
    /// <param name="substituteIsolated">Whether isolated equations should be substituted.</param>
    /// <returns>Count of substitutions made.</returns>
    /// <remarks>This is the legacy implementation that has a flaw wherein the bracketed values
    /// map to shapes and equations according to the order they appear in XML rather than by
    /// their index.</remarks>
    public static int Substitute(Document document, bool substituteIsolated = true)
    {
      // Numbering continues after the highest key already present, so if "[:3:]" exists the first
      // new key is "[:4:]".
      int count = CountSubstitutes(document);

      // When there is nothing to replace, the table is not created and the highest existing key
      // number is returned unchanged.
      if (GetInlineShapes(document, substituteIsolated).Count() == 0) { 
        return count;
      }

      Table tbl = EnsureSubstitutionTable(document);

      List<string> errors = new List<string>();

      var paragraphs = document.Paragraphs.Cast<Paragraph>().ToList();
      foreach (var par in paragraphs)
      {
        try {
          // Paragraphs at or after the table's start are the table's own contents and must not be
          // substituted again.
          if (tbl != null && par.Range.Start >= tbl.Range.Start)
          {
            continue;
          }

          var shapes = GetParagraphInlineShapes(par, substituteIsolated);

          if (shapes.Count() == 0) {
            continue;
          }

          var oxml = par.Range.WordOpenXML;
          var oxdoc = new OpenXmlDocument(oxml);

          oxdoc.UnwrapParagraph();

          var subs = oxdoc.Substitute(xelem => {
            // Display-math blocks (oMathPara) are replaced whole, and only when substituteIsolated
            // is set. An oMath inside such a block is not matched separately, so one block gets
            // one key. Drawings always match.
            if ((substituteIsolated && xelem.Name == m_oMathPara) || (xelem.Name == m_oMath && xelem.Parent.Name != m_oMathPara) || xelem.Name == w_drawing) { 
              return true;
            }
            return false;
          }, (xelem, i) => string.Format("{0}{1}{2}", open, ++count, close));

          // Keys are ordered as strings, so "[:10:]" sorts before "[:9:]" when both come from one
          // paragraph.
          foreach (var key in subs.Keys.OrderBy(x => x)) {
            var row = tbl.Rows.Add();

            row.Cells[1].Range.Text = key;
            row.Cells[2].Range.InsertXML(subs[key].ToString());
            row.Cells[2].Range.Find.Execute("^p", Forward: true, Wrap: WdFindWrap.wdFindStop, ReplaceWith: "");
          }

          oxml = oxdoc.ToString();
          ReplaceParagraph(document, par, oxml);
        } catch (System.Exception e)
        {
          var msg = $"Failed to substitute in paragraph.";
          errors.Add(msg);
          Log.Error(e, msg);
        }
      }

      if (errors.Any())
      {
        // Paragraphs that succeeded keep their changes even though this throws.
        throw new Exception($"At least one error has occured:\n{string.Join("\n", errors)}");
      }

      return count;
    }

    /// <summary>
    /// If no table starts where the paragraph ends, the range is shrunk by one character to exclude
    /// the paragraph mark, and that content is replaced. If a table does start there, a placeholder
    /// paragraph "...\r" is inserted first; the XML goes into it, minus its mark, and the original
    /// paragraph's text is then cleared.
    /// </summary>
    private static void ReplaceParagraph(Document document, Paragraph par, string oxml)
    {
      var tables = document.Tables.Cast<Table>().Select(t => t.Range.Start).ToList();
      var end = par.Range.End;
      if (!tables.Contains(end))
      {
        var range = par.Range;
        Object unit = WdUnits.wdCharacter;
        Object count = -1;
        range.MoveEnd(ref unit, ref count);
        range.InsertXML(oxml);
        return;
      }

      var range2 = par.Range;
      Object collapse = WdCollapseDirection.wdCollapseStart;
      range2.Collapse(ref collapse);
      range2.InsertBefore("...\r");
      Object unit2 = WdUnits.wdCharacter;
      Object count2 = -1;
      range2.MoveEnd(ref unit2, ref count2);
      range2.InsertXML(oxml);
      par.Range.Text = "";
    }

    /// <summary>
    /// Returns the existing table if there is one. Otherwise it appends a paragraph, a page break
    /// and a 1x2 table marked through Descr. The first row's key cell stays empty, so Unsubstitute
    /// skips that instruction row as blank.
    /// </summary>
    private static Table EnsureSubstitutionTable(Document document)
    {
      var table = GetSubstitutionTable(document);

      if (table != null) {
        return table;
      }

      var range = document.Paragraphs.Add().Range;
      range.Collapse(WdCollapseDirection.wdCollapseEnd);
      range.InsertBreak(WdBreakType.wdPageBreak);
      table = document.Tables.Add(range, 1, 2);
      table.Descr = "[:Substitutions:]";
      table.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);
      table.AllowAutoFit = true;
      table.AutoFormat(AutoFit: true);

      table.Rows[1].Cells[2].Range.Text = "You may modify shapes and formulas as needed but do not modify keys or add/deleted rows.";

      return table;
    }

    /// <summary>
    /// Returns the first table whose description matches and that has at least two columns, or null
    /// if none does.
    /// </summary>
    public static Table GetSubstitutionTable(Document document)
    {
      foreach (Table tbl in document.Tables)
      {
        if (tbl.Descr == "[:Substitutions:]" && tbl.Columns.Count >= 2)
        {
          return tbl;
        }
      }
      return null;
    }

    private static IEnumerable<object> GetInlineShapes(Document document, bool includeIsolated = true)
    {

      var table = GetSubstitutionTable(document);

      var paragraphs = document.Paragraphs.Cast<Paragraph>().ToList();
      foreach (var par in paragraphs)
      {
        if (table != null && par.Range.Start >= table.Range.Start)
        {
          continue;
        }

        foreach (var shape in GetParagraphInlineShapes(par, includeIsolated))
        {
          yield return shape;
        }
      }
    }

    /// <summary>
    /// Yields every inline shape, then every equation. When isolated objects are excluded, a
    /// paragraph whose only shape or only equation spans it within one character (the paragraph
    /// mark) yields nothing.
    /// </summary>
    private static IEnumerable<object> GetParagraphInlineShapes(Paragraph par, bool includeIsolated = true)
    {
      if (par.Range.InlineShapes.Count > 0 || par.Range.OMaths.Count > 0)
      {
        if (!includeIsolated)
        {
          if (par.Range.InlineShapes.Count == 1 && IsAboutEqual(par.Range, par.Range.InlineShapes[1].Range))
          {
            yield break;
          }
          else if (par.Range.OMaths.Count == 1 && IsAboutEqual(par.Range, par.Range.OMaths[1].Range))
          {
            yield break;
          }
        }
        foreach (InlineShape shape in par.Range.InlineShapes)
        {
          yield return shape;
        }
        foreach (OMath equation in par.Range.OMaths)
        {
          yield return equation;
        }
      }
    }

    /// <summary>
    /// Returns false only when there is no substitution table; otherwise it returns true or throws
    /// the collected errors.
    /// </summary>
    public static bool Unsubstitute(Document document, int maxErrors = 10)
    {
      var table = GetSubstitutionTable(document);

      if (table == null) {
        return false;
      }

      Dictionary<string, Row> substitutionRows = new Dictionary<string, Row>();
      List<string> errors = new List<string>();

      //Collect substitution table rows and extract keys
      foreach (var row in table.Rows.OfType<Row>().ToList())
      {
        // Blank key cells, such as the instruction row, are skipped; non-key text is recorded as
        // an error, but processing continues.
        var key = GetCleanText(row.Cells[1].Range);
        if (string.IsNullOrWhiteSpace(key))
        {
          continue;
        }

        if (keyExactRegex.Match(key).Success)
        {
          // If two rows carry the same key, the later row replaces the earlier one.
          substitutionRows[key] = row;
        }
        else
        {
          var error = $"Invalid row {key} in substitution table. First column must be a key.";
          errors.Add(error);
          Log.Error(error);
        }
      }

      var paragraphs = document.Paragraphs.Cast<Paragraph>().ToList();
      foreach (var par in paragraphs)
      {
        if (table != null && par.Range.Start >= table.Range.Start)
        {
          continue;
        }

        if (par.Range.Start >= table.Range.Start)
        {
          continue;
        }

        var pairs = new Dictionary<string, OpenXmlDocument>();
        var tableRows = new List<Row>();

        try
        {
          var text = par.Range.Text;
          var invocations = keyRegex.Matches(text);
          if (invocations.Count == 0)
          {
            continue;
          }


          foreach (Match invocation in invocations)
          {
            var key = invocation.Value;

            // A key missing from the table is reported, and the remaining keys in this paragraph
            // are still processed.
            if (!substitutionRows.ContainsKey(key))
            {
              errors.Add($"Could not find key {key} in substitution table.");
              continue;
            }

            var rng = par.Range;
            // Find narrows rng to the key's occurrence, and wrapping it in a text content control
            // tagged with the key lets the XML step below locate it by tag.
            rng.Find.Execute(key, Forward: true, Wrap: WdFindWrap.wdFindStop);
            rng.ContentControls.Add(WdContentControlType.wdContentControlText).Tag = key;

            var row = substitutionRows[key];
            var rowXml = row.Cells[2].Range.WordOpenXML;
            var doc = new OpenXmlDocument(rowXml);
            pairs.Add(key, doc);
            tableRows.Add(row);
          }

        } catch (Exception e)
        {
          var err = $"Failed to collect keys and contents from substitution table: {e.Message}";
          errors.Add(err);
          Log.Error(e, err);
        }

        try {
          var paragraphXml = par.Range.WordOpenXML;
          var oxdoc = new OpenXmlDocument(paragraphXml);

          // Content controls are matched to table contents through their w:tag value; a false
          // result aborts this paragraph into the error path.
          if (!oxdoc.Unsubstitute(pairs, x => x.Name == w_contentControl, x => (string)x.Element(w_contentControlProps)?.Element(w_tag)?.Attribute(w_ns + "val"))) {
            throw new Exception($"Failed to read contents for key(s) from substitution table.");
          }

          paragraphXml = oxdoc.ToString();
          ReplaceParagraph(document, par, paragraphXml);

          // Restored keys are dropped from the lookup, so any that remain afterwards are keys that
          // never appeared in the document; their rows are deleted from the table.
          foreach (var key in pairs.Keys)
          {
            substitutionRows.Remove(key);
          }

          foreach (var row in tableRows)
          {
            row.Delete();
          }

        } catch (Exception e)
        {
          var err = $"Failed to back-substitute key(s) {string.Join(", ", pairs.Keys)}. {e.Message}";
          errors.Add(err);
          Log.Error(e, err);

          // Remove invalid rows from collection
          foreach (var key in pairs.Keys)
          {
            substitutionRows.Remove(key);
          }
        }
      }

      foreach (var key in substitutionRows.Keys)
      {
        errors.Add($"Could not find key {key} in document.");
      }

      // The table is deleted only after a fully successful pass, along with nearby empty
      // paragraphs and the page break before it.
      if (!errors.Any())
      {
          Range range = table.Range;
          Range tmpRange = range;
          tmpRange.MoveStart(WdUnits.wdCharacter, -1);
          try
          {
            int count = 0;
            // Steps back over up to five paragraph marks; if the character reached is not a form
            // feed (0xC, Word's manual page break), the start moves forward again.
            while (count++ < 5 && tmpRange.Text.FirstOrDefault() == '\r')
            {
              tmpRange.MoveStart(WdUnits.wdCharacter, -1);
            }
            if (tmpRange.Text.FirstOrDefault() != 0xc)
            {
              tmpRange.MoveStart(WdUnits.wdCharacter, 1);
            }
          }
          catch (Exception) { }

          tmpRange.MoveEnd(WdUnits.wdCharacter, 1);
          try
          {
            int count2 = 0;
            // Extends the range over up to five trailing paragraph marks after the table.
            while (count2++ < 5 && tmpRange.Text.LastOrDefault() == '\r')
            {
              tmpRange.MoveEnd(WdUnits.wdCharacter, 1);
            }
          }
          catch (Exception) { }

          tmpRange.Delete();
      }

      if (errors.Any())
      {
        // With 14 errors and maxErrors 10, the first 10 are kept and "4 further errors..." is
        // appended as an 11th line.
        if (errors.Count > maxErrors) { 
          int diff = errors.Count - maxErrors;
          errors.RemoveRange(maxErrors, diff);
          errors.Add($"{diff} further errors...");
        }
        throw new Exception($"At least one error has occured:\n{string.Join("\n", errors)}");
      }

      return true;
    }

    /// <summary>
    /// Returns greatest count used in current substitution table or document.
    /// </summary>
    /// <param name="document"></param>
    /// <returns></returns>
    public static int CountSubstitutes(Document document)
    {
      var count = 0;
      // All paragraphs are scanned, including the table's, so keys that exist only in table rows
      // still raise the count. A number too large for int makes int.Parse throw.
      foreach (Paragraph par in document.Paragraphs)
      {
        var text = par.Range.Text;
        foreach (Match match in keyRegex.Matches(text))
        {
          count = Math.Max(int.Parse(match.Groups["num"].Value), count);
        }
      }
      return count;
    }

    /// <summary>
    /// Returns true if the two ranges differ by at most one character at start and end.
    /// </summary>
    private static bool IsAboutEqual(Range range1, Range range2)
    {
      // Example: a paragraph spanning 100–121 and a shape spanning 100–120 differ by 0 and 1, so
      // they count as equal.
      var startDiff = range1.Start - range2.Start;
      var endDiff = range1.End - range2.End;
      return Math.Abs(startDiff) <= 1 && Math.Abs(endDiff) <= 1;
    }

    private static string GetCleanText(Range range)
    {
      var text = range.Text;
      // Strips cell-end, line-break and tab control characters first, then ordinary whitespace.
      return text.Trim('\r', '\n', '\a', '\v', '\t').Trim();
    }
  }
}
