/*
 * Describes run formatting: per-script font names, size and style flags, and text ranges that
 * carry a format and a revision. Font writes a "key:value;" string through ToString and reads it
 * back through Parse. Equality has two modes: exact compares strings directly, and non-exact
 * treats null, empty and blank font names as the same. Format and FormattedTextRange comparisons
 * build on Font.IsEqual.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace NLP.Common.Models
{
    public class Font
    {
        public string Ascii { get; set; }
        public string HAnsi { get; set; }
        public string Cs { get; set; }
        public string EastAsia { get; set; }
        public string Hint { get; set; }

        public Font Clone()
        {
            return new Font(){Ascii = Ascii, HAnsi = HAnsi, Cs = Cs, EastAsia = EastAsia, Hint = Hint };
        }

        public bool Any()
        {
            // A null slot counts as empty because the lifted comparison with null yields false.
            return Ascii?.Trim().Length > 0 ||
                   HAnsi?.Trim().Length > 0 ||
                   Cs?.Trim().Length > 0 ||
                   EastAsia?.Trim().Length > 0 ||
                   Hint?.Trim().Length > 0;
        }

        public static bool IsEqual(Font a, Font b, bool exact)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;

            return a.Equals(b, exact);
        }

        public bool Equals(Font other, bool exact)
        {
            return IsEqual(Ascii, other.Ascii, exact) &&
                   IsEqual(HAnsi, other.HAnsi, exact) &&
                   IsEqual(Cs, other.Cs, exact) &&
                   IsEqual(EastAsia, other.EastAsia, exact) &&
                   IsEqual(Hint, other.Hint, exact);
        }

        private static bool IsEqual(string a, string b, bool exact)
        {
            // In non-exact mode, a.Cs null and b.Cs " " match; in exact mode the check falls
            // through to ordinal comparison and returns false.
            if (!exact && string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b)) return true;
            return a == b;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Blank slots are left out, so Ascii "A" and Cs "B" become "ascii:A;cs:B;", the shape
            // Parse reads.
            if (!string.IsNullOrWhiteSpace(Ascii)) sb.Append($"ascii:{Ascii};");
            if (!string.IsNullOrWhiteSpace(HAnsi)) sb.Append($"hansi:{HAnsi};");
            if (!string.IsNullOrWhiteSpace(Cs)) sb.Append($"cs:{Cs};");
            if (!string.IsNullOrWhiteSpace(EastAsia)) sb.Append($"eastasia:{EastAsia};");
            if (!string.IsNullOrWhiteSpace(Hint)) sb.Append($"hint:{Hint};");
            return sb.ToString();
        }

        public static Font Parse(string s)
        {
            Font f = new Font();

            if (string.IsNullOrWhiteSpace(s))
                return f;

            // A piece without a colon makes kv[1] throw; the exception is swallowed, and the font
            // keeps whatever slots were set before that piece.
            try
            {
                // Split by semicolon for different font types
                var parts = s.Split(';');
                foreach (var part in parts)
                {
                    // Keys are case-sensitive and untrimmed, so " cs:B" is ignored. Unknown keys
                    // and the empty piece after the trailing semicolon fall through the switch,
                    // and a value is cut at its first colon.
                    var kv = part.Split(':');
                    switch (kv[0])
                    {
                        case "ascii":
                            f.Ascii = kv[1];
                            break;
                        case "hansi":
                            f.HAnsi = kv[1];
                            break;
                        case "cs":
                            f.Cs = kv[1];
                            break;
                        case "eastasia":
                            f.EastAsia = kv[1];
                            break;
                        case "hint":
                            f.Hint = kv[1];
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return f;
        }
    }

    public static class FontExtensions
    {
        public static bool IsNullOrEmpty(this Font font)
        {
            return font == null || !font.Any();
        }
    }

    public class Format
    {
        public Font Font { get; set; }
        public int? FontSize { get; set; }
        public bool Superscript { get; set; }
        public bool Subscript { get; set; }
        public bool Italic { get; set; }
        public bool Bold { get; set; }
        public bool StrikedOut { get; set; }
        public bool Underlined { get; set; }

        public Format Clone()
        {
            // Font is cloned rather than shared, so editing the copy's font leaves this one
            // unchanged.
            return new Format(){Bold = Bold, Font = Font?.Clone(), FontSize = FontSize, Italic = Italic, Superscript = Superscript, Subscript = Subscript, StrikedOut = StrikedOut, Underlined = Underlined};
        }

        public static bool Equals(Format a, Format b, bool exact = false)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;

            // Fonts are compared in the chosen mode, and every other property must match; a null
            // FontSize differs from any value.
            return Models.Font.IsEqual(a.Font, b.Font, exact) && a.FontSize == b.FontSize && a.Superscript == b.Superscript && 
                   a.Subscript == b.Subscript && a.Italic == b.Italic && a.Bold == b.Bold && a.StrikedOut == b.StrikedOut && 
                   a.Underlined == b.Underlined;
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();

            if (Bold) parts.Add("bold");
            if (Italic) parts.Add("italic");
            if (Superscript) parts.Add("superscript");
            if (Subscript) parts.Add("subscript");
            if (StrikedOut) parts.Add("striked-out");
            if (Underlined) parts.Add("underlined");
            if (Font != null) parts.Add(Font.ToString().TrimEnd(';'));
            // For Bold, Ascii "A" and size 12 the result is "bold; ascii:A; font-size:12.0",
            // because the int is formatted with F1.
            if (FontSize.HasValue) parts.Add($"font-size:{FontSize:F1}");

            return string.Join("; ", parts);
        }
    }

    /// <summary>
    /// A text range with a start index, length, format and revision
    /// The start index is inclusive while the end is exclusive
    /// </summary>
    public class FormattedTextRange : ITextRange
    {
        public int Start { get; set; }
        public int Length { get; set; }
        [JsonIgnore]
        public int End => Start + Length;
        [JsonIgnore]
        public bool IsValid => Start >= 0 && Length > 0;
        public Format Format { get; set; }
        public Revision Revision { get; set; }

        public FormattedTextRange WithOffset(int offset)
        {
            // Only Start shifts: Start 3, Length 4 and offset 10 give 13 to 17. Format and
            // Revision are taken through their Clone methods.
            return new FormattedTextRange() { Start = Start + offset, Length = Length, Format = Format?.Clone(), Revision = Revision?.Clone() };
        }

        public static bool Equals(FormattedTextRange a, FormattedTextRange b)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;

            // Format uses non-exact mode here, so blank and null font names count as equal.
            return a.Start == b.Start && a.Length == b.Length && 
                Models.Format.Equals(a.Format, b.Format) && 
                Models.Revision.Equals(a.Revision, b.Revision);
        }

        public override string ToString()
        {
            return $"[{Start}-{End}]: {Format}";
        }
    }
}
