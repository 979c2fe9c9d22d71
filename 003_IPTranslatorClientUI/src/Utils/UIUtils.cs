/*
 * Offers small WPF helpers: shortening strings, running a plain or async action with errors shown
 * in a message box, and asking yes/no questions. Both SafeUIAction overloads first give the
 * calling thread a DispatcherSynchronizationContext if it has none, then run the action. They
 * report an AggregateException by its inner exception and any other exception by itself. With
 * silent set, they swallow errors without showing anything.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IPTranslator.Client.UI.Utils
{
    public static class UIUtils
    {
        public static string Ellipsis(this string text, int maxLength)
        {
            // maxLength must be at least 3. Example: a 10-character text with maxLength 8 keeps 5
            // characters plus "...", which is 8.
            if (text.Length > maxLength)
            {
                return text.Remove(maxLength - 3) + "...";
            }
            return text;
        }

        public static void SafeUIAction(Action action, string errorMessage = null, Func<Exception,string> getErrorText = null, bool silent = false)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext());
            }
            try
            {
                action();
            }
            catch (AggregateException ex)
            {
                if (silent)
                {
                    return;
                }
                // getErrorText may return null to fall back to the exception's own message.
                // errorMessage is used as the box caption.
                string errorText = getErrorText != null ? getErrorText(ex.InnerException) : null;
                MessageBox.Show(errorText ?? ex.InnerException.Message, errorMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                if (silent)
                {
                    return;
                }
                string errorText = getErrorText != null ? getErrorText(ex) : null;
                MessageBox.Show(errorText ?? ex.Message, errorMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static async Task SafeUIAction(Func<Task> action, string errorMessage = null, Func<Exception, string> getErrorText = null, bool silent = false)
        {
            // Continuations after the await below resume through this context on the current
            // dispatcher thread.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext());
            }
            try
            {
                // Awaiting a faulted task rethrows its first inner exception, so task faults
                // usually reach the general Exception branch.
                await action();
            }
            catch (AggregateException ex)
            {
                if (silent)
                {
                    return;
                }
                string errorText = getErrorText != null ? getErrorText(ex.InnerException) : null;
                MessageBox.Show(errorText ?? ex.InnerException.Message, errorMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                if (silent)
                {
                    return;
                }
                string errorText = getErrorText != null ? getErrorText(ex) : null;
                MessageBox.Show(errorText ?? ex.Message, errorMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static bool ConfirmUIAction(string text = null)
        {
            // Returns true only when the user clicks Yes.
            return MessageBox.Show(text, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
