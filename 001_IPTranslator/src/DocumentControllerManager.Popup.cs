using System;

namespace IPTranslator
{
    internal partial class DocumentControllerManager
    {
        public void ShowTranslatorPopup(bool show) => throw new NotSupportedException();
        public void ShowDictionaryTaskPane(bool show) => throw new NotSupportedException();
    }
}
