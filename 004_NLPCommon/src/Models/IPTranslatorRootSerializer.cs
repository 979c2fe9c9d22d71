/*
 * Converts between the IPTranslatorRoot model and its XML form. IPTranslatorRootXmlSerializer
 * handles the text in both directions. Reading is lenient: a segment, range, format, revision,
 * ignored-error or translation-memory entry that throws is logged and dropped, a dictionary that
 * fails becomes empty, and missing values get defaults. The file version read from the XML decides
 * how segment ids are read. Writing always stamps the current version and always writes
 * dictionaries in the newer single-dictionary form.
 */
using NLP.Common.Models.Xml;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace NLP.Common.Models;

public static class IPTranslatorRootSerializer
{
    /// <summary>
    /// Version threshold compared with the file's Version. At or above it, segment ids are used as
    /// stored; below it, ids are numeric and get reformatted.
    /// </summary>
    public const int V2 = 0x02000000;

    /// <summary>
    /// Wraps the string in a StringReader so text and stream input share one path through Read.
    /// </summary>
    public static IPTranslatorRoot Parse(string xml)
    {
        return Read(new StringReader(xml));
    }

    public static IPTranslatorRoot Read(TextReader reader)
    {
        var xroot = IPTranslatorRootXmlSerializer.Read(reader);
        return FromXml(xroot);
    }

    public static string ToString(IPTranslatorRoot? ipTranslatorRoot)
    {
        // The serializer writes into an in-memory StringWriter, and its accumulated text is
        // returned.
        var writer = new StringWriter();
        Write(writer, ipTranslatorRoot);

        return writer.ToString();
    }

    public static void Write(TextWriter writer, IPTranslatorRoot? ipTranslatorRoot)
    {
        var xroot = ToXml(ipTranslatorRoot);
        IPTranslatorRootXmlSerializer.Write(writer, xroot);
    }

    private static IPTranslatorRoot FromXml(IPTranslatorRootXml xroot)
    {
        // Defaults fill gaps. An empty Guid gets a fresh id, and DateTime.MinValue becomes the
        // current local time. Each language comes from the root, then the first V1 dictionary,
        // then "en" or "de". When there is exactly one V1 dictionary it replaces the root
        // Dictionary; with zero or several, the V1 list is ignored. Null collections become empty
        // lists, and entries whose conversion returned null are filtered out.
        var root = new IPTranslatorRoot
        {
            DocumentId = xroot.DocumentId != Guid.Empty ? xroot.DocumentId : Guid.NewGuid(),
            DocumentCustomRef = xroot.DocumentCustomRef,
            DocumentCreated = xroot.DocumentCreated != DateTime.MinValue ? xroot.DocumentCreated : DateTime.Now,
            SourceLanguage = xroot.SourceLanguage ?? xroot.V1_Dictionaries?.FirstOrDefault()?.SourceLanguage ?? "en",
            TargetLanguage = xroot.TargetLanguage ?? xroot.V1_Dictionaries?.FirstOrDefault()?.TargetLanguage ?? "de",
            Dictionary = xroot.V1_Dictionaries?.Count() == 1 ? FromXml(xroot.V1_Dictionaries[0]) : FromXml(xroot.Dictionary),  //migration code
            Segments = xroot.Segments?.Select(s => FromXml(s, xroot.Version)).Where(s => s != null).ToList()! ?? [],
            IgnoreValidationErrors = xroot.IgnoreValidationErrors?.Select(e => FromXml(e)).Where(e => e != null).ToList()! ?? [],
            TranslationMemories = xroot.TranslationMemories?.Select(tm => FromXml(tm, xroot.Version)).Where(tm => tm != null).ToList()! ?? [],
        };

        return root;
    }

    /// <summary>
    /// A null dictionary gives an empty one, and null entry texts become "". The try wraps the
    /// whole build, so one failing entry discards the entire dictionary rather than just that
    /// entry.
    /// </summary>
    private static Dictionary FromXml(DictionaryXml? dictionary)
    {
        if (dictionary == null)
        {
            return new Dictionary();
        }

        try
        {
            var result = new Dictionary
            {
                SourceLanguage = dictionary.SourceLanguage,
                TargetLanguage = dictionary.TargetLanguage,
                Entries = new ObservableCollection<DictionaryEntry>(
                    dictionary.Entries?.Select(e => new DictionaryEntry
                    {
                        SourceText = e.SourceText ?? "",
                        TargetText = e.TargetText ?? "",
                        IsLiteral = e.IsLiteral
                    }) ?? new DictionaryEntry[0]
                ),
            };

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read dictionary.");

            return new Dictionary();
        }
    }

