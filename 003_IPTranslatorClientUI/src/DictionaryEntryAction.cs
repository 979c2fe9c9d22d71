/*
 * Lists three dictionary entry actions: none, add and remove.
 */
namespace IPTranslator.Client.UI
{
    public enum DictionaryEntryAction
    {
        None,
        Add,
        Remove,
    }
}
