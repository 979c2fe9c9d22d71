/*
 * Holds one translation project in memory: the language pair, a bilingual dictionary, segments,
 * ignored validation errors and attached translation memories. Segment and ignore-list operations
 * run under one private lock. A memory is first registered by path and then loaded on request; its
 * pairs join the same segment list, keyed by SegId, so a repeat load adds no duplicates. Removing
 * a memory also drops each segment whose SegId starts with its path and a question mark.
 */
using Newtonsoft.Json;
using NLP.Common;
using NLP.Common.Dictionaries;
using NLP.Common.Text;
using NMT.Common.Utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NLP.Common.Models
{
    public class IPTranslatorRoot
    {
        public const int MajorVersion = 2;
        public const int MinorVersion = 5;
        public const int Revision = 0;
        public const int Build = 0;
        public const string IPTranslatorRootElementName = "GarraNor-IPTranslator";

        public Guid DocumentId { get; set; } = Guid.NewGuid();
        public DateTime DocumentCreated { get; set; } = DateTime.Now;
        public string DocumentCustomRef { get; set; }
        public int CurrentVersion => (MajorVersion << 24) + (MinorVersion << 16) + (Revision << 8) + Build;
        public string SourceLanguage { get; set; }
        public string TargetLanguage { get; set; }
        public Dictionary Dictionary { get; internal set; } = new Dictionary();
        internal List<Segment> Segments { get; set; } = new List<Segment>();
        internal List<IgnoreValidationError> IgnoreValidationErrors { get; set; } = new List<IgnoreValidationError>();
        internal List<TranslationMemory> TranslationMemories { get; set; } = new List<TranslationMemory>();
        /// <summary>
        /// Only dictionary entries and segments count; ignored errors and translation memories do
        /// not make a project non-empty.
        /// </summary>
        public bool IsEmpty => Dictionary.Entries.Count == 0 && Segments.Count == 0;

        /// <summary>
        /// Guards Segments and IgnoreValidationErrors. The lock is reentrant, so methods that hold
        /// it can still call GetSegment and RemoveSegment.
        /// </summary>
        private readonly object syncRoot = new object();

        public Segmenter GetSourceSegmenter()
        {
            // Only German and English have dedicated segmenters; any other code, null included,
            // gets the default.
            switch (SourceLanguage)
            {
                case "de": return Segmenter.DE();
                case "en": return Segmenter.EN();
                default: return Segmenter.Default();
            }
        }

        public Segmenter GetSourceSegmenter(SegmentationConfig config)
        {
            // Each listed code maps to one fixed regional culture, and unknown or null codes use
            // the invariant culture.
            var culture = SourceLanguage switch
            {
                "de" => new CultureInfo("de-DE"),
                "en" => new CultureInfo("en-US"),
                "fr" => new CultureInfo("fr-FR"),
                "es" => new CultureInfo("es-ES"),
                "it" => new CultureInfo("it-IT"),
                "ro" => new CultureInfo("ro-RO"),
                "ru" => new CultureInfo("ru-RU"),
                "ja" => new CultureInfo("ja-JP"),
                "ko" => new CultureInfo("ko-KR"),
                "zh" => new CultureInfo("zh-CN"),
                "ar" => new CultureInfo("ar-AE"),
                _ => CultureInfo.InvariantCulture,
            };

            return Segmenter.FromSegmentationConfig(config, culture);
        }

        public Segmenter LoadSourceSegmenterOrDefault(string path)
        {
            try
            {
                // A failure here, such as a missing file or malformed JSON, is logged below and
                // answered with the built-in segmenter for the language.
                var config = JsonConvert.DeserializeObject<SegmentationConfig>(System.IO.File.ReadAllText(path));
                return GetSourceSegmenter(config);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to load segmentation config from {@Path}. Using built-in defaults.", path);
                return GetSourceSegmenter();
            }
        }

        public DictionaryFinder GetDictionaryFinder()
        {
            return new DictionaryFinder(Dictionary.Entries, SourceLanguage, TargetLanguage);
        }

        public Segment GetSegment(string segId)
        {
            lock (syncRoot)
            {
                if (string.IsNullOrEmpty(segId)) return null;
                return Segments.FirstOrDefault(s => s.SegId == segId);
            }
        }

        public IReadOnlyList<Segment> GetSegments()
        {
            return GetSegments(_ => true);
        }

        public IReadOnlyList<Segment> GetSegments(Func<Segment, bool> predicate)
        {
            lock (syncRoot)
            {
                var list = new List<Segment>();
                // Sorting and copying happen inside the lock, so callers get a snapshot they can
                // iterate while others change Segments. The predicate also runs under the lock.
                foreach (var s in Segments.OrderBy(s => s.Order).Where(predicate))
                    list.Add(s);
                return list;
            }
        }

        public Segment EnsureSegment(string segId, string sourceText, IEnumerable<FormattedTextRange> sourceRanges = null, string targetText = "", Stage stage = Stage.None)
        {
            lock (syncRoot)
            {
                var segment = GetSegment(segId);

                if (segment == null)
                {
                    // A new segment that has target text but no stage is marked as machine output.
                    if (!string.IsNullOrEmpty(targetText) && stage == Stage.None)
                        stage = Stage.Machine;

                    segment = new Segment(segId, sourceText, sourceRanges, targetText, stage);
                    Segments.Add(segment);
                    return segment;
                }
                else
                {
                    // An existing segment is returned as is, and the texts, ranges and stage
                    // passed in are ignored.
                    return segment;
                }
            }
        }

        public void UpdateSegment(Segment seg)
        {
            lock (syncRoot)
            {
                // Every segment with this id is replaced by a clone, so later edits to the
                // caller's object do not reach the stored copy. The clone goes to the end of the
                // list, and GetSegments sorts by Order.
                RemoveSegment(seg.SegId);
                Segments.Add(seg.Clone());
            }
        }

        public void ClearSegments()
        {
            lock (syncRoot)
            {
                Segments.Clear();
            }
        }

        public void RemoveSegment(string segId)
        {
            lock (syncRoot) Segments.RemoveAll(s => s.SegId == segId);
        }

        public void IgnoreValidationError(string segId, string message)
        {
            lock (syncRoot)
            {
                // The message is stored as its hash, so only the identical text matches later. The
                // check keeps one entry per segment and hash.
                var hash = Murmur3.Hash(message);
                if (!IgnoreValidationErrors.Any(e => e.SegId == segId && e.Hash == hash))
                    IgnoreValidationErrors.Add(new IgnoreValidationError() { SegId = segId, Hash = hash });
            }
        }

        public bool ShouldIgnoreValidationError(string segId, string message)
        {
            lock (syncRoot)
            {
                var hash = Murmur3.Hash(message);
                // An entry with a null or empty SegId applies to every segment, so ignoring with a
                // null segId silences that message everywhere.
                return IgnoreValidationErrors.Any(e => (string.IsNullOrEmpty(e.SegId) || e.SegId == segId) && e.Hash == hash);
            }
        }

        public void RestoreValidationErrors(string segId)
        {
            lock (syncRoot)
            {
                // Only entries whose SegId equals this id exactly are removed; global entries stay
                // unless the same empty or null id is passed.
                IgnoreValidationErrors.RemoveAll(e => e.SegId == segId);
            }
        }

        public void RestoreAllValidationErrors()
        {
            lock (syncRoot)
            {
                IgnoreValidationErrors.Clear();
            }
        }

        public IEnumerable<TranslationMemory> GetTranslationMemories()
        {
            return TranslationMemories;
        }

        public void AddTranslationMemory(string path, bool load)
        {
            // Paths match ignoring case, so the same file registered in another casing reuses the
            // first entry and its stored path.
            var tm = TranslationMemories.FirstOrDefault(x => x.Path.Equals(path, StringComparison.OrdinalIgnoreCase));

            if (tm == null)
            {
                tm = new TranslationMemory(path);
                TranslationMemories.Add(tm);
            }

            if (load && !tm.IsLoaded)
            {
                // The load result is not returned; success or failure is recorded on the memory's
                // IsLoaded and Error.
                LoadTranslationMemory(tm.Path, false);
            }
        }

        public void RemoveTranslationMemory(string path)
        {
            var tm = TranslationMemories.FirstOrDefault(x => x.Path.Equals(path, StringComparison.OrdinalIgnoreCase));

            if (tm == null) return;

            string prefix = $@"{tm.Path}?";

            TranslationMemories.Remove(tm);

            lock (syncRoot) Segments.RemoveAll(s => s.SegId.StartsWith(prefix));
        }

        public bool LoadTranslationMemory(string path, bool force)
        {
            var tm = TranslationMemories.FirstOrDefault(x => x.Path.Equals(path, StringComparison.OrdinalIgnoreCase));

            if (tm == null)
                return false;

            return LoadTranslationMemory(tm, force);
        }

        public bool LoadTranslationMemory(TranslationMemory tm, bool force)
        {
            if (tm == null) return false;

            try
            {
                if (force || !tm.IsLoaded)
                {
                    // Pairs with a blank side are skipped. An existing SegId is kept, not
                    // replaced, so a forced reload adds only new pairs.
                    foreach (var (id, source, target) in TranslationMemoryUtils.Load(tm.Path, SourceLanguage, TargetLanguage))
                    {
                        if (!string.IsNullOrWhiteSpace(source) && !string.IsNullOrWhiteSpace(target))
                        {
                            var seg = new Segment(tm.Path, id, source, target);

                            lock (syncRoot)
                            {
                                if (!Segments.Any(s => s.SegId == seg.SegId))
                                {
                                    Segments.Add(seg);
                                }
                            }
                        }
                    }
                }

                // This point is also reached when the memory was already loaded and not forced;
                // segments are left alone, but success is still reported.
                tm.Error = null;
                tm.IsLoaded = true;

                return true;
            }
            catch (Exception ex)
            {
                // Segments added before the failure stay in the list, while the memory is marked
                // unloaded with the exception message.
                tm.IsLoaded = false;
                tm.Error = ex.Message;
            }

            return false;
        }

        public void LoadTranslationMemories(bool force)
        {
            if (TranslationMemories == null) return;

            foreach (var tm in TranslationMemories)
            {
                try
                {
                    // Loaded memories are skipped unless forced. LoadTranslationMemory catches its
                    // own load errors, so this catch logs only what escapes it.
                    if (tm.IsLoaded && !force)
                        continue;

                    LoadTranslationMemory(tm, force);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to load translation memory at path {@Path}.", tm.Path);
                }
            }
        }
    }
}
