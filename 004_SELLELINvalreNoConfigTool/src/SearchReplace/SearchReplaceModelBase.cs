/*
 * Drives a search-and-replace view over configuration references: a subclass supplies the
 * references through BuildReferences and turns the chosen ones into one edit through
 * BuildCommands. Setting RefBuilder rebuilds AllReferences, which ProjectFilter narrows into
 * References. The References setter pushes the current search and replace texts into each item and
 * sorts it into MatchingReferences or a private unmatched list, and later SearchText changes move
 * items between those two lists. A replace raises Busy, may ask the user to stop dependent running
 * objects, wraps the edit in a logged composite command and runs it through EditCmdHandler;
 * OnCommandComplete raises Finished and reports the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace {
    public abstract class SearchReplaceModelBase : ViewModelBase, ISearchReplaceMode, IBusySignaller {
        /// <summary>
        /// Busy is raised once at the start of PerformReplace. Finished follows when PerformReplace
        /// returns early (no command built, or the user declines to stop dependents), or otherwise
        /// as the first step of OnCommandComplete, whatever the outcome.
        /// </summary>
        public event Action<string> Busy;
        public event Action Finished;
        public event EventHandler RequestRefresh;

        private IReferenceBuilder m_refBuilder;
        public IReferenceBuilder RefBuilder {
            get { return m_refBuilder; }
            // Reference comparison: assigning the same builder again does not rebuild, while a
            // different instance, or null, rebuilds at once.
            set {
                if (m_refBuilder != value) {
                    m_refBuilder = value;
                    RebuildReferences();
                }
            }
        }

        /// <summary>
        /// With no builder the list becomes an empty sequence instead of calling the abstract
        /// BuildReferences. Both invalidate events are raised afterwards so listeners re-read
        /// CanReplaceSelected and CanReplaceAll for the new set.
        /// </summary>
        public void RebuildReferences() {
            if (m_refBuilder != null) {
                AllReferences = BuildReferences();
            } else {
                AllReferences = Enumerable.Empty<ReferenceViewModel>();
            }
            EventHandlerUtility.Raise(InvalidateCanReplaceSelected);
            EventHandlerUtility.Raise(InvalidateCanReplaceAll);
        }

        public ISearchRepCmdBuilder CmdBuilder { get; set; }

        public IEditHandler EditCmdHandler { get; set; }

        public Dispatcher Dispatcher { get; set; }

        private ProjectFilter m_projFilter;
        public ProjectFilter ProjectFilter {
            get { return m_projFilter; }
            set {
                if (m_projFilter != value) {
                    m_projFilter = value;
                    OnPropertyChanged(nameof(ProjectFilter));
                    UpdateReferences();
                }
            }
        }

        public abstract string ObjectName { get; }
        private ReferenceComparer _refComparer = new ReferenceComparer();

        public SearchReplaceModelBase() {
            // Starts References as an empty sequence so the SearchText and ReplaceText setters
            // have something to iterate before any builder is set.
            References = Enumerable.Empty<ReferenceViewModel>();
            ClosableBehavior = new ClosableBehavior(this);
        }

        private IEnumerable<ReferenceViewModel> m_allReferences;
        public IEnumerable<ReferenceViewModel> AllReferences {
            get { return m_allReferences; }
            set {
                // A new sequence instance always counts as a change, even with the same contents;
                // reassigning the same instance does nothing.
                if (m_allReferences != value) {
                    m_allReferences = value;
                    UpdateReferences();
                    OnPropertyChanged(nameof(AllReferences));
                }
            }
        }

        private void UpdateReferences() {
            if (ProjectFilter == null) {
                References = AllReferences;
            } else {
                // Copies the filter into a local so the deferred Where keeps the filter in effect
                // now. The result is lazy, so each enumeration of References re-runs the filter
                // over AllReferences.
                var filter = ProjectFilter;
                References = AllReferences.Where(r => filter.Filter(r));
            }
        }

        private IEnumerable<ReferenceViewModel> m_references;
        public IEnumerable<ReferenceViewModel> References {
            get { return m_references; }
            private set {
                if (m_references != value) {
                    // Unhooks the outgoing references first, so items no longer shown stop raising
                    // InvalidateCanReplaceSelected and items kept across a swap don't gain a
                    // second handler.
                    if (m_references != null) {
                        References.ForEach(r => r.SelectableBehavior.SelectedChanged -= OnRefIsSelectedChanged);
                    }
                    m_references = value;

                    MatchingReferences.Clear();
                    UnMatched.Clear();

                    foreach (var ref1 in References) {
                        ref1.SelectableBehavior.SelectedChanged += OnRefIsSelectedChanged;
                        // The texts are pushed before IsMatch is read, so each item is classified
                        // against the current SearchText.
                        ref1.SearchString = SearchText;
                        ref1.ReplaceString = ReplaceText;
                        
                        if (ref1.IsMatch) {
                            MatchingReferences.Add(ref1);
                        } else {
                            UnMatched.Add(ref1);
                        }
                    }

                    OnPropertyChanged(nameof(References));
                }
            }
        }

        private void OnRefIsSelectedChanged(object sender, SelectedChangedEventArgs e) {
            EventHandlerUtility.Raise(InvalidateCanReplaceSelected);
        }

        /// <summary>
        /// Holds in-view references that did not match, so a later SearchText change can promote
        /// them without rebuilding from AllReferences.
        /// </summary>
        private List<ReferenceViewModel> m_unMatched;
        private IList<ReferenceViewModel> UnMatched {
            get {
                if (m_unMatched == null) {
                    m_unMatched = new List<ReferenceViewModel>();
                }
                return m_unMatched;
            }
        }

        public void UpdateSelection(IEnumerable<ReferenceViewModel> selected, IEnumerable<ReferenceViewModel> unselected) {
            // Selected is applied before unselected, so a reference present in both sequences ends
            // up unselected.
            selected.ForEach(reference => reference.SelectableBehavior.IsSelected = true);
            unselected.ForEach(reference => reference.SelectableBehavior.IsSelected = false);
        }

        private ObservableCollection<ReferenceViewModel> m_matches;
        public ObservableCollection<ReferenceViewModel> MatchingReferences {
            get {
                if (m_matches == null) {
                    m_matches = new ObservableCollection<ReferenceViewModel>();
                }
                return m_matches;
            }
        }

        public IEnumerable<ReferenceViewModel> SelectedReferences {
            get {
                // Only matching references count: a selected item that has dropped out of
                // MatchingReferences is ignored. The query is lazy and re-runs on each use.
                return MatchingReferences.Where(r => r.SelectableBehavior.IsSelected);
            }
        }

        private string m_searchTxt = null;
        public string SearchText {
            get { return m_searchTxt; }
            set {
                if (m_searchTxt != value) {
                    m_searchTxt = value;
                    OnPropertyChanged(nameof(SearchText));
                    // Pushing the new text first updates each item's IsMatch, which the four steps
                    // below rely on.
                    References.ForEach(r => r.SearchString = m_searchTxt);

                    // Moves lost matches to UnMatched, then promotes new matches. Example: A
                    // matches and B does not; the new text matches only B. A is added to UnMatched
                    // and removed from MatchingReferences, then B is inserted into
                    // MatchingReferences at its OldPath position and removed from UnMatched. A is
                    // not a match, so the promotion and final removal both skip it.
                    UnMatched.AddAll(MatchingReferences.Where(r => !r.IsMatch));
                    MatchingReferences.RemoveAll(r => !r.IsMatch);
                    MatchingReferences.AddAllInOrder(UnMatched.Where(r => r.IsMatch), _refComparer);
                    UnMatched.RemoveAll(r => r.IsMatch);
                    EventHandlerUtility.Raise(InvalidateCanReplaceSelected);
                    EventHandlerUtility.Raise(InvalidateCanReplaceAll);
                }
            }
        }

        private string m_replaceTxt = null;
        public string ReplaceText {
            get { return m_replaceTxt; }
            set {
                if (m_replaceTxt != value) {
                    m_replaceTxt = value;
                    OnPropertyChanged(nameof(ReplaceText));
                    // A new replace text does not change matching, so the lists stay as they are;
                    // only the Can checks may change.
                    References.ForEach(r => r.ReplaceString = m_replaceTxt);
                    EventHandlerUtility.Raise(InvalidateCanReplaceSelected);
                    EventHandlerUtility.Raise(InvalidateCanReplaceAll);
                }
            }
        }

        public bool CanReplaceSelected {
            get {
                // False when both texts are equal (including both null), when nothing matching is
                // selected, or when any selected item lacks a replacement or is not legal.
                // Example: SearchText "Dev1" with ReplaceText "Dev1" gives false whatever is
                // selected.
                return SearchText != ReplaceText && SelectedReferences.Any() && SelectedReferences.All(r => (r.HasReplace && r.IsLegal));
            }
        }

        public event Action InvalidateCanReplaceSelected;
        public void ReplaceSelected() {
            PerformReplace(SelectedReferences, false);
        }

        public bool CanReplaceAll {
            get {
                // Same rule as CanReplaceSelected, applied to every matching reference, selected
                // or not.
                return SearchText != ReplaceText && MatchingReferences.Any() && MatchingReferences.All(r => (r.HasReplace && r.IsLegal));
            }
        }

        public event Action InvalidateCanReplaceAll;

        public void ReplaceAll() {
            PerformReplace(MatchingReferences, true);
        }

        private void PerformReplace(IEnumerable<ReferenceViewModel> references, bool replacingAll) {
            EventHandlerUtility.Raise<string>(Busy, $"Replacing {ObjectName}...");
            var setCmd = BuildCommands(references);

            // A null command from the subclass is treated as a failure; Finished is still raised
            // so the busy state ends.
            if (setCmd == null) {
                AppContainer.ShowMessageBox("Error in replace.", "Error", MessageBoxButton.OKCancel, MessageBoxImage.Error, MessageBoxResult.OK);
                EventHandlerUtility.Raise(Finished);
                return;
            }

            // Entries are running objects the edit would have to stop. If there are any, the user
            // must answer Yes; any other answer ends without changes.
            var entries = setCmd.GetRunningStopEntriesList(AppContainer.Config);
            if (entries.Any()) {
                string dependList = setCmd.GetStopTriggersWarningList(AppContainer.Config);
                string msg = $"The edit you are applying has dependent objects.\nDo you wish to stop the following objects and apply the edit?\n{dependList}";
                var res = AppContainer.ShowMessageBox(msg, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (res != MessageBoxResult.Yes) {
                    EventHandlerUtility.Raise(Finished);
                    return;
                }
            }

            // Wraps the edit between two system log messages so the log brackets the change. All
            // three commands share the current config version.
            CompositeEditCommand cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            cmd.AddCommand(new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, $"started search and replace of {(replacingAll ? "all" : "some")} occurrances in {ObjectName} of \"{SearchText}\" with \"{ReplaceText}\""));
            cmd.AddCommand(setCmd);
            cmd.AddCommand(new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, $"completed search and replace of {(replacingAll ? "all" : "some")} occurrances in {ObjectName} of \"{SearchText}\" with \"{ReplaceText}\""));

            // The context pair carries the stop entries and the number of references passed in,
            // which OnCommandComplete reads back. For ReplaceSelected, the count evaluates the
            // lazy selection at this point.
            EditCmdHandler.ExecuteCommandWithResolveReferences(cmd, new EditCommandCallback(OnCommandComplete), Dispatcher, PairFactory.Create(entries, references.Count()));
        }

        /// <summary>
        /// Finished is raised before any message is shown, on success and failure alike.
        /// </summary>
        private void OnCommandComplete(CommandResponse resp, Command cmd, object contextObj) {
            EventHandlerUtility.Raise(Finished);
            if (resp.WasSuccessful()) {
                // contextObj is the pair built in PerformReplace, so the reported count is the
                // number of references handed to the command, not a figure returned by it.
                var contentObj = contextObj as Pair<List<StopEntry>, int>;
                int count = contentObj.Second;
                EventHandlerUtility.Raise(RequestRefresh, this, EventArgs.Empty);
                AppContainer.ShowMessageBox($"{count} items replaced.", "Replace Complete", MessageBoxButton.OK);

                var stopsHit = contentObj.First;

                // When running objects were stopped, a restart pane is opened and, if its content
                // is a RestartPaneContent, filled with them.
                if ((stopsHit != null) && stopsHit.Any()) {
                    string dependStoppedTitle = "Dependent Stopped Objects";
                    var pane = AppContainer.layout.OpenRestartPane(dependStoppedTitle);
                    if (pane.Content is RestartPaneContent) {
                        (pane.Content as RestartPaneContent).FillRestartList(stopsHit);
                    }
                }
            } else {
                // Lock and mode failures get their own messages and return early; any other
                // failure shows the response's FailureReason.
                if (resp.Status == CommandResponse.CommandStatus.LockFailed) {
                    var lockResp = resp as LockFailedResponse;
                    AppContainer.ShowMessageBox($"Failed to acquire dependent locks!{lockResp.GetDetails()}", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return;
                }
                if (resp.Status  == CommandResponse.CommandStatus.BadMode) {
                    AppContainer.ShowMessageBox($"A change to the tManager is already in process!\nTry applying the change again.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return;
                }

                AppContainer.ShowMessageBox($"Failed to replace items! {resp.FailureReason}", "Replace Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        protected abstract System.Collections.Generic.IEnumerable<ReferenceViewModel> BuildReferences();
        /// <summary>
        /// A null return makes PerformReplace report an error and stop.
        /// </summary>
        protected abstract EditCommand BuildCommands(System.Collections.Generic.IEnumerable<ReferenceViewModel> references);
    }
    
    /// <summary>
    /// Orders references by OldPath through StringUtility.CompareNumericStrings; used to place
    /// newly matching references in MatchingReferences.
    /// </summary>
    public class ReferenceComparer : IComparer<ReferenceViewModel> {
        public int Compare(ReferenceViewModel x, ReferenceViewModel y) {
            return StringUtility.CompareNumericStrings(x.OldPath, y.OldPath, true);
        }
    }
}
