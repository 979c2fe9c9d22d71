using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using IPTranslator.Client;
using IPTranslator.Client.UI;
using IPTranslator.Client.UI.Views;
using NLP.Common.Models;

namespace IPTranslator.UI
{
    /// <summary>
    /// The translator popup: hosts the WPF TranslatorView for the active segment; Apply hands the segment to the add-in,
    /// a glossary entry chosen in the view goes to the add-in's glossary.
    /// </summary>
    internal class TranslatorPopup : Form
    {
        private readonly TranslatorView view;
        private readonly Func<Segment, Segment> apply;

        public TranslatorPopup(ITranslatorClientFactory clientFactory, TranslatorOptions options, Func<Segment, Segment> apply, EventHandler<DictionaryEntryEventArgs> entryAdded)
        {
            this.apply = apply;
            Text = "IP.Translator";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            Width = 480;
            Height = 280;

            view = new TranslatorView(clientFactory, options);
            view.Apply += View_Apply;
            view.EntryAdded += entryAdded;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = view });
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        public async Task SetSegment(ActiveSegmentEventArgs e, IWin32Window owner)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            if (!Visible)
            {
                Show(owner);
            }

            await view.Controller.SetSegment(e.DocumentRef, e.Segment, e.Model, e.Context, e.GetDictionary(), e.ForceTranslate);
        }

        public void SetSegmentDictionary(ActiveSegmentDictionaryEventArgs e)
        {
            view.Controller.SetSegmentDictionary(e.SegId, e.GetDictionary());
        }

        private void View_Apply(object sender, ApplySegmentEventArgs e)
        {
            // a target the user edited is a human translation; one applied as the machine gave it keeps its stage
            var segment = view.Controller.State?.HasChanges == true ? e.Segment.UpdateStage(Stage.Human) : e.Segment;
            view.Controller.OnApplied(apply(segment));
            e.Handled = true;
        }
    }
}
