/*
 * Wraps a WPF glossary control in a Windows Forms user control, so it can sit in a Word task pane
 * through an ElementHost. The three handlers given at construction receive the control's add,
 * change and remove events. SetEntries passes a new entry list straight through to the WPF
 * control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using IPTranslator.Client.UI.Views;
using NLP.Common.Dictionaries;

namespace IPTranslator.UI
{
    /// <summary>
    /// The glossary task pane: hosts the WPF ActiveDictionaryControl with the active segment's glossary entries.
    /// </summary>
    internal class GlossaryPane : UserControl
    {
        /// <summary>
        /// One control for the pane's whole lifetime; SetEntries replaces its entries, not the
        /// control itself.
        /// </summary>
        private readonly ActiveDictionaryControl control = new ActiveDictionaryControl();

        public GlossaryPane(EventHandler<DictionaryEntryEventArgs> added, EventHandler<DictionaryEntryEventArgs> changed, EventHandler<DictionaryEntryEventArgs> removed)
        {
            control.EntryAdded += added;
            control.EntryChanged += changed;
            control.EntryRemoved += removed;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = control });
        }

        public void SetEntries(IReadOnlyList<DictionaryActiveEntry> entries, bool clearRecent)
        {
            control.SetEntries(entries, clearRecent);
        }
    }
}
