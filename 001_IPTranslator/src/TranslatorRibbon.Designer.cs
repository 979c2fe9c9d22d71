namespace IPTranslator
{
    partial class TranslatorRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private System.ComponentModel.IContainer components = null;

        public TranslatorRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl1 = this.Factory.CreateRibbonDialogLauncher();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TranslatorRibbon));
            Microsoft.Office.Tools.Ribbon.RibbonDropDownItem ribbonDropDownItemImpl1 = this.Factory.CreateRibbonDropDownItem();
            this.ipAlvarelTab2 = this.Factory.CreateRibbonTab();
            this.groupIPTranslator2 = this.Factory.CreateRibbonGroup();
            this.groupIPTranslatorAdvanced = this.Factory.CreateRibbonGroup();
            this.approveMachineTranslationButton = this.Factory.CreateRibbonButton();
            this.disapproveMachineTranslationButton = this.Factory.CreateRibbonButton();
            this.exportXmlButton = this.Factory.CreateRibbonButton();
            this.importCsvButton = this.Factory.CreateRibbonButton();
            this.exportTmxButton = this.Factory.CreateRibbonButton();
            this.importTmxButton = this.Factory.CreateRibbonButton();
            this.manageTmxButton = this.Factory.CreateRibbonButton();
            this.customRefEditBox = this.Factory.CreateRibbonEditBox();
            this.substituteInlineButton = this.Factory.CreateRibbonButton();
            this.unsubstituteInlineButton = this.Factory.CreateRibbonButton();
            this.translationModeToggleButton2 = this.Factory.CreateRibbonToggleButton();
            this.modelGallery = this.Factory.CreateRibbonGallery();
            this.prepareButton = this.Factory.CreateRibbonButton();
            this.finalizeButton = this.Factory.CreateRibbonButton();
            this.toggleDictionaryTaskPaneToggleButton = this.Factory.CreateRibbonToggleButton();
            this.makeSegmentButton = this.Factory.CreateRibbonButton();
            this.removeSegmentButton = this.Factory.CreateRibbonButton();
            this.exportSegmentsButton = this.Factory.CreateRibbonButton();
            this.toggleTranslatorPopupToggleButton = this.Factory.CreateRibbonToggleButton();
            this.aboutButton = this.Factory.CreateRibbonButton();
            this.signInButton = this.Factory.CreateRibbonButton();
            this.signOutButton = this.Factory.CreateRibbonButton();
            this.accountGallery = this.Factory.CreateRibbonGallery();
            this.viewUsageButton = this.Factory.CreateRibbonButton();
            this.getApiKeyButton = this.Factory.CreateRibbonButton();
            this.removeApiKeyButton = this.Factory.CreateRibbonButton();
            this.ipAlvarelTab2.SuspendLayout();
            this.groupIPTranslator2.SuspendLayout();
            this.groupIPTranslatorAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // ipAlvarelTab2
            // 
            this.ipAlvarelTab2.Groups.Add(this.groupIPTranslator2);
            this.ipAlvarelTab2.Groups.Add(this.groupIPTranslatorAdvanced);
            this.ipAlvarelTab2.Label = "IP.alvarel";
            this.ipAlvarelTab2.Name = "ipAlvarelTab2";
            // 
            // groupIPTranslator2
            // 
            ribbonDialogLauncherImpl1.Enabled = false;
            this.groupIPTranslator2.DialogLauncher = ribbonDialogLauncherImpl1;
            this.groupIPTranslator2.Items.Add(this.translationModeToggleButton2);
            this.groupIPTranslator2.Items.Add(this.modelGallery);
            this.groupIPTranslator2.Items.Add(this.prepareButton);
            this.groupIPTranslator2.Items.Add(this.finalizeButton);
            this.groupIPTranslator2.Items.Add(this.toggleDictionaryTaskPaneToggleButton);
            this.groupIPTranslator2.Items.Add(this.makeSegmentButton);
            this.groupIPTranslator2.Items.Add(this.removeSegmentButton);
            this.groupIPTranslator2.Items.Add(this.exportSegmentsButton);
            this.groupIPTranslator2.Items.Add(this.toggleTranslatorPopupToggleButton);
            this.groupIPTranslator2.Items.Add(this.aboutButton);
            this.groupIPTranslator2.Items.Add(this.signInButton);
            this.groupIPTranslator2.Items.Add(this.signOutButton);
            this.groupIPTranslator2.Items.Add(this.accountGallery);
            this.groupIPTranslator2.Label = "IP.Translator 2";
            this.groupIPTranslator2.Name = "groupIPTranslator2";
            this.groupIPTranslator2.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.groupIPTranslator_DialogLauncherClick);
            // 
            // groupIPTranslatorAdvanced
            // 
            this.groupIPTranslatorAdvanced.Items.Add(this.approveMachineTranslationButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.disapproveMachineTranslationButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.exportXmlButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.importCsvButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.exportTmxButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.importTmxButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.manageTmxButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.customRefEditBox);
            this.groupIPTranslatorAdvanced.Items.Add(this.substituteInlineButton);
            this.groupIPTranslatorAdvanced.Items.Add(this.unsubstituteInlineButton);
            this.groupIPTranslatorAdvanced.Label = "IP.Translator 2 - Advanced";
            this.groupIPTranslatorAdvanced.Name = "groupIPTranslatorAdvanced";
            this.groupIPTranslatorAdvanced.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.importTmxButton_Click);
            // 
            // approveMachineTranslationButton
            // 
            this.approveMachineTranslationButton.Label = "Approve Machine Translations";
            this.approveMachineTranslationButton.Name = "approveMachineTranslationButton";
            this.approveMachineTranslationButton.SuperTip = "Approve all segements solely translated by machine translation (auto translate).";
            this.approveMachineTranslationButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.approveMachineTranslationButton_Click);
            // 
            // disapproveMachineTranslationButton
            // 
            this.disapproveMachineTranslationButton.Label = "Disapprove Machine Translations";
            this.disapproveMachineTranslationButton.Name = "disapproveMachineTranslationButton";
            this.disapproveMachineTranslationButton.SuperTip = "Disapprove all segements solely translated by machine translation (auto translate).";
            this.disapproveMachineTranslationButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.disapproveMachineTranslationButton_Click);
            // 
            // exportXmlButton
            // 
            this.exportXmlButton.Label = "Export as Xml...";
            this.exportXmlButton.Name = "exportXmlButton";
            this.exportXmlButton.SuperTip = "Export custom xml data of IP.Translator.";
            this.exportXmlButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.exportXmlButton_Click);
            // 
            // importCsvButton
            // 
            this.importCsvButton.Label = "Import Segments...";
            this.importCsvButton.Name = "importCsvButton";
            this.importCsvButton.SuperTip = "Import translated segments.";
            this.importCsvButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.importCsvButton_Click);
            // 
            // exportTmxButton
            // 
            this.exportTmxButton.Label = "Export Translation Memory...";
            this.exportTmxButton.Name = "exportTmxButton";
            this.exportTmxButton.SuperTip = "Export translations in this document for use in other document. Only human or approved machine translations are exported.";
            this.exportTmxButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.exportTmxButton_Click);
            // 
            // importTmxButton
            // 
            this.importTmxButton.Label = "Import Translation Memories...";
            this.importTmxButton.Name = "importTmxButton";
            this.importTmxButton.SuperTip = "Import previously exported translations of other documents.";
            this.importTmxButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.importTmxButton_Click);
            // 
            // manageTmxButton
            // 
            this.manageTmxButton.Label = "Manage Translation Memories...";
            this.manageTmxButton.Name = "manageTmxButton";
            this.manageTmxButton.SuperTip = "View, remove, or reload imported translation memories.";
            this.manageTmxButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.manageTmxButton_Click);
            // 
            // customRefEditBox
            // 
            this.customRefEditBox.Label = "Ref. No";
            this.customRefEditBox.MaxLength = 255;
            this.customRefEditBox.Name = "customRefEditBox";
            this.customRefEditBox.SizeString = "XX1234567890EP01";
            this.customRefEditBox.SuperTip = "Set custom reference number for document, e.g. to be shown on detailed billing statement.";
            this.customRefEditBox.Text = null;
            this.customRefEditBox.TextChanged += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.customRefEditBox_TextChanged);
            // 
            // substituteInlineButton
            // 
            this.substituteInlineButton.Label = "Substitute Shapes/Formulas";
            this.substituteInlineButton.Name = "substituteInlineButton";
            this.substituteInlineButton.SuperTip = "Substitute inline objects like shapes and formulas before translation.";
            this.substituteInlineButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.substituteInlineButton_Click);
            // 
            // unsubstituteInlineButton
            // 
            this.unsubstituteInlineButton.Label = "Back-substitute Shapes/Formulas";
            this.unsubstituteInlineButton.Name = "unsubstituteInlineButton";
            this.unsubstituteInlineButton.SuperTip = "Back-substitute inline objects like shapes and formulas after translation.";
            this.unsubstituteInlineButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.unsubstituteInlineButton_Click);
            // 
            // translationModeToggleButton2
            // 
            this.translationModeToggleButton2.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.translationModeToggleButton2.Image = ((System.Drawing.Image)(resources.GetObject("translationModeToggleButton2.Image")));
            this.translationModeToggleButton2.Label = "Translation Mode";
            this.translationModeToggleButton2.Name = "translationModeToggleButton2";
            this.translationModeToggleButton2.ShowImage = true;
            this.translationModeToggleButton2.SuperTip = "Enable / disable translation mode.";
            this.translationModeToggleButton2.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.translationModeToggleButton_Click);
            // 
            // modelGallery
            // 
            this.modelGallery.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.modelGallery.Image = ((System.Drawing.Image)(resources.GetObject("modelGallery.Image")));
            ribbonDropDownItemImpl1.Label = "EN->DE (ende-v1-q2)";
            this.modelGallery.Items.Add(ribbonDropDownItemImpl1);
            this.modelGallery.Label = "Select Model";
            this.modelGallery.Name = "modelGallery";
            this.modelGallery.ShowImage = true;
            this.modelGallery.SuperTip = "Select a translation model for a certain source and target language.";
            this.modelGallery.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.modelGallery_Click);
            // 
            // prepareButton
            // 
            this.prepareButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.prepareButton.Image = ((System.Drawing.Image)(resources.GetObject("prepareButton.Image")));
            this.prepareButton.Label = "Prepare Document";
            this.prepareButton.Name = "prepareButton";
            this.prepareButton.ShowImage = true;
            this.prepareButton.SuperTip = "Prepare the document by splitting paragraphs into segments / sentences.";
            this.prepareButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.prepareButton_Click);
            // 
            // finalizeButton
            // 
            this.finalizeButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.finalizeButton.Image = ((System.Drawing.Image)(resources.GetObject("finalizeButton.Image")));
            this.finalizeButton.Label = "Finalize Document";
            this.finalizeButton.Name = "finalizeButton";
            this.finalizeButton.ShowImage = true;
            this.finalizeButton.SuperTip = "Finalize the document by removing all additional information from the document. ";
            this.finalizeButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.finalizeButton_Click);
            // 
            // toggleDictionaryTaskPaneToggleButton
            // 
            this.toggleDictionaryTaskPaneToggleButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.toggleDictionaryTaskPaneToggleButton.Image = ((System.Drawing.Image)(resources.GetObject("toggleDictionaryTaskPaneToggleButton.Image")));
            this.toggleDictionaryTaskPaneToggleButton.Label = "Glossary Pane";
            this.toggleDictionaryTaskPaneToggleButton.Name = "toggleDictionaryTaskPaneToggleButton";
            this.toggleDictionaryTaskPaneToggleButton.ShowImage = true;
            this.toggleDictionaryTaskPaneToggleButton.SuperTip = "Show the glossary pane.";
            this.toggleDictionaryTaskPaneToggleButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.toggleDictionaryTaskPaneToggleButton_Click);
            // 
            // makeSegmentButton
            // 
            this.makeSegmentButton.Image = ((System.Drawing.Image)(resources.GetObject("makeSegmentButton.Image")));
            this.makeSegmentButton.Label = "Add Segment";
            this.makeSegmentButton.Name = "makeSegmentButton";
            this.makeSegmentButton.ShowImage = true;
            this.makeSegmentButton.SuperTip = "Make the current selection a new segment / sentence.";
            this.makeSegmentButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.makeSegmentButton_Click);
            // 
            // removeSegmentButton
            // 
            this.removeSegmentButton.Image = ((System.Drawing.Image)(resources.GetObject("removeSegmentButton.Image")));
            this.removeSegmentButton.Label = "Remove Segment";
            this.removeSegmentButton.Name = "removeSegmentButton";
            this.removeSegmentButton.ShowImage = true;
            this.removeSegmentButton.SuperTip = "Remove segmentation from current selection.";
            this.removeSegmentButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.removeSegmentButton_Click);
            // 
            // exportSegmentsButton
            // 
            this.exportSegmentsButton.Image = ((System.Drawing.Image)(resources.GetObject("exportSegmentsButton.Image")));
            this.exportSegmentsButton.Label = "Export Segments...";
            this.exportSegmentsButton.Name = "exportSegmentsButton";
            this.exportSegmentsButton.ShowImage = true;
            this.exportSegmentsButton.SuperTip = "Export segments.";
            this.exportSegmentsButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.exportSegmentsButton_Click);
            // 
            // toggleTranslatorPopupToggleButton
            // 
            this.toggleTranslatorPopupToggleButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.toggleTranslatorPopupToggleButton.Image = global::IPTranslator.Properties.Resources.Hide_Translator_Window;
            this.toggleTranslatorPopupToggleButton.Label = "Translator Popup Off";
            this.toggleTranslatorPopupToggleButton.Name = "toggleTranslatorPopupToggleButton";
            this.toggleTranslatorPopupToggleButton.ShowImage = true;
            this.toggleTranslatorPopupToggleButton.SuperTip = "Show the translator popup.";
            this.toggleTranslatorPopupToggleButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.toggleTranslatorPopupToggleButton_Click);
            // 
            // aboutButton
            // 
            this.aboutButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.aboutButton.Image = ((System.Drawing.Image)(resources.GetObject("aboutButton.Image")));
            this.aboutButton.Label = "About";
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.ShowImage = true;
            this.aboutButton.SuperTip = "Show information about the IP.Translator.";
            this.aboutButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.aboutButton_Click);
            // 
            // signInButton
            // 
            this.signInButton.Image = ((System.Drawing.Image)(resources.GetObject("signInButton.Image")));
            this.signInButton.Label = "Sign In...";
            this.signInButton.Name = "signInButton";
            this.signInButton.ShowImage = true;
            this.signInButton.SuperTip = "Sign in to cloud account.";
            this.signInButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.signInButton_Click);
            // 
            // signOutButton
            // 
            this.signOutButton.Image = ((System.Drawing.Image)(resources.GetObject("signOutButton.Image")));
            this.signOutButton.Label = "Sign Out";
            this.signOutButton.Name = "signOutButton";
            this.signOutButton.ShowImage = true;
            this.signOutButton.SuperTip = "Sign out of cloud account.";
            this.signOutButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.signOutButton_Click);
            // 
            // accountGallery
            // 
            this.accountGallery.Buttons.Add(this.viewUsageButton);
            this.accountGallery.Buttons.Add(this.getApiKeyButton);
            this.accountGallery.Buttons.Add(this.removeApiKeyButton);
            this.accountGallery.Image = global::IPTranslator.Properties.Resources.Account;
            this.accountGallery.Label = "Account";
            this.accountGallery.Name = "accountGallery";
            this.accountGallery.ShowImage = true;
            this.accountGallery.ButtonClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.accountGallery_ButtonClick);
            // 
            // viewUsageButton
            // 
            this.viewUsageButton.Image = global::IPTranslator.Properties.Resources.Usage_Normalsize;
            this.viewUsageButton.Label = "View Usage...";
            this.viewUsageButton.Name = "viewUsageButton";
            this.viewUsageButton.ShowImage = true;
            // 
            // getApiKeyButton
            // 
            this.getApiKeyButton.Image = global::IPTranslator.Properties.Resources.Add_Key;
            this.getApiKeyButton.Label = "Get API Key";
            this.getApiKeyButton.Name = "getApiKeyButton";
            this.getApiKeyButton.ShowImage = true;
            // 
            // removeApiKeyButton
            // 
            this.removeApiKeyButton.Image = global::IPTranslator.Properties.Resources.Remove_Key;
            this.removeApiKeyButton.Label = "Remove API Key";
            this.removeApiKeyButton.Name = "removeApiKeyButton";
            this.removeApiKeyButton.ShowImage = true;
            // 
            // TranslatorRibbon
            // 
            this.Name = "TranslatorRibbon";
            this.RibbonType = "Microsoft.Word.Document";
            this.Tabs.Add(this.ipAlvarelTab2);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.TranslatorRibbon_Load);
            this.ipAlvarelTab2.ResumeLayout(false);
            this.ipAlvarelTab2.PerformLayout();
            this.groupIPTranslator2.ResumeLayout(false);
            this.groupIPTranslator2.PerformLayout();
            this.groupIPTranslatorAdvanced.ResumeLayout(false);
            this.groupIPTranslatorAdvanced.PerformLayout();
            this.ResumeLayout(false);
        }

        internal Microsoft.Office.Tools.Ribbon.RibbonTab ipAlvarelTab2;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupIPTranslator2;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupIPTranslatorAdvanced;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton approveMachineTranslationButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton disapproveMachineTranslationButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton exportXmlButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton importCsvButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton exportTmxButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton importTmxButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton manageTmxButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonEditBox customRefEditBox;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton substituteInlineButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton unsubstituteInlineButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton translationModeToggleButton2;
        internal Microsoft.Office.Tools.Ribbon.RibbonGallery modelGallery;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton prepareButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton finalizeButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleDictionaryTaskPaneToggleButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton makeSegmentButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton removeSegmentButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton exportSegmentsButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleTranslatorPopupToggleButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton aboutButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton signInButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton signOutButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonGallery accountGallery;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton viewUsageButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton getApiKeyButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton removeApiKeyButton;
    }
}
