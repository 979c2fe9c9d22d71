using IPTranslator.Contracts;
using NLP.Common.Dictionaries;
using NLP.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace IPTranslator
{
	public class ActiveSegmentEventArgs : EventArgs
	{
		/// <summary>
		/// Segment and Model are null here; Context and ActiveDictionary are still empty, not null.
		/// </summary>
		public static readonly ActiveSegmentEventArgs Empty
			= new ActiveSegmentEventArgs(DocumentRef.Empty, null, null);

		public DocumentRef DocumentRef { get; }

		/// <summary>
		/// Gets the currently active segment.
		/// </summary>
		public Segment Segment { get; }

		/// <summary>
		/// Machine translation model
		/// </summary>
		public ModelInfo Model { get; }

		/// <summary>
		/// Surrounding context of currently active segment.
		/// </summary>
		public SegmentContext Context { get; }

		/// <summary>
		/// Dictionary active for current segment
		/// </summary>
		public IReadOnlyList<DictionaryActiveEntry> ActiveDictionary { get; }

		/// <summary>
		/// Flag for forcing translation of segment
		/// </summary>
		public bool ForceTranslate { get; }

		public ActiveSegmentEventArgs(DocumentRef documentRef, Segment segment, ModelInfo model, SegmentContext context = null
			, IReadOnlyList<DictionaryActiveEntry> activeDictionary = null, bool forceTranslate = false)
		{
			this.DocumentRef = documentRef;
			this.Segment = segment;
			this.Model = model;
			// Null arguments become empty objects, so readers, including GetDictionary, need no
			// null checks.
			this.Context = context ?? new SegmentContext();
			this.ActiveDictionary = activeDictionary ?? new List<DictionaryActiveEntry>();
			this.ForceTranslate = forceTranslate;
		}

		/// <summary>
		/// Gets the distinct entries of the active dictionary.
		/// </summary>
		public IReadOnlyList<DictionaryEntry> GetDictionary()
		{
			// Repeated entries collapse to their first occurrence, in order, using
			// DictionaryEntry's equality.
			return ActiveDictionary.Select(a => a.Entry).Distinct().ToList();
		}
	}
}
