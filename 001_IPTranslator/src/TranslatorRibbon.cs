/*
 * Reflects a DocumentState onto the ribbon controls and routes each ribbon event to
 * Globals.ThisAddIn or its DocumentControllerManager, wrapping every action in
 * UIUtils.SafeUIAction. Set is the main entry point: it derives each control's
 * Enabled/Checked/Text from the state, resyncs the model gallery and reapplies the authentication
 * config. The static norecurse flag is raised for the duration of Set so that the translation-mode
 * toggle handler ignores clicks handled while the ribbon is being rewritten. Authentication
 * buttons depend on two pieces of state kept here, the signed-in user and the auth-method flags,
 * and UpdateClientConfig and UpdateSignedInUser each reapply both. Async handlers install a
 * WinForms synchronization context before awaiting so their continuations run on the UI thread.
 */
using IPTranslator.Client.UI.Utils;
using IPTranslator.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Tools.Ribbon;
using NLP.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace IPTranslator
{
    public partial class TranslatorRibbon
    {
        /// <summary>
        /// Static, so it is shared by every ribbon instance; true only between the start of Set and
        /// its finally block.
        /// </summary>
        private static bool norecurse;

        /// <summary>
        /// Kept so that UpdateClientConfig can reapply the account buttons with the current user
        /// after the auth method changes.
        /// </summary>
        private string signedInUser;
        /// <summary>
        /// Both flags come from a single AuthenticationMethod value compared with ==, so at most
        /// one of them is true; for any other method both stay false.
        /// </summary>
        private bool useAzureAD;
        private bool useApiKey;

        /// <summary>
        /// Order matters: Set(Empty) first puts every control in its disabled, no-document state,
        /// then the config decides the auth mode, and UpdateSignedInUser(null) finally shows the
        /// signed-out account buttons for that mode.
        /// </summary>
        private void TranslatorRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            Set(DocumentState.Empty);

            if (Globals.ThisAddIn != null)
            {
                UpdateClientConfig(Globals.ThisAddIn.GetClientConfig());
            }

            UpdateSignedInUser(null);

            importCsvButton.Visible = true;
        }

        /// <summary>
        /// Rule of the rules below: nothing but the mode toggle works outside translation mode, and
        /// IsBound splits actions for an unprepared document (prepare, substitute) from those for a
        /// prepared one (export, import, TMX, ref). For example, IsTranslationMode=true,
        /// HasModel=true, IsBound=false enables prepare and add segment but disables remove segment
        /// and every export.
        /// </summary>
        internal void Set(DocumentState state)
        {
            // Raised before touching Checked so translationModeToggleButton_Click cannot call
            // SetTranslationMode while the ribbon is being rewritten.
            norecurse = true;

            try
            {
                // always visible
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
                // Inverted because the toggle means "popup off": checked when the popup is
                // disabled, matching the "Translator Popup Off" label; the click handler negates
                // it back.
                toggleTranslatorPopupToggleButton.Checked = !state.IsTranslatorPopupEnabled;

                exportXmlButton.Enabled = state.IsTranslationMode && state.IsBound;
                exportTmxButton.Enabled = state.IsTranslationMode && state.IsBound;
                importTmxButton.Enabled = state.IsTranslationMode && state.IsBound;
                manageTmxButton.Enabled = state.IsTranslationMode && state.IsBound;

                importCsvButton.Enabled = state.IsTranslationMode && state.IsBound;
                approveMachineTranslationButton.Enabled = state.IsTranslationMode && state.IsReady;
                disapproveMachineTranslationButton.Enabled = state.IsTranslationMode && state.IsReady;
                substituteInlineButton.Enabled = state.IsTranslationMode && !state.IsBound;
                unsubstituteInlineButton.Enabled = state.IsTranslationMode && !state.IsBound;

                customRefEditBox.Enabled = state.IsTranslationMode && state.IsBound;
                // An unbound document shows an empty reference so a previous document's value is
                // not left in the box.
                customRefEditBox.Text = state.IsBound ? state.DocumentCustomRef : "";

                // Done on every Set so the gallery follows the models and model carried by the
                // state.
                UpdateModelGallery(modelGallery, state.AvailableModels, state.Model);

                if (Globals.ThisAddIn != null)
                {
                    UpdateClientConfig(Globals.ThisAddIn.GetClientConfig());
                }
            }
            finally
            {
                // Reset in finally so an exception while setting properties cannot leave the mode
                // toggle permanently ignoring clicks.
                norecurse = false;

                // Asks Office to redraw the toggle so its Checked state appears immediately.
                RibbonUI.InvalidateControl(translationModeToggleButton2.Id);
            }
        }

        /// <summary>
        /// Rebuilds the items only when the model names differ from the item tags, position by
        /// position; otherwise it just moves the selection to the state's model. Each rebuild or
        /// reselection runs OnModelGallerySelectionChanged, which pushes the choice to the manager.
        /// </summary>
        private void UpdateModelGallery(RibbonGallery modelGallery, List<ModelInfo> availableModels, ModelInfo model)
        {
            // With no models the items are cleared and nothing else happens: the label and the
            // manager's selected model are not touched.
            if (availableModels.Count == 0)
            {
                modelGallery.Items.Clear();
            }
            else
            {
                // Counts must match before tags are compared; e.g. tags [A, B] against names [A,
                // C] fails at index 1 and forces a rebuild.
                bool equal = availableModels.Count == modelGallery.Items.Count;

                if (equal)
                {
                    for (int i = 0; i < modelGallery.Items.Count; i++)
                    {
                        // A model with a null Name matches an item whose Tag is null, because both
                        // sides compare as null strings.
                        if (modelGallery.Items[i].Tag as string != availableModels[i].Name)
                        {
                            equal = false;
                            break;
                        }
                    }
                }

                // Read before any Clear so the user's previous selection survives a rebuild.
                var selectedTag = modelGallery.SelectedItem?.Tag as string;

                if (!equal)
                {
                    // The state's model wins; only when it is null is the previously selected tag
                    // kept. If neither name is among the new models, SelectedItemIndex is not set
                    // in the loop.
                    string selectedModelName = model?.Name ?? selectedTag;

                    modelGallery.Items.Clear();

                    for (int i = 0; i < availableModels.Count; i++)
                    {
                        RibbonDropDownItem dropDownItem = Factory.CreateRibbonDropDownItem();
                        dropDownItem.Label = availableModels[i].Name ?? "";
                        dropDownItem.Tag = availableModels[i].Name;

                        modelGallery.Items.Add(dropDownItem);

                        // Tag holds the raw Name, which may be null, while Label falls back to ""
                        // for display.
                        if (availableModels[i].Name == selectedModelName)
                        {
                            modelGallery.SelectedItemIndex = i;
                        }
                    }

                    // Same list but a different model: e.g. tags [A, B], selected A, model B
                    // selects index 1. A null model leaves the user's choice alone.
                    OnModelGallerySelectionChanged();
                }
                else if (model != null && selectedTag != model.Name)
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
        }

        /// <summary>
        /// Only the AzureAD mode uses the user: a non-empty name disables Sign In, enables Sign Out
        /// and the account gallery, and shows the name as the Sign In label. With an API key the
        /// sign buttons are disabled and the gallery always enabled; with neither mode those three
        /// controls keep their previous state.
        /// </summary>
        internal void UpdateSignedInUser(string user)
        {
            signedInUser = user;
            
            if (useAzureAD)
            {
                bool isValid = !string.IsNullOrEmpty(signedInUser);
                signInButton.Enabled = !isValid;
                signOutButton.Enabled = isValid;
                accountGallery.Enabled = isValid;
                signInButton.Label = isValid ? $"{signedInUser}" : "Sign In...";
            }
            else if (useApiKey)
            {
                signInButton.Enabled = false;
                signOutButton.Enabled = false;
                accountGallery.Enabled = true;
            }

            // Exactly one of the two key buttons is enabled, whatever the auth mode.
            getApiKeyButton.Enabled = !useApiKey;
            removeApiKeyButton.Enabled = useApiKey;
        }

        /// <summary>
        /// A null config returns early and leaves both flags as they were.
        /// </summary>
        internal void UpdateClientConfig(ClientConfig clientConfig)
        {
            if (clientConfig == null)
            {
                return;
            }

            useAzureAD = clientConfig.AuthenticationMethod == TranslatorAuthenticationMethod.AzureAD_B2C;
            useApiKey = clientConfig.AuthenticationMethod == TranslatorAuthenticationMethod.ApiKey;

            // Reapplied with the stored user so switching auth mode updates the buttons without a
            // new sign-in.
            UpdateSignedInUser(signedInUser);
        }

        /// <summary>
        /// Reads Checked after the click has flipped it, so the manager receives the new desired
        /// mode.
        /// </summary>
        private async void translationModeToggleButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (norecurse)
            {
                return;
            }

            // await resumes on the captured SynchronizationContext; without one, the code after
            // the await could run on a thread pool thread instead of the Office UI thread.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            await UIUtils.SafeUIAction(async () =>
            {
                await Globals.ThisAddIn.DocumentControllerManager.SetTranslationMode(translationModeToggleButton2.Checked);
            });
        }

        private void modelGallery_Click(object sender, RibbonControlEventArgs e)
        {
            OnModelGallerySelectionChanged();
        }

        /// <summary>
        /// Called from user clicks and from UpdateModelGallery, so programmatic reselection also
        /// reaches the manager.
        /// </summary>
        private void OnModelGallerySelectionChanged()
        {
            UIUtils.SafeUIAction(() =>
            {
                if (modelGallery.SelectedItem != null)
                {
                    // Double spaces in an item label become a line break in the large button
                    // label; e.g. "A  B" shows as "A" over "B". A label with single spaces is
                    // unchanged.
                    modelGallery.Label = modelGallery.SelectedItem.Label.Replace("  ", "\r\n");
                }
                else
                {
                    modelGallery.Label = "Select Model";
                }

                // Passes the Tag, i.e. the model Name; with no selection the manager receives
                // null.
                Globals.ThisAddIn.DocumentControllerManager.SelectModel(modelGallery.SelectedItem?.Tag as string);
            });
        }

        private void toggleTranslatorPopupToggleButton_Click(object sender, RibbonControlEventArgs e)
        {
            // Checked means "popup off", so showing is its negation.
            bool show = !toggleTranslatorPopupToggleButton.Checked;
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ShowTranslatorPopup(show);
            }, errorMessage: "Failed to show/hide translator popup.");
        }

        private void toggleDictionaryTaskPaneToggleButton_Click(object sender, RibbonControlEventArgs e)
        {
            bool show = toggleDictionaryTaskPaneToggleButton.Checked;
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ShowDictionaryTaskPane(show);
            }, errorMessage: "Failed to show/hide dictionary task pane.");
        }

        private void prepareButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.PrepareDocument();
            }, errorMessage: "Failed to prepare document for translation.");
        }

        private void finalizeButton_Click(object sender, RibbonControlEventArgs e)
        {
            // Declining the confirmation returns without touching the document.
            if (!UIUtils.ConfirmUIAction("Finalizing the document will remove all additional information from the document, such as the text in the source language. Continue?"))
                return;

            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.FinalizeDocument();
            }, errorMessage: "Failed to finalized document.");
        }

        private void makeSegmentButton_Click(object sender, RibbonControlEventArgs e)
        {
            // These two pass their optional SafeUIAction arguments positionally rather than by a
            // named errorMessage.
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.MakeSegment();
            }, null, null, true);
        }

        private void removeSegmentButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.RemoveSegment();
            }, null, null, true);
        }

        private void exportSegmentsButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ExportSegments();
            }, errorMessage: "Failed to exports segments.");
        }

        /// <summary>
        /// The launcher this handles is created with Enabled = false in InitializeComponent; when
        /// invoked it only persists the client config.
        /// </summary>
        private void groupIPTranslator_DialogLauncherClick(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                var clientConfig = Globals.ThisAddIn.ServiceProvider.GetRequiredService<ClientConfig>();
                int activeWindowHwnd = Globals.ThisAddIn.Application.ActiveWindow.Hwnd;

                Globals.ThisAddIn.SaveClientConfig();
            });
        }

        private void aboutButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                // Word's active window handle is looked up with NativeWindow.FromHandle to give
                // the About dialog its owner.
                int activeWindowHwnd = Globals.ThisAddIn.Application.ActiveWindow.Hwnd;
                AboutPopup aboutPopup = new AboutPopup();
                aboutPopup.ShowDialog(NativeWindow.FromHandle(new IntPtr(activeWindowHwnd)));
            });
        }

        private void rebuildAlignmentsButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.RebuildAlignments();
            }, errorMessage: "Rebuilding alignments failed.");
        }

        private void exportXmlButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ExportXml();
            }, errorMessage: "Exporting XML failed.");
        }

        private void importCsvButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ImportSegments();
            }, errorMessage: "Importing segments failed.");
        }

        private void exportTmxButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ExportTmx();
            }, errorMessage: "Exporting TMX failed.");
        }

        private void importTmxButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ImportTmx();
            }, errorMessage: "Importing TMX failed.");
        }

        private void manageTmxButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ManageTmx();
            }, errorMessage: "Managing TMX failed.");
        }

        private void approveMachineTranslationButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.ApproveMachineTranslation();
            }, errorMessage: "Approving machine translation failed.");
        }

        private void disapproveMachineTranslationButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.DisapproveMachineTranslation();
            }, errorMessage: "Disapproving machine translation failed.");
        }

        private void substituteInlineButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.SubstituteInlineShapes();
            }, errorMessage: "Failed to substitute inline shapes / formulas.");
        }

        private void unsubstituteInlineButton_Click(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.UnsubstituteInlineShapes();
            }, errorMessage: "Failed to back-substitute inline shapes / formulas.");
        }

        /// <summary>
        /// Same synchronization-context setup as the mode toggle, so the awaited sign-in resumes on
        /// the UI thread.
        /// </summary>
        private async void signInButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            await UIUtils.SafeUIAction(async () =>
            {
                await Globals.ThisAddIn.SignIn();
            }, "Failed to sign in.");
        }

        private async void signOutButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            await UIUtils.SafeUIAction(async () =>
            {
                await Globals.ThisAddIn.SignOut();
            }, "Failed to sign out.");
        }

        private async void viewUsageButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            await UIUtils.SafeUIAction(async () =>
            {
                await Globals.ThisAddIn.ViewUsage();
            }, "Failed to view usage.");
        }

        private async void getApiKeyButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            await UIUtils.SafeUIAction(async () =>
            {
                // The window handle lets the key dialog be owned by Word's window.
                await Globals.ThisAddIn.GetApiKey(Globals.ThisAddIn.Application.ActiveWindow.Hwnd);
                // Refreshes the auth flags after a key is obtained, switching the account buttons
                // to API-key mode.
                UpdateClientConfig(Globals.ThisAddIn.GetClientConfig());
            }, "Failed to get API key.");
        }

        private async void removeApiKeyButton_Click(object sender, RibbonControlEventArgs e)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            await UIUtils.SafeUIAction(async () =>
            {
                // Order: remove the key, refresh the buttons for the new auth mode, then switch
                // translation mode off.
                await Globals.ThisAddIn.RemoveApiKey(Globals.ThisAddIn.Application.ActiveWindow.Hwnd);
                UpdateClientConfig(Globals.ThisAddIn.GetClientConfig());
                await Globals.ThisAddIn.DocumentControllerManager.SetTranslationMode(false);
            }, "Failed to remove API key.");
        }

        /// <summary>
        /// Fires per text change and pushes the whole current text, at most 255 characters per the
        /// designer's MaxLength, to the manager.
        /// </summary>
        private void customRefEditBox_TextChanged(object sender, RibbonControlEventArgs e)
        {
            UIUtils.SafeUIAction(() =>
            {
                Globals.ThisAddIn.DocumentControllerManager.SetCustomRef(customRefEditBox.Text);
            }, errorMessage: "Failed to set custom ref.");
        }

        /// <summary>
        /// The three gallery buttons have no Click handlers of their own in InitializeComponent, so
        /// clicks are dispatched here by control Id; an unrecognized Id does nothing.
        /// </summary>
        private void accountGallery_ButtonClick(object sender, RibbonControlEventArgs e)
        {
            string id = e.Control.Id;

            if (viewUsageButton.Id == id)
            {
                viewUsageButton_Click(sender, e);
            }
            else if (getApiKeyButton.Id == id)
            {
                getApiKeyButton_Click(sender, e);
            }
            else if (removeApiKeyButton.Id == id)
            {
                removeApiKeyButton_Click(sender, e);
            }
        }
    }
}
