/*
 * A filter bar that raises Filter with the current source text, target text and three-state symbol
 * check box whenever any of them changes. The button resets all three and raises a single Filter.
 * The norecurse flag stops the resets from each raising their own event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPTranslator.Client.UI.Utils;
using NLP.Common.Models;

namespace IPTranslator.Client.UI.Views
{
    public partial class DictionaryFilterControl : UserControl
    {
        /// <summary>
        /// Text values sent in the last Filter event, so a TextChanged that leaves both texts equal
        /// to them raises nothing.
        /// </summary>
        private string prvSource;

        private string prvTarget;

        private bool norecurse;

        public event EventHandler<DictionaryFilterEventArgs> Filter;

        public DictionaryFilterControl()
        {
            this.InitializeComponent();

            this.sourceText.IsReadOnlyCaretVisible = true;
            this.sourceText.TextChanged += this.TextChanged;

            this.targetText.IsReadOnlyCaretVisible = true;
            this.targetText.TextChanged += this.TextChanged;

            // The check box starts out indeterminate (null), and all three states are passed on as
            // the nullable value in DictionaryFilterEventArgs.
            this.symbolCheckBox.IsThreeState = true;
            this.symbolCheckBox.IsChecked = null;
            this.symbolCheckBox.Checked += this.SymbolCheckBox_CheckChanged;
            this.symbolCheckBox.Unchecked += this.SymbolCheckBox_CheckChanged;
            this.symbolCheckBox.Indeterminate += this.SymbolCheckBox_CheckChanged;

            this.actionButton.Click += this.ActionButton_Click;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        private void TextChanged(object sender, RoutedEventArgs e)
        {
            if (this.norecurse)
            {
                return;
            }

            // Text changes are compared with the last sent values, but check box changes always
            // raise Filter.
            if (!this.sourceText.Text.Equals(this.prvSource) || !this.targetText.Text.Equals(this.prvTarget))
            {
                this.prvSource = this.sourceText.Text;
                this.prvTarget = this.targetText.Text;
                this.Filter?.Invoke(this, new DictionaryFilterEventArgs(this.prvSource, this.prvTarget, this.symbolCheckBox.IsChecked));
            }
        }

        private void SymbolCheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (this.norecurse)
            {
                return;
            }

            this.prvSource = this.sourceText.Text;
            this.prvTarget = this.targetText.Text;

            this.Filter?.Invoke(this, new DictionaryFilterEventArgs(this.prvSource, this.prvTarget, this.symbolCheckBox.IsChecked));
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                // Without this flag, clearing two boxes and the check box would raise up to three
                // Filter events before this one.
                this.norecurse = true;

                try
                {
                    this.sourceText.Text = "";
                    this.targetText.Text = "";
                    this.symbolCheckBox.IsChecked = null;
                    this.prvSource = this.sourceText.Text;
                    this.prvTarget = this.targetText.Text;

                    this.Filter?.Invoke(this, new DictionaryFilterEventArgs(this.prvSource, this.prvTarget, this.symbolCheckBox.IsChecked));
                }
                finally
                {
                    this.norecurse = false;
                }
            });
        }
    }
}
