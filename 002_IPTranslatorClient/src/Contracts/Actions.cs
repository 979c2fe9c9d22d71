/*
 * Declares the request and response messages of the translator service's actions. Each action has
 * its own namespace, so every pair can be named Request and Response. Align, Translate and Capture
 * requests carry a document reference, a model and a language pair. Cancel names an earlier
 * request by the RequestId that Align and Translate requests get when created; their responses
 * carry a RequestId too. GetApiKey, Join, Ping, Update and Usage send requests with no fields, and
 * Cancel and Capture return empty responses.
 */
using System;
using System.Collections.Generic;
using NLP.Common.Models;

namespace IPTranslator.Contracts.Actions.Align
{
    public class Request
    {
        /// <summary>
        /// Each new request object gets a fresh id, which a Cancel request can refer to.
        /// </summary>
        public Guid RequestId { get; set; } = Guid.NewGuid();
        public DocumentRef DocumentRef { get; set; }
        public string Model { get; set; }
        public string Source { get; set; }
        public string SourceLanguage { get; set; }
        public string Target { get; set; }
        public string TargetLanguage { get; set; }
        public AlignOptions Options { get; set; }
    }

    public class Response
    {
        public Guid RequestId { get; set; }
        public string ActualModel { get; set; }
        public Alignment Alignment { get; set; }
    }
}

namespace IPTranslator.Contracts.Actions.Translate
{
    public class Request
    {
        public Guid RequestId { get; set; } = Guid.NewGuid();
        public DocumentRef DocumentRef { get; set; }
        public Job Job { get; set; }
        public string Model { get; set; }
        public string Source { get; set; }
        public string SourceLanguage { get; set; }
        public string Target { get; set; }
        public string TargetLanguage { get; set; }
        public TranslateOptions Options { get; set; }
    }

    public class Response
    {
        public Guid RequestId { get; set; }
        public string ActualModel { get; set; }
        /// <summary>
        /// Initialized empty, so a newly made response holds a list rather than null.
        /// </summary>
        public List<Translation> Translations { get; set; } = new List<Translation>();
    }
}

namespace IPTranslator.Contracts.Actions.Cancel
{
    public class Request
    {
        /// <summary>
        /// Set to the RequestId of the earlier Align or Translate request.
        /// </summary>
        public Guid RequestId { get; set; }
    }

    public class Response
    {
    }
}

namespace IPTranslator.Contracts.Actions.Capture
{
    public class Request
    {
        public DocumentRef DocumentRef { get; set; }
        public Job Job { get; set; }
        public string Model { get; set; }
        public string SourceLanguage { get; set; }
        public string TargetLanguage { get; set; }
        public CaptureOptions Options { get; set; }
    }

    public class Response
    {
    }
}

namespace IPTranslator.Contracts.Actions.GetApiKey
{
    public class Request
    {
    }

    public class Response
    {
        public string ApiKey { get; set; }
    }
}

namespace IPTranslator.Contracts.Actions.Join
{
    public class Request
    {
    }

    public class Response
    {
        public string JoinedEntity { get; set; }
    }
}

namespace IPTranslator.Contracts.Actions.Ping
{
    public class Request
    {
    }

    public class Response
    {
        public Guid InstanceId { get; set; }
        /// <summary>
        /// Initialized empty, as Translations is.
        /// </summary>
        public List<ModelInfo> AvailableModels { get; set; } = new List<ModelInfo>();
    }
}

namespace IPTranslator.Contracts.Actions.Update
{
    public class Request
    {
    }

    public class Response
    {
        /// <summary>
        /// Segmentation settings sent as a JSON string, left for the receiver to parse.
        /// </summary>
        public string SegmentationConfigJson { get; set; }
    }
}

namespace IPTranslator.Contracts.Actions.Usage
{
    public class Request
    {
    }

    public class Response
    {
        public Guid InstanceId { get; set; }
        public UsageReport UsageReport { get; set; }
    }
}
