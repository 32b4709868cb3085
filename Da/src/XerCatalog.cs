/*
 * Scans a folder of .xer files in parallel and turns the activity strings found in them into a
 * sorted, searchable milestones table, then builds a catalog workbook for the activity IDs the
 * user picked. Both scans use Parallel.ForEach over index ranges. Each worker's state is popped
 * from a ConcurrentStack (or created), filled by a range function that writes each file's result
 * at its own array index, and pushed back. The stacked states are merged once the loop ends.
 * ExportXerCatalogVM holds the dialog's step, paths, selected IDs and busy flag, and raises a
 * property-changed notification for every bound property a change affects.
 */
using Controls;
using Da.Views;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Drarotro.Cs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Drarotro.XerCatalogParser;

namespace Da
{
	public static partial class XerCatalog
	{
		/// <summary>
		/// Returns the value held before the increment; for example, count 5 returns 5 and leaves
		/// count at 6.
		/// </summary>
		public static int getThenInc(ref int count)
		{
			var x = count;
			count++;
			return x;
		}

		/// <summary>
		/// Serves as the per-worker init of the milestone scan, reusing a strings set and encoding
		/// list left on the stacks by an earlier worker. The two pops are independent, so one part
		/// may be reused while the other is new.
		/// </summary>
		internal static (ActivityStringsSet, List<(string path, Encoding encoding)>) popOrCreateMilestoneState(ConcurrentStack<ActivityStringsSet> stringsSets, ConcurrentStack<List<(string path, Encoding encoding)>> fileEncodings)
		{
			bool hasStringsSet = stringsSets.TryPop(out ActivityStringsSet stringsSet);
			bool hasEncodings = fileEncodings.TryPop(out List<(string path, Encoding encoding)> encodings);
			return (hasStringsSet ? stringsSet : new ActivityStringsSet(),
				hasEncodings ? encodings : new List<(string path, Encoding encoding)>());
		}

		/// <summary>
		/// Parses files in the half-open range [startInc, finishExc) into the worker's own strings
		/// set. Each result goes to results[i], so workers never write the same slot. Progress is
		/// batched: a range of 40 files reports 16, 16 and then the remaining 8 after the loop. The
		/// same state objects are returned so the worker carries them into its next range.
		/// </summary>
		internal static (ActivityStringsSet, List<(string path, Encoding encoding)>) parseMilestoneStringsRange(ExportXerCatalogVM vm, CancellationToken token, IProgress<int> progress, string[] files, double totalFiles, (string, FSharpResult<int, ParseFileCatalogError>)[] results, FSharpRef<int> filesProcessed, int startInc, int finishExc, (ActivityStringsSet, List<(string path, Encoding encoding)>) state)
		{
			ActivityStringsSet stringsSet = state.Item1;
			List<(string path, Encoding encoding)> encodings = state.Item2;
			int sinceLastReport = 0;
			for (int i = startInc; i < finishExc; i++)
			{
				string file = files[i];
				// Every file is read with the encoding selected in the view model, and the pair is
				// recorded so the table step can later look up which encoding each path used.
				Encoding encoding = Types.encodings[vm.encodingIdx].encoding;
				encodings.Add((file, encoding));
				FSharpResult<int, ParseFileCatalogError> result = Drarotro.XerCatalogParser.ParseMilestoneStrings(token, stringsSet, encoding, file);
				results[i] = (file, result);
				sinceLastReport++;
				// The counter is reset after each report, so this fires once per 16 files since
				// the last report.
				if (sinceLastReport % 16 == 0)
				{
					reportMilestoneProgress(progress, files, totalFiles, filesProcessed, sinceLastReport);
					sinceLastReport = 0;
				}
			}
			if (sinceLastReport > 0)
			{
				reportMilestoneProgress(progress, files, totalFiles, filesProcessed, sinceLastReport);
			}
			return (stringsSet, encodings);
		}

		/// <summary>
		/// Serves as the per-worker finally: it hands the worker's set and encoding list back to
		/// the stacks, where scanMilestones merges them.
		/// </summary>
		internal static void pushMilestoneState(ConcurrentStack<ActivityStringsSet> stringsSets, ConcurrentStack<List<(string path, Encoding encoding)>> fileEncodings, (ActivityStringsSet, List<(string path, Encoding encoding)>) state)
		{
			stringsSets.Push(state.Item1);
			fileEncodings.Push(state.Item2);
		}

