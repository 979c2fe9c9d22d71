// Stand-in for the translation service's engine: answers each action from its request. Translate works
// word for word with the request's glossary (TopK of its alternatives after the typed prefix); Translate
// and Align give one range per word and a diagonal alignment.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using IPTranslator.Contracts;
using IPTranslator.Contracts.Envelope;
using NLP.Common.Models;
using Actions = IPTranslator.Contracts.Actions;

namespace TranslatorService
{
    public class StandInTranslator
    {
        private readonly Guid instanceId = Guid.NewGuid();
        private readonly DateTime started = DateTime.Now;
        private readonly List<ModelInfo> models;
        private readonly Dictionary<Guid, UsageReportDetails> usage = new Dictionary<Guid, UsageReportDetails>();

        public StandInTranslator(List<ModelInfo> models)
        {
            this.models = models;
        }

        public Response Handle(Request request)
        {
            var watch = Stopwatch.StartNew();
            var response = new Response();
            if (request?.Ping != null)
                response.Ping = new Actions.Ping.Response { InstanceId = instanceId, AvailableModels = models };
            else if (request?.Translate != null && IsKnown(request.Translate.Model, response))
                response.Translate = Translate(request.Translate);
            else if (request?.Align != null && IsKnown(request.Align.Model, response))
                response.Align = Align(request.Align);
            else if (request?.Cancel != null)
                response.Cancel = new Actions.Cancel.Response();
            else if (request?.Capture != null)
                response.Capture = new Actions.Capture.Response();
            else if (request?.GetApiKey != null)
                response.GetApiKey = new Actions.GetApiKey.Response { ApiKey = Guid.NewGuid().ToString("N") };
            else if (request?.Join != null)
                response.Join = new Actions.Join.Response();
            else if (request?.Update != null)
                response.Update = new Actions.Update.Response();
            else if (request?.Usage != null)
                response.Usage = new Actions.Usage.Response { InstanceId = instanceId, UsageReport = GetUsage() };
            else if (response.Code == ResponseCode.Ok)
            {
                response.Code = ResponseCode.Error;
                response.Message = "The request names no action.";
            }
            response.ComputeTimeSec = watch.Elapsed.TotalSeconds;
            return response;
        }

        private bool IsKnown(string model, Response response)
        {
            if (models.Any(m => m.Name == model))
                return true;
            response.Code = ResponseCode.Error;
            response.Message = $"Unknown model '{model}'.";
            return false;
        }

        private Actions.Translate.Response Translate(Actions.Translate.Request request)
        {
            var source = request.Job?.Source ?? Segment(request.Source);
            var prefix = request.Job?.Target ?? Segment(request.Target);
            var glossary = request.Options?.Dictionary ?? new List<DictionaryEntry>();
            var sourceWords = Words(source);
            var units = Units(sourceWords.Select(w => w.Value).ToList(), glossary);

            // Skip the units whose translation the prefix already holds; each alternative of the next unit gives one translation.
            int next = 0;
            for (int typed = 0, words = Words(prefix).Count; next < units.Count && typed < words; next++)
                typed += Words(units[next][0]).Count;
            var alternatives = next < units.Count ? units[next] : new List<string> { null };

            var translations = alternatives.Take(Math.Max(1, request.Options?.TopK ?? 1)).Select((alternative, k) =>
            {
                var rest = units.Skip(next + 1).Select(u => u[0]).Prepend(alternative).Where(w => !string.IsNullOrEmpty(w));
                var targetText = Join(prefix, rest);
                var targetRanges = Words(targetText).Select(w => new TargetTextRange(1, w.Index, w.Length)).ToList();
                var sourceRanges = sourceWords.Select(w => new SourceTextRange(w.Index, w.Length)).ToList();
                return new Translation(-k, source, targetText, prefix.Length, sourceRanges, targetRanges, Diagonal(sourceRanges.Count, targetRanges.Count));
            }).ToList();

            lock (usage)
            {
                var id = request.DocumentRef?.Id ?? Guid.Empty;
                if (!usage.TryGetValue(id, out var details))
                    usage[id] = details = new UsageReportDetails { DocumentRef = request.DocumentRef ?? DocumentRef.Empty };
                details.Segments++;
                details.Words += sourceWords.Count;
            }

            return new Actions.Translate.Response { RequestId = request.RequestId, ActualModel = request.Model, Translations = translations };
        }

        private Actions.Align.Response Align(Actions.Align.Request request)
        {
            var source = Segment(request.Source);
            var target = Segment(request.Target);
            var sourceRanges = Words(source).Select(w => new SourceTextRange(w.Index, w.Length)).ToList();
            var targetRanges = Words(target).Select(w => new TargetTextRange(1, w.Index, w.Length)).ToList();
            return new Actions.Align.Response
            {
                RequestId = request.RequestId,
                ActualModel = request.Model,
                Alignment = new Alignment(source, target, sourceRanges, targetRanges, Diagonal(sourceRanges.Count, targetRanges.Count))
            };
        }

        private UsageReport GetUsage()
        {
            lock (usage)
            {
                return new UsageReport
                {
                    UserRef = new UserRef(Guid.Empty, "stand-in@localhost"),
                    LicenseName = "Stand-in",
                    LicenseeName = Environment.UserName,
                    WordsUsed = usage.Values.Sum(d => d.Words),
                    SegmentsUsed = usage.Values.Sum(d => d.Segments),
                    DocumentsUsed = usage.Count,
                    StartOfPeriod = started,
                    Details = usage.Values.ToList()
                };
            }
        }

        /// <summary>The segment is what follows the context, which ends each of its lines with a line break.</summary>
        private static string Segment(string text) => (text ?? "").Substring((text ?? "").LastIndexOf('\n') + 1);

        private static List<Match> Words(string text) => Regex.Matches(text, @"[\w-]+|[^\w\s]").Cast<Match>().ToList();

        /// <summary>The source words in units: the longest glossary phrase at each word, with each of its targets, else the word itself.</summary>
        private static List<List<string>> Units(List<string> words, List<DictionaryEntry> glossary)
        {
            var units = new List<List<string>>();
            for (int i = 0; i < words.Count;)
            {
                var matches = glossary
                    .Select(e => (e, length: Words(e.SourceText ?? "").Count))
                    .Where(x => x.length > 0 && Words(x.e.SourceText).Select(w => w.Value).SequenceEqual(words.Skip(i).Take(x.length), StringComparer.OrdinalIgnoreCase))
                    .ToList();
                var length = matches.Count > 0 ? matches.Max(x => x.length) : 1;
                units.Add(matches.Count > 0 ? matches.Where(x => x.length == length).Select(x => x.e.TargetText).Distinct().ToList() : new List<string> { words[i] });
                i += length;
            }
            return units;
        }

        private static string Join(string prefix, IEnumerable<string> words)
        {
            var text = prefix;
            foreach (var word in words)
                text += text.Length == 0 || char.IsWhiteSpace(text[text.Length - 1]) || !char.IsLetterOrDigit(word[0]) && word != "-" ? word : " " + word;
            return text;
        }

        private static List<byte> Diagonal(int sources, int targets)
        {
            var scores = new byte[sources * targets];
            for (int i = 0; i < Math.Min(sources, targets); i++)
                scores[i * targets + i] = 255;
            return scores.ToList();
        }
    }
}
