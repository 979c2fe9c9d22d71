/*
 * Code-behind of the translator popup. It creates its controller, binds to the controller's view
 * model, and forwards edits, key commands, source selections and the two buttons to the
 * controller. Target text coming back through the view model is written into the box under a flag,
 * so it is not sent back as a user edit. Key and menu operations go through Run, which hands
 * failures to the controller to display; the text and button handlers use UIUtils.SafeUIAction
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using IPTranslator.Client.UI.Controllers;
using IPTranslator.Client.UI.Utils;
using NLP.Common.Models;

[assembly: InternalsVisibleTo("IPTranslator")]

namespace IPTranslator.Client.UI.Views
{
    /// <summary>
    /// The translator popup's content: the active segment's source (glossary suggestions for a selected phrase), its
    /// editable target (continue the translation, next words), the glossary terms it misses, Copy source and Apply.
    /// </summary>
    public partial class TranslatorView : UserControl
    {
        public event EventHandler<ApplySegmentEventArgs>? Apply;
        public event EventHandler<DictionaryEntryEventArgs>? EntryAdded;

        internal TranslatorController Controller { get; }

        /// <summary>
        /// True only while ShowTargetText writes the box, so the TextChanged event that write
        /// raises is not forwarded as a user edit.
        /// </summary>
        private bool norecurse;

        public TranslatorView(ITranslatorClientFactory clientFactory, TranslatorOptions options)
        {
            InitializeComponent();

            Controller = new TranslatorController(this, clientFactory, options, null);
            DataContext = Controller.ViewModel;
            // The target text is copied in by hand after each view-model update, using the
            // norecurse guard below.
            Controller.ViewModelUpdated += (s, e) => ShowTargetText();
            targetTextBox.TextChanged += TargetTextBox_TextChanged;
            targetTextBox.PreviewKeyDown += TargetTextBox_PreviewKeyDown;
            sourceTextBox.ContextMenuOpening += SourceTextBox_ContextMenuOpening;
            copySourceButton.Click += CopySourceButton_Click;
            applyButton.Click += ApplyButton_Click;
            upgradeLink.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);
        }

        public Task RestoreFocus()
        {
            // Focus is queued on the dispatcher and runs on the UI thread after pending work. The
            // returned task completes once focus has been requested.
            return Dispatcher.InvokeAsync(() => targetTextBox.Focus()).Task;
        }

        private void ShowTargetText()
        {
            var text = Controller.ViewModel.Segment?.TargetText ?? "";
            if (targetTextBox.Text == text)
                return;

            norecurse = true;
            try
            {
                targetTextBox.Text = text;
            }
            finally
            {
                // Reset in finally, so a throwing write cannot leave every later user edit
                // ignored.
                norecurse = false;
            }
        }

        /// <summary>
        /// Forwards the whole current text on every change, which includes every keystroke.
        /// </summary>
        private async void TargetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (norecurse)
                return;

            await UIUtils.SafeUIAction(async () =>
            {
                await Controller.OnTargetTextChanged(targetTextBox.Text);
            }, "Failed to change the translation.");
        }

        private async void TargetTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The caret is read before any await, so the operations use the position at key press
            // even if the user keeps typing.
            var caret = targetTextBox.CaretIndex;
            if (e.Key == Key.F2)
            {
                e.Handled = true;
                // F2 continues the translation from the caret. Handled stops the text box from
                // processing the key itself.
                await Run(() => Controller.OnTranslate(caret), "Continue translation");
            }
            else if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                await Run(async () =>
                {
                    var words = await Controller.OnGetWordSuggestions(caret);
                    ShowMenu(targetTextBox, caret, words, word => Controller.OnTranslate(caret, append: word));
                }, "Word suggestions");
            }
        }

        private async void SourceTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var phrase = sourceTextBox.SelectedText;
            // With no selection, or only whitespace selected, the normal context menu opens.
            // Otherwise Handled suppresses it and the glossary suggestion menu replaces it.
            if (string.IsNullOrWhiteSpace(phrase))
                return;

            e.Handled = true;
            // Captured before the await, because the selection can change while suggestions load.
            var position = sourceTextBox.SelectionStart;
            await Run(async () =>
            {
                var targets = await Controller.OnGetGlossarySuggestions(phrase);
                ShowMenu(sourceTextBox, position, targets, target =>
                {
                    // The phrase goes to the controller untrimmed but into the entry trimmed.
                    // Choosing a target only raises EntryAdded; the listener decides what happens
                    // to the entry.
                    EntryAdded?.Invoke(this, new DictionaryEntryEventArgs(new DictionaryEntry(phrase.Trim(), target, false)));
                    return Task.CompletedTask;
                });
            }, "Glossary suggestions");
        }

        /// <summary>Runs an operation of the controller; its error shows in the view (with the upgrade link when over quota).</summary>
        private async Task Run(Func<Task> operation, string caption)
        {
            // Every exception, cancellation included, goes to Controller.OnError with the caption,
            // so none escapes to the async void handlers that await Run.
            try
            {
                await operation();
            }
            catch (Exception ex)
            {
                Controller.OnError(ex, caption);
            }
        }

        /// <summary>Shows the choices as a menu at a position of the text box; choosing one runs the action.</summary>
        private void ShowMenu(TextBox textBox, int position, IEnumerable<string> choices, Func<string, Task> choose)
        {
            // The rectangle is the character box at the given index, so the menu opens just below
            // that character.
            var menu = new ContextMenu { PlacementTarget = textBox, Placement = PlacementMode.Bottom, PlacementRectangle = textBox.GetRectFromCharacterIndex(position) };
            foreach (var choice in choices)
            {
                var item = new MenuItem { Header = new TextBlock { Text = choice } };
                // Each item runs its action through Run, so a failure is reported under the
                // caption Suggestion.
                item.Click += async (s, e) => await Run(() => choose(choice), "Suggestion");
                menu.Items.Add(item);
            }
            // With no choices the menu is never opened, so an empty result shows nothing.
            menu.IsOpen = menu.Items.Count > 0;
        }

        private void CopySourceButton_Click(object sender, RoutedEventArgs e)
        {
            UIUtils.SafeUIAction(() => Controller.SetSourceAsTranslation(Stage.Human), "Failed to copy the source.");
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                // The segment is read from the controller at click time. TryCapture runs only if
                // an Apply listener sets Handled, so with no listener nothing is captured.
                var args = new ApplySegmentEventArgs(Controller.GetSegment());
                Apply?.Invoke(this, args);
                if (args.Handled)
                    Controller.TryCapture();
            }, "Failed to apply the translation.");
        }
    }
}