		/// <summary>
		/// Gives each worker its own ActivityIdSet built from the selected IDs, so no ID set is
		/// shared between threads. Only the strings set is reused from the stack.
		/// </summary>
		internal static (ActivityIdSet, ActivityStringsSet) popOrCreateCatalogState(string[] selectedActivityIds, ConcurrentStack<ActivityStringsSet> stringsSets)
		{
			ActivityIdSet idSet = new ActivityIdSet();
			foreach (string id in selectedActivityIds)
			{
				idSet.Add(id.AsSpan());
			}
			if (stringsSets.TryPop(out ActivityStringsSet stringsSet))
			{
				return (idSet, stringsSet);
			}
			return (idSet, new ActivityStringsSet());
		}

		/// <summary>
		/// Same range, result-slot and 16-file progress pattern as parseMilestoneStringsRange. Here
		/// each file is parsed into a FileCatalog against the worker's ID set, and no encodings are
		/// recorded.
		/// </summary>
		internal static (ActivityIdSet, ActivityStringsSet) parseFileCatalogRange(ExportXerCatalogVM vm, CancellationToken token, IProgress<int> progress, string[] files, double totalFiles, (string, FSharpResult<FileCatalog, ParseFileCatalogError>)[] results, FSharpRef<int> filesProcessed, int startInc, int finishExc, (ActivityIdSet, ActivityStringsSet) state)
		{
			ActivityStringsSet stringsSet = state.Item2;
			ActivityIdSet idSet = state.Item1;
			int sinceLastReport = 0;
			for (int i = startInc; i < finishExc; i++)
			{
				string file = files[i];
				Encoding encoding = Types.encodings[vm.encodingIdx].encoding;
				FSharpResult<FileCatalog, ParseFileCatalogError> result = Drarotro.XerCatalogParser.ParseFileCatalog(token, idSet, stringsSet, encoding, file);
				results[i] = (file, result);
				sinceLastReport++;
				if (sinceLastReport % 16 == 0)
				{
					reportCatalogProgress(progress, files, totalFiles, filesProcessed, sinceLastReport);
					sinceLastReport = 0;
				}
			}
			if (sinceLastReport > 0)
			{
				reportCatalogProgress(progress, files, totalFiles, filesProcessed, sinceLastReport);
			}
			return (idSet, stringsSet);
		}

