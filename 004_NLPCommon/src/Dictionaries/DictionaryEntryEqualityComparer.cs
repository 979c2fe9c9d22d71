/*
 * Compares and hashes dictionary entries. Ordering goes by source text, then target text, then the
 * literal flag, while equality is left to the entry's own Equals.
 */
using System;
using System.Collections.Generic;
using NLP.Common.Models;

namespace NLP.Common.Dictionaries
{
    public class DictionaryEntryEqualityComparer : IEqualityComparer<DictionaryEntry>, IComparer<DictionaryEntry>, System.Collections.IComparer
    {
        public int Compare(DictionaryEntry x, DictionaryEntry y)
        {
            var sourceComp = x.SourceText.CompareTo(y.SourceText);
            if (sourceComp != 0)
                return sourceComp;
            var targetComp = x.TargetText.CompareTo(y.TargetText);
            if (targetComp != 0)
                return targetComp;
            // When both texts tie, IsLiteral decides, with false sorting before true.
            return x.IsLiteral.CompareTo(y.IsLiteral);
        }

        public bool Equals(DictionaryEntry x, DictionaryEntry y)
        {
            if(x == null && y == null)
                return true;
            if(x == null || y == null)
                return false;
            return x.Equals(y);
        }

        /// <summary>
        /// Shifting the target hash right by one makes the mix asymmetric, so an entry with source
        /// and target swapped usually hashes differently. A null entry hashes to 0.
        /// </summary>
        public int GetHashCode(DictionaryEntry obj)
        {
            if(obj == null)
                return 0;
            else
                return obj.IsLiteral.GetHashCode() ^ obj.SourceText.GetHashCode() ^ (obj.TargetText.GetHashCode() >> 1);
        }

        /// <summary>
        /// This non-generic form casts both arguments to DictionaryEntry, so any other type throws
        /// InvalidCastException.
        /// </summary>
        int System.Collections.IComparer.Compare(object x, object y)
        {
            return Compare((DictionaryEntry)x, (DictionaryEntry)y);
        }
    }
}
