/*
 * Drives a translation editor for one selected segment at a time. SetSegment stores a
 * ControllerState, cancels any running request, then machine-translates the segment if it has no
 * translation yet, or realigns it if it lacks alignment scores. Target edits arrive through
 * OnTargetTextChanged, which updates the segment and realigns after a quiet period, while
 * OnTranslate and the suggestion methods send further translate requests. One translate or align
 * request is tracked at a time through translateOrAlignAbort and translateOrAlignTask, and each
 * new one first cancels and awaits the previous one. Results are dropped when the selected segment
 * has changed in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IPTranslator.Client.UI.ViewModels;
using IPTranslator.Client.UI.Views;
using IPTranslator.Contracts;
using IPTranslator.Contracts.Actions;
using NLP.Common.Dictionaries;
using NLP.Common.Models;
using NLP.Common.Utils;
using Serilog;
using Job = IPTranslator.Contracts.Job;
using Align = IPTranslator.Contracts.Actions.Align;
using Capture = IPTranslator.Contracts.Actions.Capture;
using Translate = IPTranslator.Contracts.Actions.Translate;

namespace IPTranslator.Client.UI.Controllers;

internal class TranslatorController
{
	public event EventHandler? ViewModelUpdated;

	/// <summary>
	/// Caps a whole translate or align request; when it expires, the request ends in a
	/// TimeoutException, whereas a plain cancel ends silently.
	/// </summary>
	private TimeSpan translateOrAlignTimeout = TimeSpan.FromSeconds(60);
	private TimeSpan glossaryTimeout = TimeSpan.FromSeconds(15);
	/// <summary>
	/// Glossary suggestions scoring below this are dropped; the comparison is &gt;=, so a score of
	/// exactly -3 is kept.
	/// </summary>
	private double glossaryThreshold = -3;
	private TimeSpan wordTimeout = TimeSpan.FromSeconds(15);
	private double wordThreshold = -3;
	/// <summary>
	/// OnTargetTextChanged waits this long after an edit and realigns only if no newer edit arrived
	/// during the wait.
	/// </summary>
	private TimeSpan targetChangeDelay = TimeSpan.FromSeconds(2.5);

	/// <summary>
	/// Cancellation source for the request in flight; it is cleared to null once the request
	/// finishes or is aborted.
	/// </summary>
	private CancellationTokenSource? translateOrAlignAbort;
	private Task? translateOrAlignTask;

	/// <summary>
	/// Acts as a version stamp for the target text. Align snapshots it and discards a response if
	/// it changed, and OnTargetTextChanged compares it after its delay.
	/// </summary>
	private DateTime targetChangeLast;

	public TranslatorView View { get; }
	public TranslatorViewModel ViewModel { get; }
	public ITranslatorClientFactory ClientFactory { get; }
	public TranslatorOptions Options { get; }
	public ILogger Logger { get; }

	/// <summary>
	/// Null when no segment is selected; most methods return early in that case.
	/// </summary>
	public ControllerState? State { get; private set; }

	public TranslatorController(TranslatorView view, ITranslatorClientFactory clientFactory,
		TranslatorOptions options, ILogger? logger)
	{
		View = view;
		ViewModel = new TranslatorViewModel();
		ClientFactory = clientFactory;
		Options = options;
		// Falls back to the static Serilog logger when none is passed.
		Logger = logger ?? Log.Logger ?? new LoggerConfiguration().CreateLogger();
	}

	public async Task SetSegment(DocumentRef documentRef,
		Segment segment, ModelInfo model, SegmentContext? context,
		IReadOnlyList<DictionaryEntry>? dictionary = null, bool forceTranslate = false)
	{
		try
		{
			// Selecting the already selected segment is a no-op, which keeps unsaved edits and
			// avoids a second request; when both sides are null, null == null also returns here.
			if (State?.Segment?.SegId == segment?.SegId)
				return;

			// The busy flag is set before awaiting the abort, so the view stays busy while the
			// previous request is cancelled and awaited.
			ViewModel.IsTranslating = true;
			await AbortTranslateOrAlign();

			// A null segment clears the state; UpdateViewModel then blanks the segment and
			// disables the view.
			if (segment is null)
			{
				ViewModel.IsTranslating = false;
				State = null;
				UpdateViewModel("null");
				return;
			}

			State = new ControllerState
			{
				DocumentRef = documentRef,
				Segment = segment,
				Model = model,
				Context = context,
				Dictionary = dictionary,
				HasChanges = false
			};

			targetChangeLast = DateTime.Now;
			ViewModel.SourceLanguage = model.SourceLanguage?.ToUpper();
			ViewModel.TargetLanguage = model.TargetLanguage?.ToUpper();
			UpdateViewModel("before translate/align");

			// A forced request or Stage.None leads to a translation; otherwise, empty or missing
			// alignment scores lead to an alignment; otherwise nothing is sent. Example: a segment
			// at Stage.Machine with no scores is realigned, not retranslated.
			if (forceTranslate || !State.HasTranslation)
				await Translate();
			else if (!State.HasAlignment)
				await Align();

			ViewModel.IsTranslating = false;
			await View.RestoreFocus();
		}
		catch (Exception ex)
		{
			// OnError gets a null caption, so the error is logged only once, here.
			Logger.Error(ex, "Failed to set segment {@SegId}.", segment?.SegId);
			ViewModel.IsTranslating = false;
			OnError(ex, null);
		}
	}

	/// <summary>
	/// Only the selected segment's dictionary is replaced; calls for any other segId are ignored.
	/// </summary>
	public void SetSegmentDictionary(string segId, IReadOnlyList<DictionaryEntry>? dictionary)
	{
		try
		{
			if (State?.Segment == null)
				return;

			if (State.Segment.SegId != segId)
				return;

			State.Dictionary = dictionary;
			UpdateViewModel("set segment dictionary");
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Failed to set dictionary for segment {@SegId}.", segId);
			OnError(ex, null);
		}
	}

	/// <summary>
	/// Requires a selected segment, because State is dereferenced with !. It marks changes in both
	/// the state and the view model but sends no request.
	/// </summary>
	public void SetSourceAsTranslation(Stage stage)
	{
		State!.Segment = GetSegment().SetSourceAsTranslation(stage);
		State.HasChanges = true;
		ViewModel.HasChanges = true;
		UpdateViewModel("set source as translation");
	}

	/// <summary>
	/// Keeps the target text before the word boundary preceding fromTextPosition, adds append, and
	/// lets the engine continue from that prefix. For example, if the boundary found is 6, "Hello
	/// world" becomes "Hello ". A null or zero position, or one past the text length, leaves the
	/// prefix empty.
	/// </summary>
	private async Task Translate(int? fromTextPosition = null, string? append = null)
	{
		if (State == null)
			return;
		await AbortTranslateOrAlign();
		targetChangeLast = DateTime.Now;

		var target = "";
		// When TargetText is null, the length comparison is false, so the prefix stays empty.
		if (fromTextPosition is > 0 and var p && (p <= State.Segment.TargetText?.Length))
		{
			var from = TextUtils.MoveToPreviousBoundary(State.Segment.TargetText!, fromTextPosition.Value);
			target = State.Segment.TargetText!.Remove(from);
		}

		if (append != null)
			target += append;

		ViewModel.Error = null;
		var source = State.GetSource();
		var targetWithContext = State.GetTarget(true, target);
		var job = State.GetJob(target);
		var dict = State.GetDictionary();
		var segId = State.Segment.SegId;

		// simulate MT engine delay
		await Task.Delay(TimeSpan.FromMilliseconds(25));
		var client = ClientFactory.Create();
		// AbortTranslateOrAlign cancels this source, while timeoutToken fires only after
		// translateOrAlignTimeout, so the inner method can tell the two apart.
		translateOrAlignAbort = new CancellationTokenSource()
			.WithTimeout(translateOrAlignTimeout, out var timeoutToken);

		// perform translation in background
		translateOrAlignTask = Translate(source, targetWithContext, job, dict, segId, client, timeoutToken);

		// wait for result
		await translateOrAlignTask;
		translateOrAlignAbort = null;
	}

	/// <summary>
	/// Builds a single-best (TopK 1), word-unit request from State and Options. The result is
	/// applied only if the same segment is still selected, and the finally block refreshes the view
	/// model on every path.
	/// </summary>
	private async Task Translate(string source, string target, Job job, IReadOnlyList<DictionaryEntry> dict, string segId, ITranslatorClient client, CancellationToken timeoutToken)
	{
		var request = new Translate.Request
		{
			DocumentRef = State!.DocumentRef,
			Source = source,
			Target = target,
			Job = job,
			Model = State.Model?.Name,
			SourceLanguage = State.Model?.SourceLanguage,
			TargetLanguage = State.Model?.TargetLanguage,
			Options = new TranslateOptions
			{
				Dictionary = dict.ToList(),
				CompletionUnit = CompletionUnit.Word,
				TopK = 1,
				BeamWidth = Options.BeamWidth,
				BackTranslationLambda = Options.BackTranslationLambda,
				ContrastiveAlpha = Options.ContrastiveAlpha,
				DecoderOptions = Options.GetOptions(State.Model?.TargetLanguage).ToList()
			}
		};
		try
		{
			// The token is read from the field, so cancelling translateOrAlignAbort cancels this
			// call.
			var response = await client.Translate(request, translateOrAlignAbort!.Token);

			// check if result belongs to selected segment
			if (segId != State.Segment?.SegId)
				return;

			// check if controller is idle now
			if (State == null)
				return;

			// Only the first translation is used; missing or empty text leaves the segment
			// unchanged.
			var translation = response.Translations.FirstOrDefault();
			if (translation?.TargetText is null || string.IsNullOrEmpty(translation.TargetText))
				return;

			State.Segment = State.Segment!.UpdateTranslation(translation!.TargetText!, translation.SourceRanges.Cast<TextRange>().ToList(),
				translation.TargetRanges.Cast<TextRange>().ToList(), translation.QuantizedAlignmentScore.ToArray(), Stage.Machine);
		}
		catch (OperationCanceledException)
		{
			// An abort ends quietly; only an expired timeout reaches the caller, as a
			// TimeoutException.
			if (!timeoutToken.IsCancellationRequested)
				return;
			throw new TimeoutException("The operation timed out. Please, try again.");
		}
		finally
		{
			// Also runs after a discard or a failure. If State became null meanwhile,
			// UpdateViewModel disables the view instead.
			UpdateViewModel(request);
		}
	}

	private async Task Align()
	{
		if (State == null)
			return;
		await AbortTranslateOrAlign();
		// A blank target has nothing to align; any previous request has already been aborted by
		// this point.
		if (string.IsNullOrWhiteSpace(State.Segment.TargetText))
			return;
		ViewModel.Error = null;
		var source = State.GetSource(Options.AlignWithContext);
		var target = State.GetTarget(Options.AlignWithContext);
		var dict = State.GetDictionary();
		var segId = State.Segment.SegId;
		// Snapshot of the edit stamp, compared when the response arrives.
		var targetChangeTime = targetChangeLast;

		// simulate MT engine delay to allow accumulation of intraword changes
		await Task.Delay(TimeSpan.FromMilliseconds(25));
		var client = ClientFactory.Create();
		translateOrAlignAbort = new CancellationTokenSource().WithTimeout(translateOrAlignTimeout, out var timeoutToken);

		// perform alignment in background
		translateOrAlignTask = Align(source, target, dict, segId, targetChangeTime, client, timeoutToken);

		// wait for result
		await translateOrAlignTask;
		translateOrAlignAbort = null;
	}

	private async Task Align(string source, string target, IReadOnlyList<DictionaryEntry> dict, string segId, DateTime targetChangeLast, ITranslatorClient client, CancellationToken timeoutToken)
	{
		var request = new Align.Request
		{
			DocumentRef = State!.DocumentRef,
			Source = source,
			Target = target,
			Model = State.Model?.Name,
			SourceLanguage = State.Model?.SourceLanguage,
			TargetLanguage = State.Model?.TargetLanguage,
			Options = new AlignOptions
			{
				Dictionary = dict.ToList()
			}
		};
		try
		{
			var response = await client.Align(request, translateOrAlignAbort!.Token);

			// check if result belongs to selected segment,
			// also discard delayed alignment results arriving out of order
			if (segId != State.Segment?.SegId || targetChangeLast != this.targetChangeLast)
				return;

			// check if controller is idle now
			if (State == null)
				return;

			var alignment = response.Alignment;
			if (alignment == null)
				return;

			// Stage is passed as null here, unlike Translate, which passes Stage.Machine.
			State.Segment = State.Segment!.UpdateTranslation(alignment.TargetText!, alignment.SourceRanges.Cast<TextRange>().ToList(),
				alignment.TargetRanges.Cast<TextRange>().ToList(), alignment.QuantizedAlignmentScore.ToArray(), null);
		}
		catch (OperationCanceledException)
		{
			if (!timeoutToken.IsCancellationRequested)
				return;
			throw new TimeoutException("The operation timed out. Please, try again.");
		}
		finally
		{
			UpdateViewModel(request);
		}
	}

	/// <summary>
	/// Any exception from the task is swallowed here; the method that started the task receives it
	/// through its own await.
	/// </summary>
	public async Task WaitForTranslateOrAlign()
	{
		try
		{
			if (translateOrAlignTask is not null)
			{
				await translateOrAlignTask;
				translateOrAlignTask = null;
			}
		}
		catch (Exception) { }
	}

	/// <summary>
	/// Cancels, then waits, so on return the previous request has finished, including its finally
	/// block. Nothing is thrown to the caller.
	/// </summary>
	public async Task AbortTranslateOrAlign()
	{
		try
		{
			translateOrAlignAbort?.Cancel();
			translateOrAlignAbort = null;
			await WaitForTranslateOrAlign();
			translateOrAlignTask = null;
		}
		catch (Exception) { }
	}

	/// <summary>
	/// Fire-and-forget: values are snapshotted on the calling thread, then Task.Run sends a capture
	/// request with a 10-second timeout. Failures are only logged as warnings, and nothing happens
	/// until the segment is past Stage.None.
	/// </summary>
	public void TryCapture()
	{
		try
		{
			if (State == null || !State.HasTranslation)
				return;

			// Only the document Id is kept; the other fields are empty strings and the current
			// time.
			var documentRef = new DocumentRef(State.DocumentRef.Id, "", "", DateTimeOffset.Now);
			var job = State.GetJob();
			var dict = State.GetDictionary();
			var segId = State.Segment.SegId;
			var model = State.Model?.Name;
			var sourceLanguage = State.Model?.SourceLanguage;
			var targetLanguage = State.Model?.TargetLanguage;
			var timeout = TimeSpan.FromSeconds(10);

			Task.Run(async () =>
			{
				try
				{
					var request = new Capture.Request
					{
						DocumentRef = documentRef,
						Job = job,
						Model = model,
						SourceLanguage = sourceLanguage,
						TargetLanguage = targetLanguage,
						Options = new CaptureOptions
						{
							Dictionary = dict.ToList(),
							CompletionUnit = CompletionUnit.Word,
							DecoderOptions = Options.GetOptions(targetLanguage).ToList()
						}
					};
					var client = ClientFactory.Create();
					var cancellation = new CancellationTokenSource(timeout);
					await client.Capture(request, cancellation.Token);
				}
				catch (Exception ex)
				{
					Logger.Warning(ex, "Capture failed.");
				}
			});
		}
		catch (Exception ex)
		{
			Logger.Warning(ex, "Capture failed.");
		}
	}

	/// <summary>
	/// Runs three translate requests in parallel, drops results below glossaryThreshold, groups
	/// them by normalized target text and orders the groups by their best score. Example: "house,"
	/// at -1, "house" at -2 and "home" at -1.5 give ["house", "home"].
	/// </summary>
	private async Task<List<string>?> GetGlossarySuggestions(string source)
	{
		if (State == null)
			return null;
		if (string.IsNullOrWhiteSpace(source))
			return new List<string>();
		var client = ClientFactory.Create();
		// One timeout is shared by all three requests and is disposed on return.
		using var timeoutSource = new CancellationTokenSource(glossaryTimeout);
		var timeoutToken = timeoutSource.Token;
		try
		{
			source = NormalizePhrase(source);
			var task1 = GetGlossarySuggestions(source, SuggestionMode.Isolated, client, timeoutToken);
			var task2 = GetGlossarySuggestions(source, SuggestionMode.Prefixed, client, timeoutToken);
			var task3 = GetGlossarySuggestions(source, SuggestionMode.Suffixed, client, timeoutToken);
			return (await Task.WhenAll(task1, task2, task3))
				.SelectMany(t => t)
				.ToArray()
				.Where(t => t.Score >= glossaryThreshold)
				.ToLookup(t => NormalizePhrase(t.TargetText))
				.OrderByDescending(t => t.Max(s => s.Score))
				.Select(t => t.Key)
				.ToList();
		}
		catch (OperationCanceledException)
		{
			// Only the glossary timeout token is involved here, so any cancellation is reported as
			// a timeout.
			throw new TimeoutException("The operation timed out. Please, try again.");
		}
	}

	/// <summary>
	/// Strips spaces and the listed punctuation from both ends only, so "house," and "house" group
	/// together.
	/// </summary>
	string? NormalizePhrase(string? phrase) => phrase?.Trim(' ', ';', ',', '.', ':');

	/// <summary>
	/// Isolated sends the phrase alone. Prefixed puts the segment source and target before the
	/// phrase, on separate lines. Suffixed puts the phrase before the segment source, with an empty
	/// target.
	/// </summary>
	enum SuggestionMode { Isolated, Prefixed, Suffixed }
	private async Task<List<Translation>> GetGlossarySuggestions(string source, SuggestionMode mode,
		ITranslatorClient client, CancellationToken timeoutToken)
	{
		var request = new Translate.Request
		{
			DocumentRef = State!.DocumentRef,
			Model = State.Model?.Name,
			SourceLanguage = State.Model?.SourceLanguage,
			TargetLanguage = State.Model?.TargetLanguage,
			Options = new TranslateOptions
			{
				Dictionary = new List<DictionaryEntry>(),
				CompletionUnit = CompletionUnit.Word,
				TopK = 10,
				BeamWidth = 10,
				BackTranslationLambda = 0,
				ContrastiveAlpha = 0,
				DecoderOptions = Options.GetOptions(State.Model?.TargetLanguage).ToList()
			}
		};
		if (mode == SuggestionMode.Isolated)
		{
			request.Source = source;
			request.Target = "";
		}
		else if (mode == SuggestionMode.Prefixed && State.HasTranslation)
		{
			request.Source = $"{State.GetSource(false)}\n{source}";
			request.Target = $"{State.GetTarget(false)}\n";
		}
		else if (mode == SuggestionMode.Suffixed)
		{
			request.Source = $"{source}\n{State.GetSource(false)}";
			request.Target = "";
		}
		else
		{
			// Reached by Prefixed when the segment has no translation; it contributes nothing to
			// the merged result.
			return new List<Translation>();
		}

		var response = await client.Translate(request, timeoutToken);
		return response.Translations;
	}

	/// <summary>
	/// Truncates the target at the boundary before textPosition and requests up to 10
	/// character-unit completions. It returns the distinct, right-trimmed continuations scoring at
	/// least wordThreshold. It uses the shared abort source, so another translate or align cancels
	/// it.
	/// </summary>
	private async Task<List<string>?> GetWordSuggestion(int textPosition)
	{
		if (State == null)
			return null;
		await AbortTranslateOrAlign();
		targetChangeLast = DateTime.Now;

		// A null target is treated as empty.
		var from = TextUtils.MoveToPreviousBoundary(State.Segment.TargetText ?? "", textPosition);
		var target = (State.Segment.TargetText ?? "").Remove(from);

		ViewModel.Error = null;
		var source = State.GetSource();
		var targetWithContext = State.GetTarget(true, target);
		var dict = State.GetDictionary();
		var segId = State.Segment.SegId;
		var client = ClientFactory.Create();
		translateOrAlignAbort = new CancellationTokenSource()
			.WithTimeout(wordTimeout, out var timeoutToken);
		try
		{
			var request = new Translate.Request
			{
				DocumentRef = State.DocumentRef,
				Source = source,
				Target = targetWithContext,
				Model = State.Model?.Name,
				SourceLanguage = State.Model?.SourceLanguage,
				TargetLanguage = State.Model?.TargetLanguage,
				Options = new TranslateOptions
				{
					Dictionary = dict.ToList(),
					CompletionUnit = CompletionUnit.Character,
					TopK = 10,
					BeamWidth = 10,
					BackTranslationLambda = Options.BackTranslationLambda,
					ContrastiveAlpha = Options.ContrastiveAlpha,
					DecoderOptions = Options.GetOptions(State.Model?.TargetLanguage).ToList()
				}
			};
			var response = await client.Translate(request, translateOrAlignAbort!.Token);

			// check if result belongs to selected segment
			if (segId != State.Segment?.SegId)
				return null;

			// check if controller is idle now
			if (State == null)
				return null;

			return response.Translations
				.Where(t => t.Score >= wordThreshold)
				.Select(t => t.TargetText!.Substring(t.TargetTextPastIndex).TrimEnd())
				.Distinct()
				.ToList();
		}
		catch (OperationCanceledException)
		{
			// An abort returns null, which OnGetWordSuggestions turns into an empty list.
			if (!timeoutToken.IsCancellationRequested)
				return null;
			throw new TimeoutException("The operation timed out. Please, try again.");
		}
	}


	internal Segment GetSegment()
		=> State!.Segment;

	/// <summary>
	/// Returns false when nothing is selected or the text is unchanged. Otherwise it returns true
	/// after the delay and any realignment.
	/// </summary>
	internal async Task<bool> OnTargetTextChanged(string? text)
	{
		if (State == null)
			return false;
		if (State.Segment.TargetText == text)
			return false;

		State.Segment = State.Segment.UpdateTarget(text);
		State.HasChanges = true;
		ViewModel.HasChanges = true;
		var targetChangeTime = DateTime.Now;
		targetChangeLast = targetChangeTime;

		// delay realignment if more changes are pending
		await Task.Delay(targetChangeDelay);

		// anyway prevent stale alignment in the case user has replaced the whole text or undo-ed back to previous
		if (targetChangeLast == targetChangeTime)
			await Align();

		return true;
	}

	/// <summary>
	/// The busy flag is reset even when Translate throws; the exception still reaches the caller.
	/// </summary>
	internal async Task OnTranslate(int fromTextPosition, string? append = null)
	{
		if (State == null)
			return;
		try
		{
			ViewModel.IsTranslating = true;
			await Translate(fromTextPosition, append);
		}
		finally
		{
			ViewModel.IsTranslating = false;
		}
	}

	internal async Task<List<string>?> OnGetWordSuggestions(int textPosition)
	{
		if (State == null)
			return new List<string>();
		try
		{
			ViewModel.IsTranslating = true;
			// A null result from an abort becomes an empty list.
			return await GetWordSuggestion(textPosition) ?? new List<string>();
		}
		finally
		{
			ViewModel.IsTranslating = false;
		}
	}

	internal async Task<List<string>?> OnGetGlossarySuggestions(string source)
	{
		if (State == null)
			return new List<string>();
		return await GetGlossarySuggestions(source) ?? new List<string>();
	}

	/// <summary>
	/// Any error other than a quota error clears the quota flags, so they reflect only the latest
	/// error.
	/// </summary>
	internal void OnError(Exception ex, string? caption)
	{
		if (caption is not null)
			Logger.Error(ex, "{@Caption} failed", caption);
		ViewModel.Error = ex.Message;
		if (ex is QuotaExceededException qex)
		{
			ViewModel.QuotaExceeded = true;
			ViewModel.QuotaExceededUpgradeUri = qex.UpgradeUri;
		}
		else
		{
			ViewModel.QuotaExceeded = false;
			ViewModel.QuotaExceededUpgradeUri = null;
		}
	}

	/// <summary>
	/// Takes the applied segment as the new unchanged baseline. It requires State and neither calls
	/// UpdateViewModel nor raises ViewModelUpdated.
	/// </summary>
	internal void OnApplied(Segment? segment)
	{
		State!.HasChanges = false;
		State.Segment = segment!;
		ViewModel.HasChanges = false;
		ViewModel.Segment = segment;
	}

	/// <summary>
	/// The debugHint is only stored on the view model. When a model is set, dictionary matches and
	/// misses are recomputed against the current segment on every call.
	/// </summary>
	private void UpdateViewModel(object debugHint)
	{
		if (State == null)
		{
			ViewModel.Segment = null;
			ViewModel.IsEnabled = false;
			return;
		}

		ViewModel.DebugHint = debugHint;

		ViewModel.Segment = State.Segment;

		if (State.Model is not null)
		{
			var matcher = new AlignmentDictionaryMatcher(State.Model.SourceLanguage, State.Model.TargetLanguage);
			var dict = State.GetDictionary();
			var (matches, misses) = matcher.Match(dict, State.Segment);
			ViewModel.DictionaryAlignment = (matches, misses);
		}

		// note: must be the last statement to set IsEnabled
		ViewModel.IsEnabled = true;
		// Raised only on the non-null path, after IsEnabled is set.
		ViewModelUpdated?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Mutable data of the selected segment, shared by all request builders.
	/// </summary>
	public class ControllerState
	{
		public DocumentRef DocumentRef { get; set; } = null!;
		public Segment Segment { get; set; } = null!;
		public ModelInfo? Model { get; set; }
		public SegmentContext? Context { get; set; }
		public IReadOnlyList<DictionaryEntry>? Dictionary { get; set; }
		public bool HasChanges { get; set; }
		/// <summary>
		/// True for any stage above None.
		/// </summary>
		public bool HasTranslation => Segment.Stage > Stage.None;
		/// <summary>
		/// False when the scores are null or empty.
		/// </summary>
		public bool HasAlignment => Segment.AlignmentScores?.Count > 0;

		public string GetSource(bool withContext = true)
		{
			if (withContext && Context is not null)
			{
				// The context's source support and past parts come before the segment source,
				// joined with no separator.
				return string.Join("",
					Context.GetSourceSupportAndPast().Append(Segment.SourceText ?? ""));
			}
			return Segment.SourceText ?? "";
		}

		/// <summary>
		/// A given targetText overrides the segment's target, which lets Translate send a truncated
		/// prefix with its context.
		/// </summary>
		public string GetTarget(bool withContext = true, string? targetText = null)
		{
			if (withContext && Context is not null)
			{
				return string.Join("",
					Context.GetTargetSupportAndPast().Append(targetText ?? Segment.TargetText ?? ""));
			}
			return targetText ?? Segment.TargetText ?? "";
		}

		public Job GetJob(string? targetText = null)
		{
			if (Context is not null)
			{
				// Only the source side gets a future part; no target future is set.
				return new Job(Segment.SourceText, targetText ?? Segment.TargetText)
				{
					SourceSupport = Context.SourceSupport,
					TargetSupport = Context.TargetSupport,
					SourcePast = Context.SourcePast,
					TargetPast = Context.TargetPast,
					SourceFuture = Context.SourceFuture,
				};
			}
			return new Job(Segment.SourceText, targetText ?? Segment.TargetText);
		}

		/// <summary>
		/// Removes duplicates using DictionaryEntryEqualityComparer; a null dictionary yields an
		/// empty list.
		/// </summary>
		public IReadOnlyList<DictionaryEntry> GetDictionary() =>
			Dictionary?
				.Distinct(new DictionaryEntryEqualityComparer())
				.ToList() ?? new List<DictionaryEntry>();
	}
}
