// Stand-in for the VSTO runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Word): the add-in base that the
// host starts and stops, the factory for ribbons and host items, the VSTO document wrapper and custom task
// panes. Start() does what the VSTO runtime does when Word loads the add-in.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        private bool visible;

        public UserControl Control { get; }
        public int Width { get; set; }
        public event EventHandler VisibleChanged;

        internal CustomTaskPane(UserControl control)
        {
            Control = control;
        }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class CustomTaskPaneCollection : List<CustomTaskPane>
    {
        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control);
            base.Add(pane);
            return pane;
        }
    }

    public abstract class AddInBase
    {
        private readonly Word.ApplicationFactory factory;
        private readonly IServiceProvider hostServices;

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected AddInBase(Word.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.factory = factory;
            hostServices = serviceProvider;
        }

        protected virtual void Initialize() { }

        protected virtual IRibbonExtension[] CreateRibbonObjects() => new IRibbonExtension[0];

        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)hostServices.GetService(type);

        /// <summary>The host loads the add-in: it initializes, its ribbons are created and kept, and Startup is raised.</summary>
        public void Start()
        {
            Initialize();
            foreach (var ribbon in CreateRibbonObjects())
                factory.GetRibbonFactory().Ribbons.Add((RibbonBase)ribbon);
            Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The host unloads the add-in.</summary>
        public void Stop() => Shutdown?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.Office.Tools.Word
{
    /// <summary>The VSTO host item of a Word document.</summary>
    public class Document
    {
        private readonly Interop.Word.Document document;

        public Interop.Word.Paragraphs Paragraphs => document.Paragraphs;
        public Interop.Word.Tables Tables => document.Tables;

        public Document(Interop.Word.Document document)
        {
            this.document = document;
        }
    }

    public class ApplicationFactory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => ribbonFactory;

        public Document GetVstoObject(Interop.Word.Document document) => new Document(document);

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
            => new CustomTaskPaneCollection();
    }
}
