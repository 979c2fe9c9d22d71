/*
 * Shows the dictionary entries active for the current segments and relays add, change and remove
 * requests from its items as its own events. SetEntries sorts the incoming entries by source text,
 * target text and IsLiteral, then merges duplicates into one row; GroupBy keeps the sorted order.
 * A row is marked as a match if any of its occurrences matched, so one matching and one
 * non-matching occurrence give a single matching row. Remembered recent entries missing from that
 * list are put above it. The result is bound to the panel through a fresh view.
 */
using NLP.Common.Dictionaries;
using NLP.Common.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IPTranslator.Client.UI.Views
{
    public partial class ActiveDictionaryControl : UserControl
    {
        public event EventHandler<DictionaryEntryEventArgs>? EntryAdded;
        public event EventHandler<DictionaryEntryEventArgs>? EntryRemoved;
        public event EventHandler<DictionaryEntryEventArgs>? EntryChanged;

        /// <summary>
        /// Entries shown even when no current segment lists them; they survive SetEntries calls
        /// until one passes clearRecent as true.
        /// </summary>
        List<DictionaryEntry> recentEntries = new List<DictionaryEntry>();

        public ActiveDictionaryControl()
        {
            InitializeComponent();
        }

        List<ActiveEntry>? currentEntries;
        ListCollectionView? entriesView;


        /// <summary>
        /// Row model for the panel: one dictionary entry and whether any of its active occurrences
        /// matched.
        /// </summary>
        public class ActiveEntry
        {
            public DictionaryEntry Entry { get; set; } = null!;
            public bool IsMatch { get; set; }
        }

        /// <summary>
        /// Update the available entries
        /// </summary>
        public void SetEntries(IReadOnlyList<DictionaryActiveEntry> entries, bool clearRecent)
        {
            // Clearing happens before the list is rebuilt, so cleared entries are not added back
            // in this same call.
            if(clearRecent)
                recentEntries?.Clear();

            //Order and group entries so we can have a stable order for the entries.
            currentEntries = entries
                .OrderBy(a => a.Entry.SourceText)
                .ThenBy(a => a.Entry.TargetText)
                .ThenBy(a => a.Entry.IsLiteral)
                .GroupBy(a => a.Entry)
                .Select(group => new ActiveEntry
                {
                    Entry = group.Key,
                    IsMatch = group.Any(g => g.IsMatch)
                })
                .ToList();

            // Recent entries are walked in descending order and each is inserted at index 0, so
            // they end up ascending: with recent B then A, B goes in first and A lands above it,
            // giving A, B above the current entries.
            if (recentEntries != null)
            {
                //Show the recent entries, those that don't show up yet from current segments I mean.
                foreach (var entry in recentEntries.OrderByDescending(e => (e.SourceText, e.TargetText, e.IsLiteral)))
                {
                    // Entries already present, as compared with ==, are not inserted a second
                    // time.
                    if (!currentEntries.Any(a => a.Entry == entry))
                        currentEntries.Insert(0, new ActiveEntry
                        {
                            Entry = entry,
                            IsMatch = false,
                        });
                }
            }

            //Build view for the new list
            entriesView = new ListCollectionView(currentEntries);
            // Each call replaces the panel's ItemsSource with a view over the new list.
            segment_ActivePanel.ItemsSource = entriesView;
        }

        /// <summary>
        /// Re-raises an item's add request as EntryAdded; an exception from a subscriber is logged
        /// and goes no further.
        /// </summary>
        private void Entry_Add(object sender, DictionaryEntryEventArgs e)
        {
            try
            {
                EntryAdded?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to add dictionary entry.");
            }
        }

        /// <summary>
        /// Same relay as Entry_Add, for EntryChanged.
        /// </summary>
        private void Entry_Change(object sender, DictionaryEntryEventArgs e)
        {
            try
            {
                EntryChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to change dictionary entry.");
            }
        }

        /// <summary>
        /// Same relay as Entry_Add, for EntryRemoved.
        /// </summary>
        private void Entry_Remove(object sender, DictionaryEntryEventArgs e)
        {
            try
            {
                EntryRemoved?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to remove dictionary entry.");
            }
        }
    }
}
