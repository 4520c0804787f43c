/*
 * Adds cancellation checks to enumeration. Both methods check the token before starting and again
 * before each item, and throw OperationCanceledException once cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Privora.IO.Core.Extensions {
    public static class Extensions {
        /// <summary>
        /// Because this is an iterator, no check runs until enumeration begins, not at the call.
        /// </summary>
        public static IEnumerable<TSelect> WithCancellation<TSelect>( this IEnumerable<TSelect> items, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var item in items)
            {
                cancellationToken.ThrowIfCancellationRequested();
                yield return item;
            }
        }
        public static void ForeachWithCancellation<TSelect>(this IEnumerable<TSelect> items, Action<TSelect> action, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var item in items)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A null action still walks the items, checking the token each time.
                action?.Invoke(item);
            }
        }
    }
}