		/// <summary>
		/// Lists the .xer files and converts each failure into an ErrorMessageException with a
		/// message the user can read.
		/// </summary>
		internal static string[] findXerFiles(string directory, bool includeSubDirectories)
		{
			try
			{
				return System.IO.Directory.GetFiles(directory, "*.xer",
					includeSubDirectories ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				// DirectoryNotFoundException derives from IOException, so this clause must stay
				// ahead of the IOException filter below.
				throw new ErrorMessageException("Export failed: could not find the specified .xers folder.");
			}
			catch (UnauthorizedAccessException)
			{
				throw new ErrorMessageException("Export failed: insufficient permission to scan the specified folder for .xers.");
			}
			catch (System.IO.IOException ex) when ((ex.HResult & 0xFFFF) == 32)
			{
				// A low 16 bits of 32 in HResult is the Windows sharing-violation code, meaning
				// another process holds a file open.
				throw new ErrorMessageException("Export failed: one or more of the .xers is currently locked by another application.");
			}
			catch (Exception)
			{
				// Any other failure becomes a generic message, so callers only need to handle
				// ErrorMessageException.
				throw new ErrorMessageException("Export failed: the .xer folder could not be scanned for an unknown reason; please contact Belrovel.");
			}
		}

		public partial class ExportXerCatalogVM : INotifyPropertyChanged
		{
			/// <summary>
			/// Index into Types.encodings. Parse workers read it for each file while a scan runs.
			/// </summary>
			internal int encodingIdx;
			/// <summary>
			/// Backs INotifyPropertyChanged. Every update method below triggers it with the
			/// property names that the change affects.
			/// </summary>
			internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev;
			internal FSharpDelegateEvent<System.Action<bool>> closeRequestedEvent;
			internal BrowseXerDirCommand browseXerDirCommand;
			internal BrowseExportPathCommand browseExportPathCommand;
			internal ProceedCommand proceedCommand;
			internal CancelCommand cancelCommand;
			internal EnterIdCommand enterIdCommand;
			internal RemoveIdCommand removeIdCommand;
			internal RemoveAllIdsCommand removeAllIdsCommand;
			internal SelectIdFromTableCommand selectIdFromTableCommand;

			public ProceedCommand ProceedCommand => this.proceedCommand;

			public CancelCommand CancelCommand => this.cancelCommand;

			public EnterIdCommand EnterIdCommand => this.enterIdCommand;

			public RemoveIdCommand RemoveIdCommand => this.removeIdCommand;

			public RemoveAllIdsCommand RemoveAllIdsCommand => this.removeAllIdsCommand;

			public SelectIdFromTableCommand SelectIdFromTableCommand => this.selectIdFromTableCommand;

			internal Helpers.CancellationSessionManager cancellationManager;
			
			/// <summary>
			/// Wizard step. The code shown moves it to 2 and tests for 3. ProceedButtonText,
			/// CanProceed and IsStep3Visible are all derived from it.
			/// </summary>
			internal int currentStep;
			/// <summary>
			/// Raises notifications for every property derived from the step, so the button text,
			/// enablement and step panels refresh together.
			/// </summary>
			internal void updateStep(int newStep)
			{
				this.currentStep = newStep;
				this.ev.Trigger(this, new
				PropertyChangedEventArgs("ProceedButtonText"));
				this.ev.Trigger(this, new
				PropertyChangedEventArgs("CanProceed"));
				this.ev.Trigger(this, new
				PropertyChangedEventArgs("IsStep2Visible"));
				this.ev.Trigger(this, new
				PropertyChangedEventArgs("IsStep3Visible"));
			}
			/// <summary>
			/// True while an operation runs. TryClose and TryExit check it to decide whether to
			/// cancel instead of closing.
			/// </summary>
			internal bool isBusy;
			internal void updateIsBusy(bool newIsBusy)
			{
				this.isBusy = newIsBusy;
				this.ev.Trigger(this, new
				PropertyChangedEventArgs("IsBusy"));
			}
			internal string xerDirectory;
			internal bool includeSubDirectories;
			public int EncodingIdx
			{
				get => this.encodingIdx;
				set => this.encodingIdx = value;
			}
			internal string exportPath;
			internal bool autoOpen;
			internal string enteredActivityId;

			internal ObservableCollection<string> selectedActivityIds;
			public ObservableCollection<string> SelectedActivityIds => this.selectedActivityIds;

			internal int selectedActivityIdIndex;

			/// <summary>
			/// Yields null until updateStep2MilestonesTable installs a provider.
			/// </summary>
			public ISuperSearchBoxProvider MilestonesTableSearchProvider => UtilFs.ValueOption.getOrElse<ISuperSearchBoxProvider>(null, this.milestonesTableSearchProvider);

			internal SuperGridBoxController milestoneTableController;
			public SuperGridBoxController MilestoneTableController => this.milestoneTableController;

			internal int percentComplete;
			internal bool overallCloseRequested;
			internal bool exitRequested;
			internal FSharpValueOption<Task> pendingOperation;
			internal string resultMessage;
			internal bool resultMessageIsError;
			/// <summary>
			/// Set once a milestone scan has produced a sorted list. SelectIdFromTable does nothing
			/// while this is ValueNone.
			/// </summary>
			internal FSharpValueOption<ActivityStringsSortedList> sortedActivityStringsList;
			internal FSharpValueOption<ISuperSearchBoxProvider> milestonesTableSearchProvider;
			/// <summary>
			/// Maps each scanned path to the encoding it was read with. It is rebuilt only when
			/// updateStep2MilestonesTable receives encodings.
			/// </summary>
			internal Dictionary<string, Encoding> fileEncodings;
			/// <summary>
			/// Forwards subscriptions to the F# delegate event, so handlers attach to
			/// closeRequestedEvent's published event.
			/// </summary>
			public event System.Action<bool> CloseRequested
			{
				add
				{
					this.closeRequestedEvent.Publish.AddHandler(value);
				}
				remove
				{
					this.closeRequestedEvent.Publish.RemoveHandler(value);
				}
			}
			event
			PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
			{
				add
				{
					this.ev.Publish.AddHandler(value);
				}
				remove
				{
					this.ev.Publish.RemoveHandler(value);
				}
			}
			public void Cancel() => this.cancellationManager.TryCancelCurrentSession();
			internal void searchMilestonesTable(ActivityStringsSortedList sortedList, List<int> output, string searchText)
			{
				sortedList.Search(searchText, output);
			}
			/// <summary>
			/// While busy, records the close request, cancels the running session and returns false
			/// so the window stays open for now. When idle, returns true and changes nothing.
			/// </summary>
			public bool TryClose()
			{
				if (this.isBusy)
				{
					this.overallCloseRequested = true;
					this.Cancel();
					return false;
				}
				else
				{
					return true;
				}
			}
			/// <summary>
			/// Same as TryClose, but records the request in exitRequested.
			/// </summary>
			public bool TryExit()
			{
				if (this.isBusy)
				{
					this.exitRequested = true;
					this.Cancel();
					return false;
				}
				else
				{
					return true;
				}
			}
			/// <summary>
			/// Adds the typed ID only if it is not blank and not already listed. The text box is
			/// cleared in every case, including when the ID is a duplicate.
			/// </summary>
			public void EnterId()
			{
				if (!string.IsNullOrWhiteSpace(this.enteredActivityId) && !this.selectedActivityIds.Contains(this.enteredActivityId))
				{
					this.selectedActivityIds.Add(this.enteredActivityId);
				}
				this.updateEnteredActivityId("");
			}
			/// <summary>
			/// Removes the selected ID and keeps a valid selection. For [a,b,c] with index 2, c is
			/// removed, 2 is no longer below the count of 2, so the selection moves to 1. With
			/// index 1 it stays at 1, now pointing at c. A negative index removes nothing.
			/// </summary>
			public void RemoveId()
			{
				int index = this.selectedActivityIdIndex;
				if (index >= 0)
				{
					this.selectedActivityIds.RemoveAt(index);
				}
				if (index < this.selectedActivityIds.Count)
				{
					this.updateSelectedActivityIdIndex(index);
				}
				else if (this.selectedActivityIds.Count > 0)
				{
					this.updateSelectedActivityIdIndex(index - 1);
				}
			}
			public void RemoveAllIds()
			{
				this.selectedActivityIds.Clear();
			}
			/// <summary>
			/// Maps the table's selected row ID to an activity ID string through the sorted list,
			/// then applies the same blank and duplicate checks as EnterId.
			/// </summary>
			public void SelectIdFromTable()
			{
				if (this.sortedActivityStringsList.IsSome)
				{
					int? selectedId = this.milestoneTableController.Rows.SelectedId;
					if (selectedId.HasValue)
					{
						string activityId = this.sortedActivityStringsList.Value.AllocateActivityId(this.milestoneTableController.Rows.SelectedId.Value);
						if (!string.IsNullOrWhiteSpace(activityId) && !this.selectedActivityIds.Contains(activityId))
						{
							this.selectedActivityIds.Add(activityId);
						}
					}
				}
			}
			public string ProceedButtonText
			{
				get =>
				this.currentStep switch
				{
					3 => "Create Catalog",
					_ => "Go to Step 3"
				};
			}
			/// <summary>
			/// Step 3 can always proceed. Earlier steps need both the .xer folder and the export
			/// path to be non-empty.
			/// </summary>
			public bool CanProceed
			{
				get =>
				this.currentStep switch
				{
					3 => true,
					_ =>
					!(string.IsNullOrEmpty(this.XerDirectory) || string.IsNullOrEmpty(this.ExportPath)),
				};
			}
			/// <summary>
			/// CanProceed depends on this path, so both notifications fire. The step reset runs
			/// only when the value actually changes.
			/// </summary>
			public string XerDirectory
			{
				get => this.xerDirectory;
				set
				{
					if (value != this.xerDirectory)
					{
						this.xerDirectory = value;
						this.ev.Trigger(this, new PropertyChangedEventArgs("XerDirectory"));
						this.ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
						this.onXerDirectoryChanged();
					}
				}
			}
			public BrowseXerDirCommand BrowseXerDirectoryCommand => this.browseXerDirCommand;
			public bool IncludeSubDirectories
			{
				get => this.includeSubDirectories;
				set
				{
					if (value != this.includeSubDirectories)
					{
						this.includeSubDirectories = value;
						this.ev.Trigger(this, new PropertyChangedEventArgs("IncludeSubDirectories"));
					}
				}
			}
			/// <summary>
			/// Once the folder changes after step 2, the scanned table and export target no longer
			/// match it. The wizard drops back to step 2 and clears the message and the export
			/// path.
			/// </summary>
			internal void onXerDirectoryChanged()
			{
				if (this.currentStep > 2)
				{
					this.updateStep(2);
					this.updateSuccessMessage("");
					this.updateExportPath("");
				}
			}
			/// <summary>
			/// Assigning the current value again raises no notification.
			/// </summary>
			public string ExportPath
			{
				get => this.exportPath;
				set
				{
					if (value != this.exportPath)
					{
						this.updateExportPath(value);
					}
				}
			}
			internal void updateExportPath(string newExportPath)
			{
				this.exportPath = newExportPath;
				this.ev.Trigger(this, new PropertyChangedEventArgs("ExportPath"));
				this.ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
			}
			public bool AutoOpen
			{
				get => this.autoOpen;
				set => this.updateAutoOpen(value);
			}
			/// <summary>
			/// Unlike the other setters, this raises AutoOpen even when the value is unchanged.
			/// </summary>
			internal void updateAutoOpen(bool newAutoOpen)
			{
				this.autoOpen = newAutoOpen;
				this.ev.Trigger(this, new PropertyChangedEventArgs("AutoOpen"));
			}
			public BrowseExportPathCommand BrowseExportPathCommand => this.browseExportPathCommand;
			public bool IsStep3Visible => this.currentStep >= 3;

			public string EnteredActivityId
			{
				get => this.enteredActivityId; set
				{
					if (value != this.enteredActivityId)
					{
						this.updateEnteredActivityId(value);
					}
				}
			}
			/// <summary>
			/// Also called directly by EnterId to clear the box, which bypasses the equality check
			/// in the setter.
			/// </summary>
			internal void updateEnteredActivityId(string newEnteredActivityId)
			{
				this.enteredActivityId = newEnteredActivityId;
				this.ev.Trigger(this, new PropertyChangedEventArgs("EnteredActivityId"));
			}
			public int SelectedActivityIdIndex
			{
				get => this.selectedActivityIdIndex; set
				{
					if (value != this.selectedActivityIdIndex)
					{
						this.updateSelectedActivityIdIndex(value);
					}
				}
			}
			internal void updateSelectedActivityIdIndex(int newSelectedActivityIdIndex)
			{
				this.selectedActivityIdIndex = newSelectedActivityIdIndex;
				this.ev.Trigger(this, new PropertyChangedEventArgs("SelectedActivityIdIndex"));
			}
			internal void updateMilestonesTableSearchProvider(FSharpValueOption<ISuperSearchBoxProvider> newMilestonesTableSearchProvider)
			{
				this.milestonesTableSearchProvider = newMilestonesTableSearchProvider;
				this.ev.Trigger(this, new PropertyChangedEventArgs("MilestonesTableSearchProvider"));
			}
			public int PercentComplete { get => this.percentComplete; set => this.updatePercentComplete(value); }
			internal void updatePercentComplete(int newPercentComplete)
			{
				this.percentComplete = newPercentComplete;
				this.ev.Trigger(this, new PropertyChangedEventArgs("PercentComplete"));
			}
			public bool IsBusy { get => this.isBusy; set => this.updateIsBusy(value); }
			public string ResultMessage
			{
				get => this.resultMessage;
				set => this.updateResultMessage(value);
			}
			internal void updateResultMessage(string newResultMessage)
			{
				this.resultMessage = newResultMessage;
				this.ev.Trigger(this, new PropertyChangedEventArgs("ResultMessage"));
			}
			public bool ResultMessageIsError { get => this.resultMessageIsError; set => this.updateResultMessageIsError(value); }
			internal void updateResultMessageIsError(bool newResultMessageIsError)
			{
				this.resultMessageIsError = newResultMessageIsError;
				this.ev.Trigger(this, new PropertyChangedEventArgs("ResultMessageIsError"));
			}
			/// <summary>
			/// The error flag is set before the text, so a view reacting to the message already
			/// sees the right flag.
			/// </summary>
			internal void updateErrorMessage(string msg)
			{
				this.updateResultMessageIsError(true);
				this.updateResultMessage(msg);
			}
			internal void updateSuccessMessage(string msg)
			{
				this.updateResultMessageIsError(false);
				this.updateResultMessage(msg);
			}
			/// <summary>
			/// Rebuilds the milestones table from a fresh sorted list. A new search provider is
			/// created over that list with one buffer reused for every search. Columns and rows are
			/// cleared before the new data source is attached. One row is added per entry of
			/// OrderedIndices, in that order. The third header shows the project total, for example
			/// "(of 1,234)" for 1234 with N0 formatting, joined by a non-breaking space so it does
			/// not wrap there.
			/// </summary>
			internal void updateStep2MilestonesTable(int numProjects, ActivityStringsSortedList sortedStringsList, FSharpValueOption<List<(string path, Encoding encoding)>> encodings)
			{
				this.sortedActivityStringsList = FSharpValueOption<ActivityStringsSortedList>.NewValueSome(sortedStringsList);
				List<int> buffer = new List<int>();
				this.updateMilestonesTableSearchProvider(FSharpValueOption<ISuperSearchBoxProvider>.NewValueSome(new MilestonesSearchProvider(this, sortedStringsList,
				buffer)));
				this.MilestoneTableController.ClearColumns();
				this.MilestoneTableController.Rows.Clear();
				this.MilestoneTableController.DataSource = new
				MilestoneTableDataSource(sortedStringsList);
				this.MilestoneTableController.AddColumns([new(0, "ID", null, null, 0, 150), new(1,
				"Name", null, null, 0, 478), new(2, $"# Projects{Environment.NewLine}(of{"\u00a0"}{numProjects.ToString("N0")})",
				null, null, 1, 92)]);
				this.MilestoneTableController.Rows.AddRange(sortedStringsList.OrderedIndices.Select(idx => new
				SuperListBoxItem(idx, "",
				null, 0, true, false, false, false, false)));
				// When no encodings are passed, the earlier path-to-encoding map is left as it
				// was.
				if (encodings.IsSome)
				{
					this.fileEncodings.Clear();
					foreach ((string path, Encoding encoding)in encodings.Value)
					{
						this.fileEncodings.Add(path, encoding);
					}
				}
			}
			/// <summary>
			/// Finds the .xer files and parses milestone strings from all of them in parallel, then
			/// merges the worker sets and sums the project counts. Returns the sorted list, the
			/// project total and every file's encoding. An empty folder is an error here.
			/// </summary>
			internal (ActivityStringsSortedList, int, List<(string path, Encoding encoding)>) scanMilestones(CancellationToken token, IProgress<int> progress)
			{
				string[] files = findXerFiles(this.xerDirectory, this.includeSubDirectories);
				if (files.Length == 0)
				{
					throw new ErrorMessageException("The folder selected in Step 1 does not contain any .xer files.");
				}
				double totalFiles = files.Length;
				FSharpRef<int> filesProcessed = new FSharpRef<int>(0);
				var results = new (string, FSharpResult<int, ParseFileCatalogError>)[files.Length];
				var stringsSets = new ConcurrentStack<ActivityStringsSet>();
				var fileEncodingsStack = new ConcurrentStack<List<(string path, Encoding encoding)>>();
				OrderablePartitioner<Tuple<int, int>> partitioner = Partitioner.Create(0, files.Length);
				ParallelOptions options = new ParallelOptions();
				options.CancellationToken = token;
				// Leaves one core free. With 8 processors, 7 workers run; with 1 processor, the
				// Math.Max floor still allows 1.
				options.MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1);
				// The init, body and finally delegates carry the per-worker state. No worker
				// touches another's set while the loop runs.
				Parallel.ForEach(partitioner, options,
					() => popOrCreateMilestoneState(stringsSets, fileEncodingsStack),
					(range, loopState, index, state) => parseMilestoneStringsRange(this, token, progress, files, totalFiles, results, filesProcessed, range.Item1, range.Item2, state),
					state => pushMilestoneState(stringsSets, fileEncodingsStack, state));
				// Stops before the merge if cancellation arrived after the parallel loop returned.
				token.ThrowIfCancellationRequested();
				ActivityStringsSet allStrings;
				// The first set absorbs all the others. Clearing each array slot after merging
				// drops that reference to the merged set.
				if (stringsSets.Count == 0)
				{
					allStrings = new ActivityStringsSet();
				}
				else
				{
					ActivityStringsSet[] sets = stringsSets.ToArray();
					allStrings = sets[0];
					for (int i = 1; i < sets.Length; i++)
					{
						allStrings.AddRange(sets[i]);
						sets[i] = null;
					}
				}
				List<(string path, Encoding encoding)> allEncodings;
				if (fileEncodingsStack.Count == 0)
				{
					allEncodings = new List<(string path, Encoding encoding)>();
				}
				else
				{
					// The merged encoding list follows the stack's pop order, not the file order.
					List<(string path, Encoding encoding)>[] lists = fileEncodingsStack.ToArray();
					allEncodings = lists[0];
					for (int i = 1; i < lists.Length; i++)
					{
						allEncodings.AddRange(lists[i]);
					}
				}
				int numProjects = 0;
				foreach ((string, FSharpResult<int, ParseFileCatalogError>) entry in results)
				{
					// Files that failed to parse add 0. checked makes an overflowing total throw
					// OverflowException instead of wrapping.
					numProjects = checked(numProjects + (entry.Item2.IsOk ? entry.Item2.ResultValue : 0));
				}
				token.ThrowIfCancellationRequested();
				// Fixed percentages are reported around the sort, which runs after all files are
				// parsed.
				progress.Report(90);
				ActivityStringsSortedList sortedList = allStrings.BuildSortedList(token);
				progress.Report(99);
				return (sortedList, numProjects, allEncodings);
			}
			/// <summary>
			/// Parses every .xer file against the selected IDs and exports the results to a
			/// workbook at exportPath. Returns the sorted strings and the total project count. The
			/// folder, path and options come from the parameters, not the view model fields. The
			/// view model itself only supplies the encoding index to the workers.
			/// </summary>
			internal (ActivityStringsSortedList, int) createCatalog(CancellationToken token, IProgress<int> progress, bool includeSubDirectories, string exportPath, string[] selectedActivityIds, string xerDirectory, string xerDirectoryDirectory)
			{
				string[] files = findXerFiles(xerDirectory, includeSubDirectories);
				double totalFiles = files.Length;
				FSharpRef<int> filesProcessed = new FSharpRef<int>(0);
				var results = new (string, FSharpResult<FileCatalog, ParseFileCatalogError>)[files.Length];
				var stringsSets = new ConcurrentStack<ActivityStringsSet>();
				// An empty folder is not an error here. The parallel step is skipped and an empty
				// set and empty results continue to the export.
				if (files.Length > 0)
				{
					OrderablePartitioner<Tuple<int, int>> partitioner = Partitioner.Create(0, files.Length);
					ParallelOptions options = new ParallelOptions();
					options.CancellationToken = token;
					options.MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1);
					Parallel.ForEach(partitioner, options,
						() => popOrCreateCatalogState(selectedActivityIds, stringsSets),
						(range, loopState, index, state) => parseFileCatalogRange(this, token, progress, files, totalFiles, results, filesProcessed, range.Item1, range.Item2, state),
						state => stringsSets.Push(state.Item2));
				}
				token.ThrowIfCancellationRequested();
				ActivityStringsSet allStrings;
				if (stringsSets.Count == 0)
				{
					allStrings = new ActivityStringsSet();
				}
				else
				{
					ActivityStringsSet[] sets = stringsSets.ToArray();
					allStrings = sets[0];
					for (int i = 1; i < sets.Length; i++)
					{
						allStrings.AddRange(sets[i]);
						sets[i] = null;
					}
				}
				int numProjects = 0;
				foreach ((string, FSharpResult<FileCatalog, ParseFileCatalogError>) entry in results)
				{
					// Adds the number of projects in each parsed file's catalog. Failed files add
					// 0.
					numProjects = checked(numProjects + (entry.Item2.IsOk ? entry.Item2.ResultValue.projects.Length : 0));
				}
				token.ThrowIfCancellationRequested();
				progress.Report(80);
				ActivityStringsSortedList sortedList = allStrings.BuildSortedList(token);
				progress.Report(90);
				bool anyInSubDirectory = false;
				string[] fileNames = new string[results.Length];
				for (int i = 0; i < fileNames.Length; i++)
				{
					string path = results[i].Item1;
					try
					{
						string name = System.IO.Path.GetFileNameWithoutExtension(path);
						// Subtracting the name and 5 characters (the separator plus ".xer") from
						// the path leaves the parent folder's length. For the folder "C:\x", the
						// file "C:\x\a.xer" gives 10-1-5=4, which is not greater than 4.
						// "C:\x\s\a.xer" gives 6, so that file counts as inside a subfolder.
						anyInSubDirectory = anyInSubDirectory || path.Length - name.Length - 5 > xerDirectory.Length;
						fileNames[i] = name;
					}
					catch (Exception)
					{
						// If the name cannot be extracted, the full path is used as the label and
						// the file is treated as inside a subfolder.
						anyInSubDirectory = true;
						fileNames[i] = path;
					}
				}
				XerCatalog.exportCatalogWorkbook<ParseFileCatalogError>(token, anyInSubDirectory, false, fileNames, xerDirectoryDirectory, selectedActivityIds, results, exportPath);
				progress.Report(99);
				return (sortedList, numProjects);
			}
		}

