using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

using NLP.Common.Models;

using IPTranslator.Client.UI.Utils;
using IPTranslator.Client.UI;

using System.Windows.Forms;
using IPTranslator.UI;
using Word = Microsoft.Office.Interop.Word;

namespace IPTranslator
{
    public partial class TranslatorRibbon
    {
        private static bool norecurse;

        private string signedInUser;
        private bool useAzureAD;
        private bool useApiKey;

        public TranslatorRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        private void TranslatorRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            Set(DocumentState.Empty);

            if (Globals.ThisAddIn != null)
                UpdateClientConfig(Globals.ThisAddIn.GetClientConfig());

            UpdateSignedInUser(null);

            importCsvButton.Visible = true;
        }

        internal void Set(DocumentState state)
        {
            norecurse = true;

            try
            {
                translationModeToggleButton2.Visible = true;
                translationModeToggleButton2.ShowImage = true;
                translationModeToggleButton2.ShowLabel = true;
                translationModeToggleButton2.Checked = state.IsTranslationMode;
                
                modelGallery.Enabled = state.IsTranslationMode;
                prepareButton.Enabled = state.IsTranslationMode && state.HasModel && !state.IsBound;
                finalizeButton.Enabled = state.IsTranslationMode;
                makeSegmentButton.Enabled = state.IsTranslationMode && state.HasModel;
                removeSegmentButton.Enabled = state.IsTranslationMode && state.IsBound;
                exportSegmentsButton.Enabled = state.IsTranslationMode && state.IsBound;
                toggleDictionaryTaskPaneToggleButton.Enabled = state.IsTranslationMode;
                toggleDictionaryTaskPaneToggleButton.Checked = state.IsDictionaryTaskPaneVisible;
                toggleTranslatorPopupToggleButton.Enabled = state.IsTranslationMode;
                toggleTranslatorPopupToggleButton.Checked = !state.IsTranslatorPopupEnabled;

                exportXmlButton.Enabled = state.IsTranslationMode && state.IsBound;
                exportTmxButton.Enabled = state.IsTranslationMode && state.IsBound;
                importTmxButton.Enabled = state.IsTranslationMode && state.IsBound;
                manageTmxButton.Enabled = state.IsTranslationMode && state.IsBound;
                importCsvButton.Enabled = state.IsTranslationMode && state.IsBound;

                approveMachineTranslationButton.Enabled = state.IsTranslationMode && state.IsReady;
                disapproveMachineTranslationButton.Enabled = state.IsTranslationMode && state.IsReady;

                customRefEditBox.Enabled = state.IsTranslationMode && state.IsBound;
                customRefEditBox.Text = state.IsBound ? state.DocumentCustomRef : "";

                UpdateModelGallery(modelGallery, state.AvailableModels, state.Model);

                if (Globals.ThisAddIn != null)
                    UpdateClientConfig(Globals.ThisAddIn.GetClientConfig());
            }
            finally
            {
                norecurse = false;

                RibbonUI.InvalidateControl(translationModeToggleButton2.Id);
            }
        }

        private void UpdateModelGallery(RibbonGallery modelGallery, List<ModelInfo> availableModels, ModelInfo model)
        {
            if (availableModels.Count == 0)
            {
                modelGallery.Items.Clear();
                return;
            }

            bool needsUpdate = availableModels.Count != modelGallery.Items.Count;

            if (!needsUpdate)
            {
                for (int i = 0; i < modelGallery.Items.Count; i++)
                {
                    if (modelGallery.Items[i].Tag as string != availableModels[i].Name)
                    {
                        needsUpdate = true;
                        break;
                    }
                }
            }

            string currentModel = (modelGallery.SelectedItem?.Tag as string);

            if (needsUpdate)
            {
                var selectedModelName = model?.Name ?? currentModel;

                modelGallery.Items.Clear();

                for (int i = 0; i < availableModels.Count; i++)
                {
                    var item = Factory.CreateRibbonDropDownItem();
                    item.Label = availableModels[i].Name ?? "";

                    item.Tag = availableModels[i].Name;

                    modelGallery.Items.Add(item);

                    if (availableModels[i].Name == selectedModelName)
                        modelGallery.SelectedItemIndex = i;
                }

                OnModelGallerySelectionChanged();
            }
            else if (model != null && currentModel != model.Name)
            {
                for (int i = 0; i < modelGallery.Items.Count; i++)
                {
                    if (modelGallery.Items[i].Tag as string == model.Name)
                    {
                        modelGallery.SelectedItemIndex = i;
                        break;
                    }
                }

                OnModelGallerySelectionChanged();
            }
        }

        internal void UpdateSignedInUser(string user)
        {
            signedInUser = user;

            if (useAzureAD)
            {
                bool signedIn = !string.IsNullOrEmpty(signedInUser);

                signInButton.Enabled = !signedIn;
                signOutButton.Enabled = signedIn;
                viewUsageButton.Enabled = signedIn;

                signInButton.Label = signedIn ? signedInUser : "Sign In...";
            }
            else if (useApiKey)
            {
                signInButton.Enabled = false;
                signOutButton.Enabled = false;
                viewUsageButton.Enabled = true;
            }
        }

