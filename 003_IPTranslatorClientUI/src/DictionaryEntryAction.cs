namespace IPTranslator.Client.UI
{
    public enum DictionaryEntryAction
    {
        New,
        Add,
        Remove,
    }
}
