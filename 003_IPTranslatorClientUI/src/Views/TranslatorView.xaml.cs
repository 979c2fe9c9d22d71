using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IPTranslator.Client.UI.Controllers;
using IPTranslator.Client.UI.Utils;

[assembly: InternalsVisibleTo("IPTranslator")]

namespace IPTranslator.Client.UI.Views
{
    /// <summary>
    /// The translator popup's content: the active segment's source, its editable target and Apply.
    /// </summary>
    public partial class TranslatorView : UserControl
    {
        public event EventHandler<ApplySegmentEventArgs>? Apply;

        internal TranslatorController Controller { get; }

        private bool norecurse;

        public TranslatorView(ITranslatorClientFactory clientFactory, TranslatorOptions options)
        {
            InitializeComponent();

            Controller = new TranslatorController(this, clientFactory, options, null);
            DataContext = Controller.ViewModel;
            Controller.ViewModelUpdated += (s, e) => ShowTargetText();
            targetTextBox.TextChanged += TargetTextBox_TextChanged;
            applyButton.Click += ApplyButton_Click;
        }

        public Task RestoreFocus()
        {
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
                norecurse = false;
            }
        }

        private async void TargetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (norecurse)
                return;

            await UIUtils.SafeUIAction(async () =>
            {
                await Controller.OnTargetTextChanged(targetTextBox.Text);
            }, "Failed to change the translation.");
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                var args = new ApplySegmentEventArgs(Controller.GetSegment());
                Apply?.Invoke(this, args);
            }, "Failed to apply the translation.");
        }
    }
}
