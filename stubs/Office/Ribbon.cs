// Stand-in for the VSTO ribbon types (Microsoft.Office.Tools.Ribbon) and Microsoft.Office.Core.RibbonControlSize:
// a plain model of the ribbon with the members the add-in calls. Properties hold values, collections are lists,
// and the host raises Load (RaiseLoad). The add-in handles the controls' events, which nothing here raises: each
// of their handlers reaches WPF, which does not run here.
#pragma warning disable CS0067
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize
    {
        /// <summary>
        /// The only member, and therefore the default value. In Office, regular (0) is the default
        /// and large is 1, so a button never given a size counts as large in this stub.
        /// </summary>
        RibbonControlSizeLarge
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControl Control { get; }

        public RibbonControlEventArgs(RibbonControl control)
        {
            Control = control;
        }
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public interface IRibbonUI
    {
        void InvalidateControl(string controlId);
    }

    public interface IRibbonExtension
    {
    }

    public class RibbonUI : IRibbonUI
    {
        /// <summary>
        /// Does nothing here. In Office this makes the ribbon query the control's callbacks again,
        /// so no refresh takes place in this stub.
        /// </summary>
        public void InvalidateControl(string controlId) { }
    }

    public abstract class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }

        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public string Id => Name;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string SuperTip { get; set; }
        public object Tag { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowLabel { get; set; } = true;
        public Core.RibbonControlSize ControlSize { get; set; }
        public event RibbonControlEventHandler Click;
    }

    public class RibbonToggleButton : RibbonButton
    {
        public bool Checked { get; set; }
    }

    public class RibbonEditBox : RibbonControl
    {
        public string Text { get; set; }
        public int MaxLength { get; set; }
        public string SizeString { get; set; }
        public event RibbonControlEventHandler TextChanged;
    }

    public class RibbonDropDownItem : RibbonComponent
    {
        public object Tag { get; set; }
    }

    public class RibbonGallery : RibbonButton
    {
        public IList<RibbonDropDownItem> Items { get; } = new List<RibbonDropDownItem>();
        public IList<RibbonButton> Buttons { get; } = new List<RibbonButton>();
        public int SelectedItemIndex { get; set; } = -1;
        public RibbonDropDownItem SelectedItem => SelectedItemIndex >= 0 && SelectedItemIndex < Items.Count ? Items[SelectedItemIndex] : null;
        public event RibbonControlEventHandler ButtonClick;
    }

    public class RibbonDialogLauncher : RibbonControl
    {
    }

    public class RibbonGroup : RibbonControl
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
        public RibbonDialogLauncher DialogLauncher { get; set; }
        public event RibbonControlEventHandler DialogLauncherClick;
    }

    public class RibbonTab : RibbonControl
    {
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    /// <summary>
    /// Creates the ribbon controls and keeps the ribbons that the add-in hands to the host.
    /// </summary>
    public class RibbonFactory
    {
        public List<RibbonBase> Ribbons { get; } = new List<RibbonBase>();

        public RibbonDialogLauncher CreateRibbonDialogLauncher() => new RibbonDialogLauncher();
        public RibbonDropDownItem CreateRibbonDropDownItem() => new RibbonDropDownItem();
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
        public RibbonEditBox CreateRibbonEditBox() => new RibbonEditBox();
        public RibbonGallery CreateRibbonGallery() => new RibbonGallery();
    }

    public class RibbonBase : Component, IRibbonExtension
    {
        public RibbonFactory Factory { get; }
        public IRibbonUI RibbonUI { get; } = new RibbonUI();
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;

        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }

        public IEnumerable<RibbonControl> Controls => Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items.Concat(g.Items.OfType<RibbonGallery>().SelectMany(x => x.Buttons)));

        public void RaiseLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        public RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase => factory.Ribbons.OfType<T>().FirstOrDefault();
    }
}
