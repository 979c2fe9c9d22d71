/*
 * Holds per-document settings for a Word add-in: colors for translation states, the chosen
 * translation model and its alternatives, and flags that IsReady combines to gate translation
 * work. The constructor is private, so outside code gets instances only through the static Empty
 * and Default fields.
 */
using NLP.Common.Models;
using System;
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;

namespace IPTranslator
{
    public class DocumentState
    {
        public Word.WdColor UntranslatedColor = Word.WdColor.wdColorDarkBlue;
        public Word.WdColor MachineTranslationColor = Word.WdColor.wdColorOrange;
        public Word.WdColor DisapprovedColor = Word.WdColor.wdColorRed;
        public bool IsTranslationMode { get; private set; } = true;
        public bool HasModel => Model != null;
        public bool IsBound { get; set; } = false;

        /// <summary>
        /// All three must hold; Empty fails on translation mode alone.
        /// </summary>
        public bool IsReady => IsTranslationMode && IsBound && HasModel;
        public bool IsTranslatorPopupEnabled { get; set; } = true;

        public ModelInfo Model { get; set; }
        public List<ModelInfo> AvailableModels { get; set; } = new List<ModelInfo>();

        /// <summary>
        /// Without a Model, null reaches GetLanguageId and throws NotSupportedException, so check
        /// HasModel first.
        /// </summary>
        public Word.WdLanguageID SourceLanguageId => GetLanguageId(Model?.SourceLanguage);
        public Word.WdLanguageID TargetLanguageId => GetLanguageId(Model?.TargetLanguage);

        public static DocumentState Empty = new DocumentState()
        {
            IsTranslationMode = false
        };

        public static DocumentState Default = new DocumentState()
        {
            IsTranslationMode = true
        };
        public bool IsDictionaryTaskPaneVisible { get; set; }
        public string DocumentCustomRef { get; set; }

        private DocumentState()
        {

        }

        /// <summary>
        /// Matches case-sensitively; "en" becomes US English, and any other code, including null,
        /// throws.
        /// </summary>
        private Word.WdLanguageID GetLanguageId(string language)
        {
            switch (language)
            {
                case "de":
                    return Word.WdLanguageID.wdGerman;

                case "en":
                    return Word.WdLanguageID.wdEnglishUS;

                case "fr":
                    return Word.WdLanguageID.wdFrench;

                default:
                    throw new NotSupportedException($"language={language}");
            }
        }
    }
}
