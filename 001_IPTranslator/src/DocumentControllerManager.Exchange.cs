using System;

namespace IPTranslator
{
    internal partial class DocumentControllerManager
    {
        public void ExportSegments() => throw new NotSupportedException();
        public void ImportSegments() => throw new NotSupportedException();
        public void ExportTmx() => throw new NotSupportedException();
        public void ImportTmx() => throw new NotSupportedException();
        public void ManageTmx() => throw new NotSupportedException();
        public void ExportXml() => throw new NotSupportedException();
        public void ShowTranslatorPopup(bool show) => throw new NotSupportedException();
        public void ShowDictionaryTaskPane(bool show) => throw new NotSupportedException();
    }
}