		/// <summary>
		/// Carries a user-facing message in data0. It serializes that value under the key "Data0@"
		/// and compares equal to another instance with the same message.
		/// </summary>
		[Serializable]
		internal class ErrorMessageException : System.Exception, System.Collections.IStructuralEquatable
		{
			internal string data0;
			internal ErrorMessageException(string data0) : base()
			{
				this.data0 = data0;
			}
			internal ErrorMessageException() : base()
			{
			}
			[System.Diagnostics.DebuggerNonUserCodeAttribute()]
			protected ErrorMessageException
			(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context
			) : base(info, context)
			{
				this.data0 =
				((string)(info.GetValue("Data0@", typeof(string))));
			}
			[System.Security.SecurityCritical]
			[System.Diagnostics.DebuggerNonUserCodeAttribute()]
			public override void GetObjectData
			(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context
			)
			{
				base.GetObjectData(info, context);
				info.AddValue("Data0@", this.data0);
			}

			internal string Data0 { get => this.data0; }
			/// <summary>
			/// The message is the F# "%+A" rendering of the whole exception, not data0 on its own.
			/// </summary>
			public override string Message => ExtraTopLevelOperators.PrintFormatToString(
				new PrintfFormat<FSharpFunc<ErrorMessageException, string>, Unit, string, string, ErrorMessageException>("%+A")).Invoke(this);
			public int GetHashCode(System.Collections.IEqualityComparer comp)
			{
				int hash = 0;
				string data = this.Data0;
				// hash starts at 0, so both shift terms are 0 and the result is -1640531527 plus
				// the string's hash, or plus 0 for null. The comparer argument is not used.
				hash = -1640531527 + ((data == null ? 0 : data.GetHashCode()) + ((hash << 6) + (hash >> 2)));
				return hash;
			}
			public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			internal bool Equals(System.Exception obj, System.Collections.IEqualityComparer comp) => obj is ErrorMessageException objTyped
				&& string.Equals(this.Data0, objTyped.Data0);
			/// <summary>
			/// Only exceptions can be equal. Any other object returns false before data0 is
			/// compared.
			/// </summary>
			public bool Equals(object obj, System.Collections.IEqualityComparer comp) => obj is System.Exception objTyped
				? this.Equals(objTyped, comp) : false;
			internal bool Equals(System.Exception obj) => obj is ErrorMessageException objTyped
				&& string.Equals(this.Data0, objTyped.Data0);
			public override bool Equals(object obj) => obj is System.Exception objTyped
				? this.Equals(objTyped) : false;
		}

