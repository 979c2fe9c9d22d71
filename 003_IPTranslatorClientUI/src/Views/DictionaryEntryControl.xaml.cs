/*
 * A user control for viewing and editing one dictionary entry, made of a source text box, a target
 * text box, a symbol check box and an action button. Dependency property changes are pushed into
 * those controls, and an assigned Entry is copied into the boxes. User edits are written back into
 * the same Entry object and announced through Change, either when a box loses focus or after a
 * typing pause of about three seconds. The button raises Add or Remove depending on Action. The
 * norecurse flag stops text set by code from being treated as user input.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IPTranslator.Client.UI.Utils;
using NLP.Common.Models;

namespace IPTranslator.Client.UI.Views
{
    public partial class DictionaryEntryControl : UserControl
    {
        /// <summary>
        /// Last source and target text written into or read back from Entry, so a commit raises
        /// Change only when the box text really differs. While these are still null, any text
        /// counts as different, because Equals(null) is false.
        /// </summary>
        private string prvSource;
        private string prvTarget;
        /// <summary>
        /// Set while code writes into the boxes, because setting Text or IsChecked raises
        /// TextChanged and Checked straight away; the handlers return early while it is true.
        /// </summary>
        private bool norecurse;

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DictionaryEntryControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsBestMatchProperty =
            DependencyProperty.Register("IsBestMatch", typeof(bool), typeof(DictionaryEntryControl), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to Add, so a new control shows an "Add" button and commits edits unless Action
        /// is set to None.
        /// </summary>
        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register("Action", typeof(DictionaryEntryAction), typeof(DictionaryEntryControl), new PropertyMetadata(DictionaryEntryAction.Add));

        public static readonly DependencyProperty EntryProperty =
            DependencyProperty.Register("Entry", typeof(DictionaryEntry), typeof(DictionaryEntryControl), new PropertyMetadata(null));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsBestMatch
        {
            get { return (bool)GetValue(IsBestMatchProperty); }
            set { SetValue(IsBestMatchProperty, value); }
        }

        public DictionaryEntryAction Action
        {
            get { return (DictionaryEntryAction)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }

        public DictionaryEntry Entry
        {
            get { return (DictionaryEntry)GetValue(EntryProperty); }
            set { SetValue(EntryProperty, value); }
        }

        public event EventHandler<DictionaryEntryEventArgs> Add;

        public event EventHandler<DictionaryEntryEventArgs> Remove;

        public event EventHandler<DictionaryEntryEventArgs> Change;

        public DictionaryEntryControl()
        {
            this.InitializeComponent();

            this.sourceText.IsReadOnlyCaretVisible = true;
            this.sourceText.LostFocus += this.Text_LostFocus;
            this.sourceText.TextChanged += this.Text_TextChanged;
            this.targetText.IsReadOnlyCaretVisible = true;
            this.targetText.LostFocus += this.Text_LostFocus;
            this.targetText.TextChanged += this.Text_TextChanged;
            this.symbolCheckBox.Checked += this.SymbolCheckBox_CheckChanged;
            this.symbolCheckBox.Unchecked += this.SymbolCheckBox_CheckChanged;
            this.actionButton.Click += this.ActionButton_Click;

            // OnPropertyChanged reacts only to changes, so the default values are applied here
            // once after the handlers are attached.
            this.OnUpdateAction();
            this.OnUpdateIsReadOnly();
            this.OnUpdateIsBestMatch();
            this.OnUpdateEntry();
        }

        /// <summary>
        /// Sends each of the four registered properties to its own update method before the base
        /// class handles the change.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == IsReadOnlyProperty)
            {
                this.OnUpdateIsReadOnly();
            }
            else if (e.Property == ActionProperty)
            {
                this.OnUpdateAction();
            }
            else if (e.Property == IsBestMatchProperty)
            {
                this.OnUpdateIsBestMatch();
            }
            else if (e.Property == EntryProperty)
            {
                this.OnUpdateEntry();
            }

            base.OnPropertyChanged(e);
        }

        private void OnUpdateAction()
        {
            // None and Add both label the button "Add"; they differ only in what
            // ActionButton_Click raises.
            if (this.Action == DictionaryEntryAction.None)
            {
                this.actionButton.Content = "Add";
            }
            else if (this.Action == DictionaryEntryAction.Add)
            {
                this.actionButton.Content = "Add";
            }
            else if (this.Action == DictionaryEntryAction.Remove)
            {
                this.actionButton.Content = "Remove";
            }

            // Keeps the box two-state, so a user click cannot produce null.
            this.symbolCheckBox.IsThreeState = false;
        }

        /// <summary>
        /// The action button is not disabled here, so Add and Remove still work in read-only mode.
        /// </summary>
        private void OnUpdateIsReadOnly()
        {
            this.sourceText.IsReadOnly = this.IsReadOnly;
            this.targetText.IsReadOnly = this.IsReadOnly;
            this.symbolCheckBox.IsEnabled = !this.IsReadOnly;
        }

        private void OnUpdateIsBestMatch()
        {
            this.sourceText.FontStyle = this.IsBestMatch ? FontStyles.Normal : FontStyles.Italic;
            this.targetText.FontStyle = this.IsBestMatch ? FontStyles.Normal : FontStyles.Italic;
        }

        private void OnUpdateEntry()
        {
            // A null Entry leaves the boxes and check box with whatever they already show.
            if (this.Entry == null)
            {
                return;
            }

            this.norecurse = true;

            try
            {
                // prvSource is updated only when the text differs, so it matches what the box now
                // shows.
                if (this.sourceText.Text != this.Entry.SourceText)
                {
                    this.prvSource = this.Entry.SourceText;
                    this.sourceText.Text = this.Entry.SourceText;
                }

                if (this.targetText.Text != this.Entry.TargetText)
                {
                    this.prvTarget = this.Entry.TargetText;
                    this.targetText.Text = this.Entry.TargetText;
                }

                if (!(this.symbolCheckBox.IsChecked == this.Entry.IsLiteral))
                {
                    this.symbolCheckBox.IsChecked = this.Entry.IsLiteral;
                }
            }
            finally
            {
                this.norecurse = false;
            }
        }

        private void Text_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.norecurse)
            {
                return;
            }

            this.HandleTextChanged();
        }

        /// <summary>
        /// Time of the latest keystroke. Each pending delayed commit checks it to see whether newer
        /// input has arrived since.
        /// </summary>
        private DateTime lastInput;

        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.norecurse)
            {
                return;
            }

            this.lastInput = DateTime.Now;

            // Debounce: each keystroke starts a 3200 ms delay and then checks on the UI thread
            // that more than 3000 ms have passed since the latest input. For keystrokes at 0 and
            // 1000 ms, the first check runs at 3200 and sees 0+... no, sees 1000+3000=4000, which
            // is not earlier than 3200, so it skips. The second check runs at 4200 and commits.
            _ = Task.Run(async () =>
            {
                await Task.Delay(3200);

                this.Dispatcher.Invoke(() =>
                {
                    if (this.lastInput.AddMilliseconds(3000) < DateTime.Now)
                    {
                        this.HandleTextChanged();
                    }
                });
            });
        }

        private void HandleTextChanged()
        {
            this.norecurse = true;

            try
            {
                if (!this.IsReadOnly)
                {
                    // Text that already matches the last committed values is not reported again,
                    // so a lost focus right after a debounced commit raises no second Change.
                    if (!this.sourceText.Text.Equals(this.prvSource) || !this.targetText.Text.Equals(this.prvTarget))
                    {
                        // With Action None, or with no Entry, edits stay in the boxes and
                        // prvSource and prvTarget are not updated.
                        if (this.Action != DictionaryEntryAction.None && this.Entry != null)
                        {
                            // Mutates the shared Entry object in place; Change handlers receive
                            // that same instance.
                            this.Entry.SourceText = (this.sourceText.Text ?? "");
                            this.Entry.TargetText = (this.targetText.Text ?? "");
                            this.Change?.Invoke(this, new DictionaryEntryEventArgs(this.Entry));
                            this.prvSource = this.Entry.SourceText;
                            this.prvTarget = this.Entry.TargetText;
                        }
                    }
                }
            }
            finally
            {
                this.norecurse = false;
            }
        }

        private void SymbolCheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (this.norecurse)
            {
                return;
            }

            if (!this.IsReadOnly && (this.Action != DictionaryEntryAction.None && this.Entry != null))
            {
                // IsThreeState is false, so IsChecked should not be null here; GetValueOrDefault
                // maps null to false anyway.
                this.Entry.IsLiteral = this.symbolCheckBox.IsChecked.GetValueOrDefault();
                this.Change?.Invoke(this, new DictionaryEntryEventArgs(this.Entry));
            }
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                string sourceText = this.sourceText.Text;
                string targetText = this.targetText.Text;
                bool symbolChecked = this.symbolCheckBox.IsChecked.GetValueOrDefault();

                // None creates a fresh DictionaryEntry from the box contents, raises Add with it,
                // then clears both boxes. Nothing is raised when the source text is blank or
                // whitespace.
                if (this.Action == DictionaryEntryAction.None)
                {
                    if (!string.IsNullOrWhiteSpace(sourceText))
                    {
                        this.Add?.Invoke(this, new DictionaryEntryEventArgs(new DictionaryEntry(sourceText, targetText, symbolChecked)));
                        this.sourceText.Text = "";
                        this.targetText.Text = "";
                    }
                }
                else if (this.Action == DictionaryEntryAction.Add && this.Entry != null)
                {
                    // In Add mode the bound Entry itself is raised, not a new object built from
                    // the boxes. The blank-source check still reads the box text.
                    if (!string.IsNullOrWhiteSpace(sourceText))
                    {
                        this.Add?.Invoke(this, new DictionaryEntryEventArgs(this.Entry));
                    }
                }
                else if (this.Action == DictionaryEntryAction.Remove && this.Entry != null)
                {
                    // Remove is raised only when ConfirmUIAction returns true.
                    if (UIUtils.ConfirmUIAction("Are you sure?"))
                    {
                        this.Remove?.Invoke(this, new DictionaryEntryEventArgs(this.Entry));
                    }
                }
            });
        }
    }
}
