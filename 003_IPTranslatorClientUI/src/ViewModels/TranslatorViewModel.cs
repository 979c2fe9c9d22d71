/*
 * Holds the translator view's bindable state. Each assignment raises PropertyChanged, followed by
 * every property marked as depending on the changed one, and those marks are followed
 * transitively. Computed properties such as SourceText and MissingTerms have no field; the view
 * re-reads them when the notification for their source arrives.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using IPTranslator.Client.UI.Models;
using NLP.Common.Dictionaries;
using NLP.Common.Models;

namespace IPTranslator.Client.UI.ViewModels
{
    /// <summary>
    /// What the translator view shows; set by the TranslatorController. Each change is notified, together with the
    /// properties that depend on it.
    /// </summary>
    public class TranslatorViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private bool isTranslating;
        private bool isEnabled;
        private bool hasChanges;
        private string? sourceLanguage;
        private string? targetLanguage;
        private string? error;
        private bool quotaExceeded;
        private string? quotaExceededUpgradeUri;
        private Segment? segment;
        private object? debugHint;
        /// <summary>
        /// Matches and misses from a glossary check. Assigning a new tuple is the only way to raise
        /// notifications, because changes inside the lists are not observed.
        /// </summary>
        private (IReadOnlyList<DictionaryMatch> Matches, IReadOnlyList<DictionaryMiss> Misses) dictionaryAlignment;

        public bool IsTranslating { get => isTranslating; set => Set(ref isTranslating, value); }
        public bool IsEnabled { get => isEnabled; set => Set(ref isEnabled, value); }
        public bool HasChanges { get => hasChanges; set => Set(ref hasChanges, value); }
        public string? SourceLanguage { get => sourceLanguage; set => Set(ref sourceLanguage, value); }
        public string? TargetLanguage { get => targetLanguage; set => Set(ref targetLanguage, value); }
        public string? Error { get => error; set => Set(ref error, value); }
        public bool QuotaExceeded { get => quotaExceeded; set => Set(ref quotaExceeded, value); }
        public string? QuotaExceededUpgradeUri { get => quotaExceededUpgradeUri; set => Set(ref quotaExceededUpgradeUri, value); }
        public Segment? Segment { get => segment; set => Set(ref segment, value); }
        public object? DebugHint { get => debugHint; set => Set(ref debugHint, value); }
        public (IReadOnlyList<DictionaryMatch> Matches, IReadOnlyList<DictionaryMiss> Misses) DictionaryAlignment { get => dictionaryAlignment; set => Set(ref dictionaryAlignment, value); }

        /// <summary>
        /// The DependsOn marks make Notify raise SourceText after Segment and MissingTerms after
        /// DictionaryAlignment. MissingTerms flattens the entries of every miss, formats each as
        /// source → target and drops exact duplicates. For example, two misses that both hold valve
        /// → Ventil yield "Glossary terms missing: valve → Ventil". Null or empty Misses gives an
        /// empty string.
        /// </summary>
        [DependsOn(nameof(Segment))]
        public string SourceText => Segment?.SourceText ?? "";

        /// <summary>The glossary terms of the source that the target misses, in one line.</summary>
        [DependsOn(nameof(DictionaryAlignment))]
        public string MissingTerms => DictionaryAlignment.Misses?.Count > 0
            ? "Glossary terms missing: " + string.Join("; ", DictionaryAlignment.Misses.SelectMany(m => m.Entries).Select(e => $"{e.SourceText} → {e.TargetText}").Distinct())
            : "";

        /// <summary>
        /// Assigns and notifies unconditionally, so setting an equal value still raises the
        /// property and its dependents. The name comes from CallerMemberName, so Set must be called
        /// directly from the property's setter.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            field = value;
            Notify(name!);
        }

        /// <summary>
        /// Reflects over all public properties on every notification and recursively notifies each
        /// one whose DependsOn names the changed property. The marks must not form a cycle, or the
        /// recursion never ends.
        /// </summary>
        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            foreach (var property in GetType().GetProperties().Where(p => p.GetCustomAttributes<DependsOnAttribute>().Any(a => a.PropertyName == name)))
            {
                Notify(property.Name);
            }
        }
    }
}
