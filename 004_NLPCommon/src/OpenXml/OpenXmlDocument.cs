/*
 * Reads and rewrites a Word document held as a single flat XML package string, where each part is
 * a pkg:part wrapping its xmlData. Text extraction walks the top-level content controls. It
 * flattens their runs into plain text with formatted ranges offset into the joined string, and
 * maps Symbol-font and math-alphanumeric characters to ordinary Unicode. Substitute and
 * Unsubstitute form a round trip: the first cuts matching elements out into single-paragraph
 * copies of the package keyed by a placeholder, and the second puts extracted content back where
 * placeholders sit, copying embedded parts under renamed ids. The parsed XDocument is the only
 * state, and Substitute, UnwrapParagraph and Unsubstitute change it in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Serilog;
using Newtonsoft.Json;
using NLP.Common.Models;

namespace NLP.Common.OpenXml {
	/// <summary>
	/// Wraps one parsed package; the static members work on any element and need no instance.
	/// </summary>
	public class OpenXmlDocument {
		/// <summary>
		/// Parsed package that every instance method reads or mutates; ToString serializes its
		/// current state.
		/// </summary>
		private XDocument xdoc;
		/// <summary>
		/// XDocument.Parse throws on malformed XML, so a bad string fails here rather than in a
		/// later call.
		/// </summary>
		public OpenXmlDocument(string oxml) {
			xdoc = XDocument.Parse(oxml);
		}
		public override string ToString() => xdoc.ToString();

		public static readonly XNamespace w_ns = XNamespace.Get("http://schemas.openxmlformats.org/wordprocessingml/2006/main");
		public static readonly XNamespace m_ns = XNamespace.Get("http://schemas.openxmlformats.org/officeDocument/2006/math");
		public static readonly XNamespace o_ns = XNamespace.Get("urn:schemas-microsoft-com:office:office");
		/// <summary>
		/// Namespace of relationship-id attributes such as r:embed inside document content,
		/// distinct from pr_ns, which names the elements of a .rels part.
		/// </summary>
		public static readonly XNamespace dr_ns = XNamespace.Get("http://schemas.openxmlformats.org/officeDocument/2006/relationships");
		public static readonly XNamespace pr_ns = XNamespace.Get("http://schemas.openxmlformats.org/package/2006/relationships");
		/// <summary>
		/// Namespace of the flat package wrapper, in which each part is a pkg:part with a name such
		/// as /word/document.xml.
		/// </summary>
		public static readonly XNamespace pkg_ns = XNamespace.Get("http://schemas.microsoft.com/office/2006/xmlPackage");

		public static readonly XName w_body = w_ns + "body";
		public static readonly XName w_par = w_ns + "p";
		public static readonly XName w_parProps = w_ns + "pPr";
		public static readonly XName w_run = w_ns + "r";
		public static readonly XName w_runProps = w_ns + "rPr";
		public static readonly XName w_ins = w_ns + "ins";
		public static readonly XName w_hyperlink = w_ns + "hyperlink";
		public static readonly XName w_smartTag = w_ns + "smartTag";
		public static readonly XName w_text = w_ns + "t";
		public static readonly XName w_tab = w_ns + "tab";
		public static readonly XName w_ptab = w_ns + "ptab";
		public static readonly XName w_break = w_ns + "br";
		public static readonly XName w_carriageReturn = w_ns + "cr";
		public static readonly XName w_noBreakHyphen = w_ns + "noBreakHyphen";
		public static readonly XName w_softHyphen = w_ns + "softHyphen";
		public static readonly XName w_contentControl = w_ns + "sdt";
		public static readonly XName w_contentControlProps = w_ns + "sdtPr";
		public static readonly XName w_contentControlContent = w_ns + "sdtContent";
		public static readonly XName w_tag = w_ns + "tag";
		public static readonly XName w_proofErr = w_ns + "proofErr";
		public static readonly XName w_sym = w_ns + "sym";
		public static readonly XName w_drawing = w_ns + "drawing";
		public static readonly XName w_tc = w_ns + "tc";
		public static readonly XName w_tcProps = w_ns + "tcPr";
		public static readonly XName m_oMath = m_ns + "oMath";
		public static readonly XName m_oMathPara  = m_ns + "oMathPara";
		public static readonly XName dr_embed = dr_ns + "embed";

		public static readonly XName pr_Relationships = pr_ns + "Relationships";
		public static readonly XName pr_Relationship = pr_ns + "Relationship";
		/// <summary>
		/// Relationship attributes are unqualified, so these names carry no namespace.
		/// </summary>
		public static readonly XName pr_Id = "Id";
		public static readonly XName pr_Target = "Target";
		public static readonly XName pr_Type = "Type";

		public static readonly XName pkg_part = pkg_ns + "part";
		public static readonly XName pkg_name = pkg_ns + "name";
		public static readonly XName pkg_contentType = pkg_ns + "contentType";
		public static readonly XName pkg_padding = pkg_ns + "padding";
		public static readonly XName pkg_xmlData = pkg_ns + "xmlData";

		/// <summary>
		/// These two values together identify the main document's relationships part inside the
		/// package.
		/// </summary>
		public static readonly string pkg_contentType_relationships = "application/vnd.openxmlformats-package.relationships+xml";
		public static readonly string pkg_name_document_relationships = "/word/_rels/document.xml.rels";

		/// <summary>
		/// Only outermost sdt elements are returned; nested ones are reached through
		/// GetRevisedText's content-control branch when their parent is read.
		/// </summary>
		public List<XElement> GetContentControls()
			=> xdoc
				.Descendants(w_contentControl)
				.Where(c => !c.Ancestors(w_contentControl).Any())
				.ToList();

		/// <summary>
		/// Returns one entry per top-level content control in document order, each with ranges
		/// offset into that control's own text.
		/// </summary>
		public List<(string tag, string text, List<FormattedTextRange> ranges, string lang)> GetContentControlData(bool replaceMathChars) {
			var xcontrols = GetContentControls();
			var ret = new List<(string tag, string text, List<FormattedTextRange> ranges, string lang)>();
			foreach(var xc in xcontrols) {
				try {
					ret.Add(GetContentControlData(xc, replaceMathChars));
				} catch (Exception e) {
					// Logs and rethrows, so one unreadable control aborts the whole list instead
					// of being skipped.
					Log.Error(e, "Failed to parse open xml content control.");
					throw;
				}
			}
			return ret;
		}

		/// <summary>
		/// Builds one control's text by reading each direct child of sdtContent in order. Tag and
		/// lang are null when their elements are missing, and lang comes from the first w:lang
		/// anywhere in the content. The sdt must have an sdtContent child, since xcontent is
		/// dereferenced unchecked.
		/// </summary>
		public static (string tag, string text, List<FormattedTextRange> ranges, string lang) GetContentControlData(XElement xstd, bool replaceMathChars) {
			var xcontent = xstd.Element(w_contentControlContent);
			var tag = (string)xstd.Element(w_contentControlProps)?.Element(w_tag)?.Attribute(w_ns + "val");
			var lang = (string)xcontent.Descendants(w_ns + "lang")?.FirstOrDefault()?.Attribute(w_ns + "val");
			var textSB = new StringBuilder();
			var rangesLst = new List<FormattedTextRange>();
			try {
				foreach(var xelem in xcontent.Elements()) {
					(var text, var ranges) = GetRevisedText(xelem, true, replaceMathChars);
					// Normalize swaps characters one for one, so the ranges from GetRevisedText
					// stay aligned after tabs, breaks and other control characters become spaces.
					text = Normalize(text, true, true);
					// Shifts each child's ranges by the text already gathered; e.g. if the first
					// child yields 12 characters, a range at 0 in the second child becomes 12.
					rangesLst.AddRange(ranges.Select(r => r.WithOffset(textSB.Length)));
					textSB.Append(text);
				}
			} catch (Exception e) {
				Log.Error(e, "Failed to parse text from open xml content control element with tag {@Tag}.", tag);
				throw;
			}
			return (tag, textSB.ToString(), rangesLst, lang);
		}

		/// <summary>
		/// Maps each control character (codes 0-31) and, when replaceWS is set, each Unicode
		/// whitespace character to one space, keeping the length; e.g. "a\tb\r\n" becomes "a b  ".
		/// </summary>
		private static string Normalize(string text, bool replaceCtrl, bool replaceWS) {
			var sb = new StringBuilder(text.Length);
			foreach (var ch in text) {
				if(replaceCtrl && ch <= 31) {
					sb.Append(" ");
				} else if (replaceWS && Char.IsWhiteSpace(ch)) {
					sb.Append(" ");
				} else {
					sb.Append(ch);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The fragment must declare the w namespace, or its run and text names will not match the
		/// w_ names.
		/// </summary>
		public static (string, List<FormattedTextRange> fmt) GetRevisedText(string xml, bool preserveLength, bool replaceMathChars)
			=> GetRevisedText(XElement.Parse(xml), preserveLength, replaceMathChars);

		/// <summary>
		/// Flattens a content control, a single run or any other container into text plus formatted
		/// ranges whose Start is relative to the returned string. A null container gives an empty
		/// string and an empty list.
		/// </summary>
		public static (string, List<FormattedTextRange> fmt) GetRevisedText(XElement xcontainer, bool preserveLength, bool replaceMathChars) {
			var ret = new List<FormattedTextRange>();
			if (xcontainer == null) {
				return ("", ret);
			}
			var sb = new StringBuilder();

			List<XElement> xruns;
			// A content control is read through each of its sdtContent children recursively, with
			// preserveLength passed as true whatever the caller asked.
			if(xcontainer.Name == w_contentControl) {
				foreach(var xcc in xcontainer.Elements(w_contentControlContent)) {
					(var txt, var fmt) = GetRevisedText(xcc, true, replaceMathChars);
					ret.AddRange(fmt.Select(r => r.WithOffset(sb.Length)));
					sb.Append(txt);
				}
				return (sb.ToString(), ret);
			} else if(xcontainer.Name == w_run) {
				xruns = new List<XElement> { xcontainer };
			} else {
				// A run counts only if every element between it and the container is one of these
				// wrappers; runs under any other element, such as a deletion, a nested paragraph
				// or a table cell, are left out.
				var wrappers = new[] { w_ins, w_hyperlink, w_smartTag, w_contentControl, w_contentControlContent };
				xruns = xcontainer.Descendants(w_run)
					.Where(x => x.Ancestors().TakeWhile(a => a != xcontainer).All(a => wrappers.Contains(a.Name)))
					.ToList();
			}
			// start marks where this run's text begins, so a range covers exactly what the run
			// appended.
			foreach (var x in xruns) {
				var start = sb.Length;
				Format fmt = null;
				// fmt is assigned only at the end of this block, so any exception here leaves it
				// null and the run's text is still appended, unformatted.
				try {
					var xrprops = x.Elements(w_runProps);
					var vertalign = xrprops.Elements(w_ns + "vertAlign").Attributes(w_ns + "val").Select(a => (string)a).FirstOrDefault();
					var underline = xrprops.Elements(w_ns + "u").Attributes(w_ns + "val").Select(a => (string)a).FirstOrDefault();
					var font = GetFont(xrprops.Elements(w_ns + "rFonts").FirstOrDefault());
					var bold = xrprops.Elements(w_ns + "b").Any();
					var italic = xrprops.Elements(w_ns + "i").Any();
					// Only the value single counts as underlined; other w:u values such as double
					// do not.
					bool isunderline = underline == "single";
					bool issuperscript = vertalign == "superscript";
					bool issubscript = vertalign == "subscript";
					// A Format is created only when something is set; an rFonts element alone is
					// enough, because GetFont returns an object for it even with no attributes.
					if (bold || italic || isunderline || issuperscript || issubscript || font != null) {
						fmt = new Format {
							Bold = bold,
							Italic = italic,
							Underlined = isunderline,
							Superscript = issuperscript,
							Subscript = issubscript,
							Font = font,
						};
					}
				} catch (Exception) {
				}

				// Children not matched below, such as drawings, proofing marks or run properties,
				// add no text.
				foreach (var xe in x.Elements()) {
					if (xe.Name == w_text) {
						// Matched by local name so xml:space is found whatever its prefix; without
						// preserve, leading and trailing spaces (but not tabs) are dropped.
						bool preserveS = xe.Attributes().Any(a => a.Name.LocalName == "space" && a.Value == "preserve");
						var v = (string)xe;
						if (!preserveS) {
							v = v.Trim(' ');
						}
						sb.Append(v);
					} else if (xe.Name == w_noBreakHyphen) {
						sb.Append("-");
					} else if (xe.Name == w_softHyphen) {
						// Keeping the soft hyphen as U+00AD gives one character per source mark
						// when preserveLength is set; otherwise it disappears.
						sb.Append(preserveLength ? "\u00AD" : "");
					} else if (xe.Name == w_tab) {
						sb.Append("\t");
					} else if (xe.Name == w_ptab) {
						sb.Append("\t");
					} else if (xe.Name == w_break) {
						sb.Append("\n");
					} else if (xe.Name == w_carriageReturn) {
						sb.Append("\r");
					} else if (xe.Name == w_sym) {
						// A w:sym is translated only for the Symbol font with a char attribute;
						// any other font, or a missing char, yields the two-character
						// unknownSymbol.
						var font = xe.Attributes().Where(a => a.Name.LocalName == "font").FirstOrDefault()?.Value;
						var chr = xe.Attributes().Where(a => a.Name.LocalName == "char").FirstOrDefault()?.Value;
						if (font == "Symbol" && chr != null) {
							sb.Append(ConvertSymbolToUnicode(chr));
						} else {
							sb.Append(unknownSymbol);
						}
					}
				}

				if (replaceMathChars) {
					// May shorten the run's text and may create or change fmt, so end is taken
					// only afterwards.
					ReplaceMathChars(sb, start, ref fmt);
				}
				var end = sb.Length;
				// Empty runs and unformatted runs produce no range.
				if(end > start && fmt != null) {
					ret.Add(new FormattedTextRange {
						Start = start, Length = end - start,
						Format = fmt,
						Revision = null
					});
				}
			}
			return (sb.ToString(), ret);
		}

		/// <summary>
		/// Rewrites math alphanumeric letters in this run's part of the builder to plain
		/// compatibility forms and marks the run bold and/or italic to keep their look. Each letter
		/// is a surrogate pair with high unit 0xD835. Low units 0xDC00-0xDC33, 0xDC34-0xDC67 and
		/// 0xDC68-0xDC9B, 52 each, mean bold, italic and bold italic. NFKC folds a pair to one
		/// letter, so the text shrinks by one and i then points at the next character.
		/// </summary>
		private static void ReplaceMathChars(StringBuilder sb, int start, ref Format format) {
				try {
				if (sb.Length <= start) {
					return;
				}
				// Quick exit when the run contains no surrogate code units at all.
				if (!sb.ToString(start, sb.Length - start).Any(c => Char.GetUnicodeCategory(c) == UnicodeCategory.Surrogate)) {
					return;
				}
				bool isBold = false;
				bool isItalic = false;
				for (int i = start; i < sb.Length; ++i) {
					if (Char.IsWhiteSpace(sb[i])) continue;
					if (sb[i] == 0xD835) {
						// A lone high surrogate at the end, or a low unit outside the three
						// ranges, is left as it is.
						if (i+1 >= sb.Length) continue;
						var c1 = sb[i+1];
						if (c1 < 0xDC00 || c1 > 0xDC9B) continue;
						var mathChar = string.Format("{0}{1}", sb[i], c1);
						if (c1 >= 0xDC00 && c1 <= 0xDC33) {
							isBold = true; isItalic = false;
						} else if (c1 >= 0xDC34 && c1 <= 0xDC67) {
							isBold = false; isItalic = true;
						} else if (c1 >= 0xDC68 && c1 <= 0xDC9B) {
							isBold = true; isItalic = true;
						}
						sb.Remove(i, 2);
						sb.Insert(i, mathChar.Normalize(NormalizationForm.FormKC));
					}
				}
				// The flags are overwritten on each match, so the last math letter decides, and
				// the format covers the whole run; a run with no match keeps fmt untouched.
				if(isBold || isItalic) {
					format = format ?? new Format();
					format.Bold = isBold;
					format.Italic = isItalic;
				}
			} catch(Exception) {
			}
		}

		/// <summary>
		/// Returns null only when there is no rFonts element or reading it throws; missing
		/// attributes become null fields.
		/// </summary>
		private static Font GetFont(XElement rFonts) {
			if (rFonts == null) {
				return null;
			}
			try {
				return new Font {
					Ascii = rFonts?.Attributes(w_ns + "ascii").Select(a => (string)a).FirstOrDefault(),
					HAnsi = rFonts?.Attributes(w_ns + "hAnsi").Select(a => (string)a).FirstOrDefault(),
					Cs = rFonts?.Attributes(w_ns + "cs").Select(a => (string)a).FirstOrDefault(),
					EastAsia = rFonts?.Attributes(w_ns + "eastAsia").Select(a => (string)a).FirstOrDefault(),
					Hint = rFonts?.Attributes(w_ns + "hint").Select(a => (string)a).FirstOrDefault(),
				};
			} catch(Exception) {
				return null;
			}
		}

		/// <summary>
		/// Two characters wide, so an unmapped symbol lengthens the text by one compared with its
		/// single source mark.
		/// </summary>
		private static readonly string unknownSymbol = "??";
		/// <summary>
		/// Matches the char code as an exact string, so codes not listed, including lowercase
		/// spellings, fall to the default.
		/// </summary>
		private static string ConvertSymbolToUnicode(string chr) {
			switch (chr) {
				case "F07C": return "≃";// ASYMPTOTICALLY EQUAL TO
				case "F021": return "!"; // EXCLAMATION MARK
				case "F0B9": return "≠";// NOT EQUAL TO
				case "F023": return "#"; // NUMBER SIGN
				case "F025": return "%"; // PERCENT SIGN
				case "F026": return "&"; // AMPERSAND
				case "F028": return "("; // LEFT PARENTHESIS
				case "F029": return ")"; // RIGHT PARENTHESIS
				case "F02A": return "∗";// ASTERISK OPERATOR

				case "F041": return "A";
				case "F042": return "B";
				case "F058": return "Ξ";// GREEK CAPITAL LETTER XI
				case "F044": return "∆";// GREEK CAPITAL LETTER DELTA, INCREMENT
				case "F045": return "E";
				case "F046": return "Φ";// GREEK CAPITAL LETTER PHI
				case "F047": return "Γ";// GREEK CAPITAL LETTER GAMMA, NABLA
				case "F051": return "Θ";// GREEK CAPITAL LETTER THETA
				case "F049": return "I";
				case "F04B": return "K";// GREEK CAPITAL LETTER KAPPA
				case "F04C": return "Λ";// GREEK CAPITAL LETTER LAMDA
				case "F04D": return "M";
				case "F04E": return "N";
				case "F04F": return "O";
				case "F050": return "Π";// GREEK CAPITAL LETTER PI, N-ARY PRODUCT
				case "F059": return "Ψ";// GREEK CAPITAL LETTER PSI
				case "F052": return "P";
				case "F053": return "Σ";// GREEK CAPITAL LETTER SIGMA, N-ARY SUMMATION
				case "F054": return "T";
				case "F055": return "Υ";// GREEK CAPITAL LETTER UPSILON, GREEK HOOK SYMBOL
				case "F057": return "Ω";// GREEK CAPITAL LETTER OMEGA
				case "F043": return "X";
				case "F048": return "H";
				case "F05A": return "Z";

				case "F061": return "α";// GREEK SMALL LETTER ALPHA, ALEF SYMBOL
				case "F062": return "β";// GREEK SMALL LETTER BETA, BETH SYMBOL
				case "F078": return "ξ";// GREEK SMALL LETTER XI 
				case "F064": return "δ";// GREEK SMALL LETTER DELTA
				case "F065": return "\uEFEC";// private symbol services
				case "F06A": return "φ";// GREEK SMALL LETTER PHI
				case "F067": return "γ";// GREEK SMALL LETTER GAMMA
				case "F071": return "θ";// GREEK SMALL LETTER THETA
				case "F069": return "ι";// GREEK SMALL LETTER IOTA
				case "F06B": return "κ";// GREEK SMALL LETTER KAPPA
				case "F06C": return "λ";// GREEK SMALL LETTER LAMDA
				case "F06D": return "μ";// GREEK SMALL LETTER MU
				case "F06E": return "ν";// GREEK SMALL LETTER NU
				case "F06F": return "ο";// GREEK SMALL LETTER OMICRON
				case "F070": return "π";// GREEK SMALL LETTER PI
				case "F079": return "ψ";// GREEK SMALL LETTER PSI
				case "F072": return "ρ";// GREEK SMALL LETTER RHO
				case "F073": return "σ";// GREEK SMALL LETTER SIGMA
				case "F074": return "τ";// GREEK SMALL LETTER TAU
				case "F075": return "υ";// GREEK SMALL LETTER UPSILON
				case "F077": return "ω";// GREEK SMALL LETTER OMEGA
				case "F063": return "χ";// GREEK SMALL LETTER CHI
				case "F068": return "η";// GREEK SMALL LETTER ETA
				case "F07A": return "ζ";// GREEK SMALL LETTER ZETA

				case "F0B1": return "±";// PLUS-MINUS SIGN
				case "F066": return "ϕ";// GREEK PHI SYMBOL
				case "F04A": return "ϑ";// GREEK THETA SYMBOL
				case "F076": return "ϖ";// GREEK PI SYMBOL

				case "F02C": return ","; // COMMA
				case "F0AE": return "→";
				case "F02E": return "."; // FULL STOP
				case "F02F": return "/"; // SOLIDUS
				case "F0D0": return "∠";// ANGLE
				case "F030": return "0";
				case "F031": return "1";
				case "F032": return "2";
				case "F033": return "3";
				case "F05C": return "∴";// THEREFORE
				case "F034": return "4";
				case "F035": return "5";
				case "F036": return "6";
				case "F037": return "7";
				case "F038": return "8";
				case "F039": return "9";
				case "F03A": return ":"; // COLON
				case "F03B": return ";"; // SEMICOLON
				case "F03C": return "<"; // LESS-THAN SIGN
				case "F0AC": return "←";// LEFTWARDS ARROW, GET
				case "F0A3": return "≤";// LESS-THAN OR EQUAL TO
				case "F0AB": return "↔";// LEFT RIGHT ARROW
				case "F03D": return "="; // EQUALS SIGN
				case "F0BA": return "≡";// IDENTICAL TO
				case "F040": return "≅";// APPROXIMATELY EQUAL TO
				case "F03E": return ">"; // GREATER-THAN SIGN
				case "F0B3": return "≥";// GREATER-THAN OR EQUAL TO
				case "F03F": return "?"; // QUESTION MARK
				case "F0D9": return "∧";// LOGICAL AND, WEDGE
				case "F0C0": return "ℵ";// ALEF SYMBOL, FIRST TRANSFINITE CARDINAL
				case "F0A7": return "♣";// BLACK CLUB SUIT, SHAMROCK
				case "F0BF": return "↵";// DOWNWARDS ARROW WITH CORNER LEFTWARDS
				case "F0A8": return "♦";// BLACK DIAMOND SUIT
				case "F0F0": return "€";// EURO SIGN
				case "F0A9": return "♥";// BLACK HEART SUIT, VALENTINE, HEARTSUIT
				case "F0C1": return "ℑ";// BLACK-LETTER CAPITAL I, IMAGINARY PART
				case "F0DA": return "∨";// LOGICAL OR
				case "F0C2": return "ℜ";// BLACK-LETTER CAPITAL R, REAL PART SYMBOL
				case "F0AA": return "♠";// BLACK SPADE SUIT
				case "F05B": return "["; // LEFT SQUARE BRACKET
				case "F05D": return "]"; // RIGHT SQUARE BRACKET
				case "F05F": return "_"; // LOW LINE
				case "F07E": return "~"; // TILDE
				case "F0DF": return "⇓";// DOWNWARDS DOUBLE ARROW
				case "F0DD": return "⇑";// UPWARDS DOUBLE ARROW
				case "F0C4": return "⊗";// CIRCLED TIMES, VECTOR PRODUCT
				case "F0C5": return "⊕";// CIRCLED PLUS, DIRECT SUM
				case "F0C7": return "∩";// INTERSECTION, CAP
				case "F0C8": return "∪";// UNION, CUP
				case "F0AF": return "↓";// DOWNWARDS ARROW
				case "F0B0": return "°";// DEGREE SIGN
				case "F0B8": return "÷";// DIVISION SIGN
				case "F0C6": return "∅";// EMPTY SET, NULL SET, DIAMETER
				case "F0A4": return "∕";// DIVISION SLASH
				case "F022": return "∀";// FOR ALL
				case "F0A2": return "′";// PRIME
				case "F0D1": return "∇";// NABLA
				case "F0DB": return "⇔";// LEFT RIGHT DOUBLE ARROW
				case "F0CD": return "⊆";// SUBSET OF OR EQUAL TO
				case "F0A5": return "∞";// INFINITY
				case "F0F2": return "∫";// INTEGRAL
				case "F0CA": return "⊇";// SUPERSET OF OR EQUAL TO
				case "F0DC": return "⇐";// LEFTWARDS DOUBLE ARROW
				case "F0E1": return "〈";// LEFT-POINTING ANGLE BRACKET, BRA
				case "F0E0": return "◇";// WHITE DIAMOND
				case "F02D": return "−";
				case "F0CE": return "∈";// ELEMENT OF
				case "F0B4": return "×";// MULTIPLICATION SIGN, VECTOR OR CROSS PRODUCT
				case "F0CB": return "⊄";// NOT A SUBSET OF
				case "F0CF": return "∉";// NOT AN ELEMENT OF
				case "F0D8": return "¬";// NOT SIGN
				case "F0B6": return "∂";// PARTIAL DIFFERENTIAL
				case "F02B": return "+";
				case "F05E": return "⊥";// UP TACK, ORTHOGONAL TO, PERPENDICULAR
				case "F0D5": return "∏";// N-ARY PRODUCT, PRODUCT SIGN
				case "F0B5": return "∝";// PROPORTIONAL TO
				case "F0DE": return "⇒";// RIGHTWARDS DOUBLE ARROW
				case "F0F1": return "〉";// RIGHT-POINTING ANGLE BRACKET, KET
				case "F0CC": return "⊂";// SUBSET OF
				case "F0B2": return "″";// DOUBLE PRIME, SECOND
				case "F0C9": return "⊃";// SUPERSET OF
				case "F027": return "∍";// SMALL CONTAINS AS MEMBER
				case "F0E5": return "∑";// N-ARY SUMMATION
				case "F024": return "∃";// THERE EXISTS
				case "F056": return "ς";// GREEK SMALL LETTER FINAL SIGMA
				case "F0BC": return "…";// HORIZONTAL ELLIPSIS
				case "F0F3": return "⌠";// TOP HALF INTEGRAL
				case "F0F5": return "⌡";// BOTTOM HALF INTEGRAL
				case "F0AD": return "↑";// UPWARDS ARROW
				case "F0C3": return "℘";// SCRIPT CAPITAL P, WEIERSTRASS ELLIPTIC FUNCTION
				case "F0BB": return "≈";// ALMOST EQUAL TO
				default:
					return unknownSymbol;
			}
		}

		// special processing adjustments:

		public void UnwrapParagraph() {
			// Reduces the body to one paragraph, the first w:p anywhere in the document; nothing
			// changes when the body or any paragraph is missing.
			var xdocBody = xdoc.Descendants(w_body).FirstOrDefault();
			if(xdocBody == null) {
				return;
			}
			var xpar = xdoc.Descendants(w_par).FirstOrDefault();
			if(xpar == null) {
				return;
			}
			// RemoveAll also strips the body's attributes and its section properties. Add then
			// attaches xpar, and LINQ to XML adds a copy if it still has a parent inside a removed
			// subtree.
			xdocBody.RemoveAll();
			xdocBody.Add(xpar);
		}

		/// <summary>
		/// Copies the first non-property child of the first paragraph (or, if there is none, of the
		/// first table cell) and gathers the package parts its r:embed references point to. Returns
		/// false when the body, container, child, relationship entry or target part is missing, in
		/// which case xelem and relatedParts may already be partly filled.
		/// </summary>
		public bool ExtractContent(out XElement xelem, out Dictionary<(string relId, string relType), XElement> relatedParts, Func<string, string> makeUniqueRelId) {
			xelem = null;
			relatedParts = new Dictionary<(string relId, string relType), XElement>();

			var xdocBody = xdoc.Descendants(w_body).FirstOrDefault();
			if (xdocBody == null) {
				return false;
			}
			var xpar = xdocBody.Descendants(w_par).FirstOrDefault();
			if(xpar == null) {
				xpar = xdocBody.Descendants(w_tc).FirstOrDefault();
			}
			if(xpar == null) {
				return false;
			}
			var xfirst = xpar.Elements().Where(x => x.Name != w_parProps && x.Name != w_tcProps).FirstOrDefault();
			if(xfirst == null) {
				return false;
			}
			// Parsing the serialized element gives a detached deep copy, so renaming ids below
			// leaves this document unchanged.
			xelem = XElement.Parse(xfirst.ToString());

			// update rels

			var relIds = xelem.DescendantsAndSelf().SelectMany(x => x.Attributes().Where(a => a.Name == dr_embed)).ToList();
			var relMap = relIds.Select(a => (string)a).Distinct().ToList();
			var relDict = new Dictionary<string, string>();

			// makeUniqueRelId runs once per distinct id, so repeated references share the new id;
			// e.g. with Unsubstitute's generator rId5 might become rId5-0-1A2B.
			foreach (var a in relMap) {
				relDict[a] = makeUniqueRelId(a);
			}
			foreach (var a in relIds) {
				a.Value = relDict[a.Value];
			}
			// Content without embedded references needs no parts.
			if(relMap.Count == 0) {
				return true;
			}

			// Lookups use the original ids in relMap, since the package's relationships part keeps
			// its old ids.
			var xrels = xdoc
				.Descendants(pkg_part)
				.Where(x => (string)x.Attribute(pkg_contentType) == pkg_contentType_relationships)
				.Where(x => (string)x.Attribute(pkg_name) == pkg_name_document_relationships)
				.ToList();


			foreach (var relId in relMap) {
				var xrel = xrels.Descendants().Where(x => x.Name == pr_Relationship && (string)x.Attribute(pr_Id) == relId).FirstOrDefault();
				var target = (string)xrel?.Attribute(pr_Target);
				var type = (string)xrel?.Attribute(pr_Type);
				if(target == null || type == null) {
					return false; // --> target doc without converted assets
				}
				// Targets are relative to /word/; e.g. media/image1.png resolves to the part named
				// /word/media/image1.png.
				var path = "/word/" + target;
				var xpart = xdoc.Descendants(pkg_part).Where(x => (string)x.Attribute(pkg_name) == path).FirstOrDefault();
				if(xpart == null) {
					return false; // --> target doc with corrupt assets
				}
				// Keyed by the new id and the relationship type, so the caller can write a
				// matching Relationship entry.
				relatedParts[(relDict[relId], type)] = XElement.Parse(xpart.ToString());
			}
			return true;
		} // method: ExtractContent

		public void AddRelationship() {

		}

		/// <summary>
		/// Cuts each element matching shouldSubstitute out of the body and leaves a text
		/// placeholder holding its key. For each key it returns a copy of the whole package whose
		/// body is just a paragraph holding that element. The search restarts from the body after
		/// each cut, so shouldSubstitute must not match the placeholder run or text it inserts, or
		/// that spot is found again.
		/// </summary>
		public Dictionary<string, XDocument> Substitute(Func<XElement, bool> shouldSubstitute, Func<XElement, int, string> getKey) {
			var dict = new Dictionary<string, XDocument>();

			var xbody = this.xdoc.Descendants(w_body).FirstOrDefault();
			if (xbody == null) {
				return dict;
			}

			int count = 0;
			while (true) {
				var xel = xbody.Descendants().FirstOrDefault(shouldSubstitute);
				if (xel == null) {
					break;
				}

				// The copy is taken before this element is removed and keeps every other package
				// part; only its body is replaced.
				var xdcp = XDocument.Parse(xdoc.ToString());
				var xbcp = xdcp.Descendants(w_body).FirstOrDefault();
				var xpar = new XElement(w_par);
				xbcp.RemoveAll();
				xbcp.Add(xpar);

				// A null key stops the whole pass and leaves this and any later matches in place;
				// count is the number of elements already substituted, starting at 0.
				var key = getKey(xel, count);
				if(key == null) {
					break;
				}

				// An element inside a run is swapped for a w:t in that same run and wrapped in a
				// fresh run in the copy; any other element is swapped for a whole run and moved as
				// it is.
				if(xel.Parent.Name == w_run) {
					xel.AddBeforeSelf(new XElement(w_text, key));
					xel.Remove();
					// Remove has already detached xel, so it moves into the copy rather than being
					// cloned.
					xpar.Add(new XElement(w_run, xel));
				} else {
					xel.AddBeforeSelf(new XElement(w_run, new XElement(w_text, key)));
					xel.Remove();
					xpar.Add(xel);
				}
				// A repeated key replaces the earlier copy.
				dict[key] = xdcp;
				count++;
			}
			return dict;
		}

		/// <summary>
		/// Reverses Substitute-style placeholders: each match is replaced by the content extracted
		/// from the sub-document under its key, and that sub-document's embedded parts are copied
		/// in under unique names. Returns true only when no placeholder failed through a missing
		/// key or a failed extraction; a null key is skipped without counting as a failure.
		/// </summary>
		public bool Unsubstitute(Dictionary<string, OpenXmlDocument> dict, Func<XElement, bool> shouldUnsubstitute, Func<XElement, string> getKey) {

			var xbody = this.xdoc.Descendants(w_body).FirstOrDefault();
			if (xbody == null) {
				return false;
			}

			int count = 0;
			int fail_count = 0;
			// Matches are listed before any change, so inserting and removing below cannot disturb
			// the iteration.
			var xels = xbody.Descendants().Where(shouldUnsubstitute).ToList();
			// One random value per call, written in hex, keeps renamed ids and parts apart from
			// those of earlier calls; count separates placeholders within this call.
			int rand = new Random().Next();
			foreach (var xel in xels) {
				var key = getKey(xel);
				if (key == null) {
					continue;
				}
				OpenXmlDocument subDoc;
				if (!dict.TryGetValue(key, out subDoc)) {
					fail_count++;
					continue;
				}
				// The id generator runs inside ExtractContent while count still holds its old
				// value. With count 0 and rand 0x1A2B, rId5 becomes rId5-0-1A2B, while part names
				// below use the incremented count and get -1-1A2B.
				if(!subDoc.ExtractContent(out var xsubroot, out var relatedParts, id => $"{id}-{count}-{rand:X}")) {
					fail_count++;
					continue;
				}
				count++;
				// append extracted related parts to this xdoc
				if(relatedParts.Count > 0) {
					// Looks only at direct children of the package root for the document
					// relationships part, and creates an empty one if none exists.
					var xrels = xdoc.Root.Elements(pkg_part).Where(x => (string)x.Attribute(pkg_contentType) == pkg_contentType_relationships).Where(x => (string)x.Attribute(pkg_name) == pkg_name_document_relationships).FirstOrDefault();
					if(xrels == null) {
						xrels = new XElement(pkg_part,
							new XAttribute(pkg_name, pkg_name_document_relationships),
							new XAttribute(pkg_contentType, pkg_contentType_relationships),
							new XAttribute(pkg_padding, 256),
							new XElement(pkg_xmlData,
								new XElement(pr_Relationships)));
						xdoc.Root.Add(xrels);
					}
					// New Relationship entries go into the first Relationships element of that
					// part.
					var xrelBase = xrels.Descendants(pr_Relationships).First();
					foreach (var relKey in relatedParts.Keys) {
						(var id, var type) = relKey;
						var xpart = relatedParts[(id, type)];
						var name = xpart.Attribute(pkg_name).Value;
						// Parts outside /word/ are neither added nor referenced.
						if (name.StartsWith("/word/")) {
							string target = name.Substring("/word/".Length);
							string extension = Path.GetExtension(target);
							string fileName = Path.GetFileNameWithoutExtension(target);
							string directory = Path.GetDirectoryName(target);
							// Adds the same suffix to the file name; e.g. media/image1.png with
							// count 1 and rand 0x1A2B becomes media/image1-1-1A2B.png.
							target = $"{directory}/{fileName}-{count}-{rand:X}{extension}";
							name = "/word/" + target;
							xpart.Attribute(pkg_name).Value = name;
							var xrel = new XElement(pr_Relationship,
								new XAttribute(pr_Id, id),
								new XAttribute(pr_Type, type),
								new XAttribute(pr_Target, target));
							xrelBase.Add(xrel);
							// The part element, already a copy from ExtractContent, is appended to
							// the package root under its new name.
							xdoc.Root.Add(xpart);
						}
					}
				}

				// insert extracted content
				var xparent = xel.Parent;
				// Block-level parents need a paragraph, so extracted inline content such as a run
				// is wrapped in w:p before it takes the placeholder's place.
				if (xparent.Name==w_body || xparent.Name == w_tc || xparent.Name == w_contentControlContent) {
					xsubroot = new XElement(w_par, xsubroot);
				}

				// The extracted content goes in before the placeholder, which is then removed.
				xel.AddBeforeSelf(xsubroot);
				xel.Remove();
			}
			return fail_count == 0;
		} // method: Unsubstitute

	} // class: OpenXmlDocument

} // namespace
