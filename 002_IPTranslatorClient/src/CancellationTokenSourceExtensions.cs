/*
 * Makes cancellation tokens that fire after a delay. The WithTimeout overloads also link the timer
 * to an existing source, so an operation stops on either a caller cancel or the timeout. The out
 * token lets the caller tell which one fired.
 */
using System;
using System.Threading;

namespace IPTranslator.Client
{
    public static class CancellationTokenSourceExtensions
    {
        public static CancellationTokenSource WithTimeout(this CancellationTokenSource cancelSource, TimeSpan timeout, out CancellationToken timeoutToken)
        {
            timeoutToken = new CancellationTokenSource(timeout).Token;

            // The linked source cancels when either token does. If
            // timeoutToken.IsCancellationRequested is true afterwards, the timeout fired rather
            // than the caller.
            return CancellationTokenSource.CreateLinkedTokenSource(cancelSource.Token, timeoutToken);
        }

        /// <summary>
        /// A value of -1 means no timeout, and any other negative value makes the constructor
        /// throw.
        /// </summary>
        public static CancellationTokenSource WithTimeout(this CancellationTokenSource cancelSource, int millisecondsTimeout, out CancellationToken timeoutToken)
        {
            timeoutToken = new CancellationTokenSource(millisecondsTimeout).Token;

            return CancellationTokenSource.CreateLinkedTokenSource(cancelSource.Token, timeoutToken);
        }

        public static CancellationToken TimeoutToken(int millisecondsDelay)
        {
            return new CancellationTokenSource(millisecondsDelay).Token;
        }

        public static CancellationToken TimeoutToken(TimeSpan delay)
        {
            return new CancellationTokenSource(delay).Token;
        }
    }
}