    /// <summary>
    /// Same mapping as the newer dictionary reader, applied to the V1 shape that
    /// FromXml(IPTranslatorRootXml) migrates from.
    /// </summary>
    private static Dictionary FromXml(V1_DictionaryXml? dictionary)
    {
        if (dictionary == null)
        {
            return new Dictionary();
        }

        try
        {
            var result = new Dictionary
            {
                SourceLanguage = dictionary.SourceLanguage,
                TargetLanguage = dictionary.TargetLanguage,
                Entries = new ObservableCollection<DictionaryEntry>(
                    dictionary.Entries?.Select(e => new DictionaryEntry
                    {
                        SourceText = e.SourceText ?? "",
                        TargetText = e.TargetText ?? "",
                        IsLiteral = e.IsLiteral
                    }) ?? new DictionaryEntry[0]
                ),
            };

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read dictionary.");

            return new Dictionary();
        }
    }

    private static Segment? FromXml(SegmentXml segment, int version)
    {
        try
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // Below V2 the stored id is parsed as a decimal int and rewritten as eight uppercase
            // hex digits. For example, "255" becomes "000000FF". A non-numeric legacy id throws
            // here and the segment is dropped.
            var id = version >= V2 ? segment.SegId : $"{int.Parse(segment.SegId):X8}";
#pragma warning restore CS0618

            // Formatted ranges that failed to convert are removed. Stage is a plain int cast, so
            // an undefined number is kept as is.
            var result = new Segment(id, segment.ParId, segment.Order,
                segment.SourceText, segment.SourceRanges, segment.SourceFormattedRanges?.Select(f => FromXml(f)).Where(f => f != null).ToList()! ?? [],
                segment.TargetText, segment.TargetRanges, segment.TargetFormattedRanges?.Select(f => FromXml(f)).Where(f => f != null).ToList()! ?? [],
                segment.AlignmentScores, (Stage)segment.Stage, false);
            // If validation throws, the catch below logs it and returns null, which the root
            // reader filters out.
            result.EnsureValid();

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read segment with id {@SegId}.", segment?.SegId);

            return null;
        }
    }

    private static FormattedTextRange? FromXml(FormattedTextRangeXml? formatted)
    {
        // Any exception while building the range, including one from its argument, is logged and
        // returns null, and the segment reader then skips that range.
        try
        {
            return new FormattedTextRange
            {
                Start = formatted.Start,
                Length = formatted.Length,
                Format = FromXml(formatted.Format),
                Revision = FromXml(formatted.Revision)
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read formatted text range.");

            return null;
        }
    }

    private static Format? FromXml(FormatXml? format)
    {
        if (format == null)
        {
            return null;
        }

        try
        {
            // Numeric flags are true only when positive: Bold 2 gives true, while 0 or -1 give
            // false. A FontSize of zero or less means unset. If Font.Parse throws, the whole
            // format becomes null.
            return new Format
            {
                Font = !string.IsNullOrEmpty(format.Font) ? Font.Parse(format.Font) : null,
                FontSize = format.FontSize <= 0 ? null : format.FontSize,
                Subscript = format.Subscript > 0,
                Superscript = format.Superscript > 0,
                Bold = format.Bold > 0,
                Italic = format.Italic > 0,
                StrikedOut = format.StrikedOut > 0,
                Underlined = format.Underlined > 0,
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read format.");

            return null;
        }
    }

    private static Revision? FromXml(RevisionXml? revision)
    {
        if (revision == null)
        {
            return null;
        }

        try
        {
            return new Revision()
            {
                Type = (RevisionType)revision.Type,
                RemovedText = revision.RemovedText,
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read revision.");

            return null;
        }
    }

    private static IgnoreValidationError? FromXml(IgnoreValidationErrorXml? error)
    {
        try
        {
            return new IgnoreValidationError()
            {
                SegId = error.SegId,
                Hash = error.Hash,
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read ignore validation error.");

            return null;
        }
    }

    private static TranslationMemory? FromXml(TranslationMemoryXml? tm, int version)
    {
        try
        {
            // Only Path is carried over, and a failure drops this memory from the list.
            return new TranslationMemory(tm.Path);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read translation memory.");

            return null;
        }
    }

    private static IPTranslatorRootXml ToXml(IPTranslatorRoot? root)
    {
        // Version is set to CurrentVersion, so a file written here is read back with the V2 id
        // handling. Segments skipped below are not restored from this file when it is read again.
        var xroot = new IPTranslatorRootXml
        {
            DocumentId = root.DocumentId,
            DocumentCustomRef = root.DocumentCustomRef,
            DocumentCreated = root.DocumentCreated,
            Version = root.CurrentVersion,
            SourceLanguage = root.SourceLanguage,
            TargetLanguage = root.TargetLanguage,
            Dictionary = ToXml(root.Dictionary),
            Segments = root.Segments.Where(s => !s.FromTranslationMemory).Select(s => ToXml(s)).ToArray(),  //dont serialize from tm (they are in the tm anyway)
            IgnoreValidationErrors = root.IgnoreValidationErrors.Select(e => ToXml(e)).ToArray(),
            TranslationMemories = root.TranslationMemories.Select(tm => ToXml(tm)).ToArray(),
        };

        return xroot;
    }

    private static DictionaryXml ToXml(Dictionary dictionary)
    {
        // Only DictionaryXml is written, never the V1 form, so a migrated file loses its V1 layout
        // once saved.
        return new DictionaryXml()
        {
            SourceLanguage = dictionary.SourceLanguage,
            TargetLanguage = dictionary.TargetLanguage,
            Entries = dictionary.Entries.Select(e => new DictionaryEntryXml
            {
                SourceText = e.SourceText,
                TargetText = e.TargetText,
                IsLiteral = e.IsLiteral
            }).ToArray(),
        };
    }

    private static SegmentXml ToXml(Segment segment)
    {
        return new SegmentXml
        {
            SegId = segment.SegId,
            ParId = segment.ParId,
            Order = segment.Order,
            SourceText = segment.SourceText,
            SourceRanges = segment.SourceRanges,
            SourceFormattedRanges = segment.SourceFormattedRanges.Select(f => ToXml(f)).ToArray(),
            TargetText = segment.TargetText,
            TargetRanges = segment.TargetRanges,
            TargetFormattedRanges = segment.TargetFormattedRanges.Select(f => ToXml(f)).ToArray(),
            AlignmentScores = [.. segment.AlignmentScores],
            Stage = (int)segment.Stage,
        };
    }

    private static FormattedTextRangeXml ToXml(FormattedTextRange formatted)
    {
        return new FormattedTextRangeXml()
        {
            Start = formatted.Start,
            Length = formatted.Length,
            Format = ToXml(formatted.Format),
            Revision = ToXml(formatted.Revision),
        };
    }

    private static FormatXml? ToXml(Format? format)
    {
        if (format == null)
        {
            return null;
        }

        // Inverse of the format reader: a null FontSize is written as 0 and each flag as 1 or 0,
        // and both read back to the same values.
        return new FormatXml()
        {
            Font = format.Font?.ToString(),
            FontSize = format.FontSize ?? 0,
            Subscript = format.Subscript ? 1 : 0,
            Superscript = format.Superscript ? 1 : 0,
            Bold = format.Bold ? 1 : 0,
            Italic = format.Italic ? 1 : 0,
            StrikedOut = format.StrikedOut ? 1 : 0,
            Underlined = format.Underlined ? 1 : 0,
        };
    }

    private static RevisionXml? ToXml(Revision? revision)
    {
        if (revision == null)
        {
            return null;
        }

        return new RevisionXml()
        {
            Type = (int)revision.Type,
            RemovedText = revision.RemovedText,
        };
    }

    private static IgnoreValidationErrorXml ToXml(IgnoreValidationError error)
    {
        return new IgnoreValidationErrorXml
        {
            SegId = error.SegId,
            Hash = error.Hash,
        };
    }

    private static TranslationMemoryXml ToXml(TranslationMemory tm)
    {
        return new TranslationMemoryXml()
        {
            Path = tm.Path,
        };
    }
}
