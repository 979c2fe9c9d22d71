/*
 * Estimates a rough token count for a text segment.
 */
using System.Text.RegularExpressions;

namespace NLP.Common.Text
{
    public class WordsMinimal
    {
        public const string Vowels = "aeiouäâáàêéèîíìöôóòüûúùyý";
        public const string Consonants = "qwrtzpsdfghjklxcvbnmß";
        public const string Digits = "0123456789";

        public static int EstimateTokens(string seg)
        {
            if (string.IsNullOrEmpty(seg))
                return 0;
            // Letter runs count per up to 8 letters, digits per up to 2, other non-space
            // characters singly: "Hello 2024!" gives 1+2+1 = 4.
            var regTokens = Regex.Matches(seg, @"(\p{L}{1,8}|\d{1,2}|\S)").Count;
            return regTokens;
        }
    }
}