		/// <summary>
		/// Answers search-box queries by filling the shared buffer with matching item indices from
		/// the sorted list.
		/// </summary>
		internal sealed class MilestonesSearchProvider : ISuperSearchBoxProvider
		{
			public ExportXerCatalogVM vm;
			public ActivityStringsSortedList sortedStringsList;
			public List<int> idBuffer;
			public MilestonesSearchProvider(ExportXerCatalogVM vm, ActivityStringsSortedList sortedStringsList, List<int> idBuffer)
			{
				this.vm = vm;
				this.sortedStringsList = sortedStringsList;
				this.idBuffer = idBuffer;
			}
			ValueTask<(IEnumerable<int> OrderedItemIds, int Count,
			SuperSearchProvidedHandleTypes handleTypes, string lastSearchText, TId operationId)> ISuperSearchBoxProvider.GetFilteredInHandles<TId>(string
			searchText, TId operationId)
			{
				// The buffer is cleared and refilled, and that same list is what gets returned, so
				// a result set is valid only until the next search.
				this.idBuffer.Clear();
				this.vm.searchMilestonesTable(this.sortedStringsList, this.idBuffer, searchText);
				return System.Threading.Tasks.ValueTask.FromResult(((IEnumerable<int>)this.idBuffer, this.idBuffer.Count, SuperSearchProvidedHandleTypes.EnumeratedItemIndices, searchText, operationId));
			}
		}

