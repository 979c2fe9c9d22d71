/*
 * Shows the document's translation memories in a list and lets the user remove or reload the
 * selected one. Each row's Tag holds the memory's path, and that path is what the buttons pass to
 * the data. After each action the list is cleared and rebuilt from the data. Changes go straight
 * to the data object, so the caller has to save it after the dialog closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NLP.Common.Models;

namespace IPTranslator.UI
{
    /// <summary>
    /// Lists the document's translation memories (path, loaded, error) and removes or reloads the selected one.
    /// </summary>
    public class TranslationMemoriesDialog : Form
    {
        private readonly IPTranslatorRoot root;
        /// <summary>
        /// Single selection, so each button acts on at most one memory.
        /// </summary>
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };

        public TranslationMemoriesDialog(IPTranslatorRoot root)
        {
            this.root = root;
            Text = "Translation Memories";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(640, 300);

            list.Columns.Add("Path", 400);
            list.Columns.Add("Loaded", 60);
            list.Columns.Add("Error", 160);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var close = new Button { Text = "Close", DialogResult = DialogResult.OK };
            var remove = new Button { Text = "Remove" };
            var reload = new Button { Text = "Reload" };
            remove.Click += (s, e) => OnSelected(path => root.RemoveTranslationMemory(path));
            reload.Click += (s, e) => OnSelected(path => root.LoadTranslationMemory(path, true));
            // In a right-to-left flow the first control added sits rightmost: Close, then Remove,
            // then Reload.
            buttons.Controls.AddRange(new Control[] { close, remove, reload });

            Controls.Add(list);
            Controls.Add(buttons);
            AcceptButton = close;
            Fill();
        }

        private void OnSelected(Action<string> action)
        {
            // A click with nothing selected does nothing.
            if (list.SelectedItems.Count == 0)
            {
                return;
            }

            action((string)list.SelectedItems[0].Tag);
            Fill();
        }

        private void Fill()
        {
            list.Items.Clear();
            foreach (var tm in root.GetTranslationMemories().ToList())
            {
                // The path is kept in Tag for the buttons; a memory without an error shows a blank
                // cell.
                list.Items.Add(new ListViewItem(new[] { tm.Path, tm.IsLoaded ? "yes" : "no", tm.Error ?? "" }) { Tag = tm.Path });
            }
        }
    }
}
