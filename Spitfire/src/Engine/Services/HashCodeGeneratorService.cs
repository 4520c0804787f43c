/*
 * Computes an order-sensitive int hash of an int array, which RouteOrderedTripsService uses to
 * group trips by stop sequence.
 */
using Spitfire.Contract.Interfaces;
using System.Runtime.CompilerServices;

namespace Spitfire.Engine.Services
{
    public class HashCodeGeneratorService : IHashCodeGeneratorService
    {
        /// <summary>
        /// Two accumulators start at 5381 and are updated as hash*33 XOR value. Even positions go
        /// to hash1 and odd positions to hash2, and reading stops at the first zero. An odd-length
        /// array ends after feeding its last element to hash1. A null or empty array returns 5381 +
        /// 5381*1566083941, with int arithmetic wrapping in an unchecked context.
        /// </summary>
        public unsafe int GetHashCodeOrderDependent(int[] inputArray)
        {
            fixed (int* x = inputArray)
            {
                var hash1 = 5381;
                var hash2 = hash1;
                var ptr = x;
                var end = x + (inputArray?.Length ?? 0);

                while (ptr < end)
                {
                    var numArr1 = *ptr;
                    if (numArr1 != 0)
                    {
                        hash1 = ((hash1 << 5) + hash1) ^ numArr1;
                        if (ptr + 1 >= end)
                            break;
                        var numArr2 = ptr[1];
                        if (numArr2 != 0)
                        {
                            hash2 = ((hash2 << 5) + hash2) ^ numArr2;
                            ptr += 2;
                        }
                        else
                            break;
                    }
                    else
                        break;
                }
                return hash1 + hash2 * 1566083941;
            }
        }
    }
}