        internal void UpdateClientConfig(ClientConfig clientConfig)
        {
            if (clientConfig == null)
                return;

            useAzureAD = (clientConfig.EndpointType == Client.TranslatorClientType.IntelligenceProcessing) && (clientConfig.AuthenticationMethod == TranslatorAuthenticationMethod.AzureAD_B2C);
            useApiKey = (clientConfig.EndpointType == Client.TranslatorClientType.IntelligenceProcessing) && (clientConfig.AuthenticationMethod == TranslatorAuthenticationMethod.ApiKey);

            UpdateSignedInUser(signedInUser);
        }

        private void modelGallery_Click(object sender, RibbonControlEventArgs e)
        {
            OnModelGallerySelectionChanged();
        }

        private async void translationModeToggleButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (norecurse)
                return;

            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            await UIUtils.SafeUIAction(async () =>
            {
                var controller = Globals.ThisAddIn.DocumentControllerManager;

                bool show = translationModeToggleButton2.Checked;

                await controller.SetTranslationMode(show);
            });
        }

        void OnModelGallerySelectionChanged()
        {
            UIUtils.SafeUIAction(() =>
            {
                if (modelGallery.SelectedItem != null)
                {
                    modelGallery.Label = modelGallery.SelectedItem.Label.Replace("  ", "\r\n");
                }
                else
                {
                    modelGallery.Label = "Select Model";
                }

                Globals.ThisAddIn.DocumentControllerManager.SelectModel(modelGallery.SelectedItem?.Tag as string);
            });
        }

        private void toggleTranslatorPopupToggleButton_Click(object sender, RibbonControlEventArgs e)
        {
            bool show = !toggleTranslatorPopupToggleButton.Checked;

            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ShowTranslatorPopup(show);
            },
            "Failed to show/hide translator popup.");
        }

        private void toggleDictionaryTaskPaneToggleButton_Click(object sender, RibbonControlEventArgs e)
        {
            bool show = toggleDictionaryTaskPaneToggleButton.Checked;

            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ShowDictionaryTaskPane(show);
            },
            "Failed to show/hide dictionary task pane.");
        }

        private void prepareButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.PrepareDocument();
            },
            "Failed to prepare document for translation.");
        }

        private void finalizeButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (!UIUtils.ConfirmUIAction("Finalizing the document will remove all additional information from the document, such as the text in the source language. Continue?"))
                return;

            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.FinalizeDocument();
            },
            "Failed to finalized document.");
        }

        private void makeSegmentButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.MakeSegment();
            },
            fullRepaint: true);
        }

        private void removeSegmentButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.RemoveSegment();
            },
            fullRepaint: true);
        }

        private void exportSegmentsButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ExportSegments();
            },
            "Failed to exports segments.");
        }

        private void groupIPTranslator_DialogLauncherClick(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                var clientConfig = Globals.ThisAddIn.ServiceProvider.GetRequiredService<ClientConfig>();

                var hwnd = Globals.ThisAddIn.Application.ActiveWindow.Hwnd;

                Globals.ThisAddIn.SaveClientConfig();
            });
        }

        private void aboutButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                var hwnd = Globals.ThisAddIn.Application.ActiveWindow.Hwnd;

                var dialog = new AboutPopup();
                dialog.ShowDialog(NativeWindow.FromHandle(new IntPtr(hwnd)));
            });
        }

        private void rebuildAlignmentsButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.RebuildAlignments();
            },
            "Rebuilding alignments failed.");
        }

        private void exportXmlButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ExportXml();
            },
            "Exporting XML failed.");
        }

        private void importCsvButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ImportCsv();
            },
            "Importing CSV failed.");
        }

        private void exportTmxButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ExportTmx();
            },
            "Exporting TMX failed.");
        }

        private void importTmxButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ImportTmx();
            },
            "Importing TMX failed.");
        }

        private void manageTmxButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ManageTmx();
            },
            "Managing TMX failed.");
        }

        private void approveMachineTranslationButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ApproveMachineTranslation();
            },
            "Approving machine translation failed.");
        }

        private void disapproveMachineTranslationButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.DisapproveMachineTranslation();
            },
            "Disapproving machine translation failed.");
        }

        private async void signInButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            await UIUtils.SafeUIAction(async () =>
            {
                await Globals.ThisAddIn.SignIn();
            },
            "Failed to sign in.");
        }

        private async void signOutButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            await UIUtils.SafeUIAction(async () =>
            {
                await Globals.ThisAddIn.SignOut();
            },
            "Failed to sign out.");
        }

        private async void viewUsageButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            await UIUtils.SafeUIAction(async () =>
            {
                await Globals.ThisAddIn.ViewUsage();
            },
            "Failed to view usage.");
        }

        private void customRefEditBox_TextChanged(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.SetCustomRef(customRefEditBox.Text);
            },
            "Failed to set custom reference number.");
        }
    }
}