		public partial class BrowseXerDirCommand : System.Windows.Input.ICommand
		{
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;
		}
		public partial class ProceedCommand : System.Windows.Input.ICommand
		{
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;
		}
		public partial class BrowseExportPathCommand : System.Windows.Input.ICommand
		{
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;

			/// <summary>
			/// Opens a save dialog for the .xlsx export path, starting in the current path's folder
			/// when that folder exists.
			/// </summary>
			void System.Windows.Input.ICommand.Execute(object param)
			{
				FSharpValueOption<string> initialDirectory;
				// Any exception from checking the current path only means the dialog opens without
				// an initial folder.
				try
				{
					if ((this.vm.ExportPath != null) && (this.vm.ExportPath.Length != 0) && System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(this.vm.ExportPath)))
					{
						initialDirectory = FSharpValueOption<string>.NewValueSome(System.IO.Path.GetDirectoryName(this.vm.ExportPath));
					}
					else
					{
						initialDirectory = FSharpValueOption<string>.ValueNone;
					}
				}
				catch (System.Exception)
				{
					initialDirectory = FSharpValueOption<string>.ValueNone;
				}
				Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
				saveFileDialog.DefaultExt = ".xlsx";
				saveFileDialog.Filter = "Excel Workbook|*.xlsx";
				// Choosing an existing workbook does not prompt for overwrite.
				saveFileDialog.OverwritePrompt = false;
				if (initialDirectory.IsSome)
				{
					saveFileDialog.InitialDirectory = initialDirectory.Value;
				}
				bool? result = saveFileDialog.ShowDialog();
				if ((result == true) && (saveFileDialog.FileNames.Length > 0))
				{
					// Assigned through the property, so notifications fire only if the chosen path
					// differs from the current one.
					this.vm.ExportPath = saveFileDialog.FileNames[0];
				}
			}
		}
		public partial class CancelCommand : System.Windows.Input.ICommand
		{
			/// <summary>
			/// View model the cancel command acts on, alongside the event raised to requery its
			/// state.
			/// </summary>
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;
		}
		public partial class EnterIdCommand : System.Windows.Input.ICommand
		{
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;
		}
		public partial class RemoveIdCommand : System.Windows.Input.ICommand
		{
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;
		}
		public partial class RemoveAllIdsCommand : System.Windows.Input.ICommand
		{
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;
		}
		public partial class SelectIdFromTableCommand : System.Windows.Input.ICommand
		{
			internal XerCatalog.ExportXerCatalogVM vm;
			internal Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs> ev;
		}
	}
}
