/*
 * Six states: select, subscribing or joining, finished, or error.
 */
namespace IPTranslator.Client.UI.ViewModels
{
    public enum JoinOrSubscribeState { Select, Subscribing, Subscribed, Joining, Joined, Error }
}
