/*
 * Plain data carried by translator requests and responses: the document a request belongs to, the
 * segment with its surrounding context, the user, a usage report with one row per document, and a
 * response's result code. DocumentRef, UserRef and Job's source and target are set in the
 * constructor and are read-only afterwards. Job's context lists and the report's details start as
 * empty lists, so readers need no null check unless a caller assigns null.
 */
using System;
using System.Collections.Generic;

namespace IPTranslator.Contracts
{
    /// <summary>
    /// The document a request belongs to.
    /// </summary>
    public class DocumentRef
    {
        /// <summary>
        /// A single shared instance. Comparing a reference against it works only when callers use
        /// this field rather than building an equal DocumentRef of their own.
        /// </summary>
        public static readonly DocumentRef Empty = new DocumentRef(Guid.Empty, "", "", DateTimeOffset.MinValue);

        public Guid Id { get; }
        public string Name { get; }
        public string CustomRef { get; }
        public DateTimeOffset Created { get; }

        public DocumentRef(Guid id, string name, string customRef, DateTimeOffset created)
        {
            Id = id;
            Name = name;
            CustomRef = customRef;
            Created = created;
        }
    }

    /// <summary>
    /// The segment to translate together with its context.
    /// </summary>
    public class Job
    {
        public string Source { get; }
        public string Target { get; }
        /// <summary>
        /// The context lists can be replaced after construction and default to empty lists. Source
        /// and Target stay fixed.
        /// </summary>
        public IReadOnlyList<string> SourceSupport { get; set; } = new List<string>();
        public IReadOnlyList<string> TargetSupport { get; set; } = new List<string>();
        public IReadOnlyList<string> SourcePast { get; set; } = new List<string>();
        public IReadOnlyList<string> TargetPast { get; set; } = new List<string>();
        public IReadOnlyList<string> SourceFuture { get; set; } = new List<string>();

        public Job(string source, string target)
        {
            Source = source;
            Target = target;
        }
    }

    public class UserRef
    {
        public Guid Id { get; }
        public string Email { get; }

        public UserRef(Guid id, string email)
        {
            Id = id;
            Email = email;
        }
    }

    public class UsageReport
    {
        public UserRef UserRef { get; set; }
        public string LicenseName { get; set; }
        public string LicenseeName { get; set; }
        public long WordsUsed { get; set; }
        public long SegmentsUsed { get; set; }
        public long DocumentsUsed { get; set; }
        public long DocumentsRemaining { get; set; }
        public DateTime StartOfPeriod { get; set; }
        public List<UsageReportDetails> Details { get; set; } = new List<UsageReportDetails>();
    }

    public class UsageReportDetails
    {
        public DocumentRef DocumentRef { get; set; }
        public long Segments { get; set; }
        public long Words { get; set; }
    }

    public enum ResponseCode
    {
        Ok,
        Error,
        Cancelled,
        QuotaExceeded
    }
}
