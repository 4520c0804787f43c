/*
 * Computes, for every origin and destination pair in the distance map, the destination's gravity
 * divided by the distance raised to the deterrence power.
 */
using Spitfire.Contract.Hansen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Spitfire.Engine.Hansen
{
    public class HansenCalc : IHansenCalc
    {
        public ProgressChangedEventHandler progressNotifier { get; set; }
        public IDictionary<(int originSuburbId, int destSuburbId), double> CalculateHansen(IDictionary<int, double> gravity, IDictionary<(int originSuburbId, int destSuburbId), float> distance, float deterrence, CancellationToken? cancellationToken = null)
        {
            var results = new Dictionary<(int originSuburbId, int destSuburbId), double>();
            foreach (var key in distance.Keys)
            {
                // With gravity 100, distance 2 and deterrence 2, the value is 100 / 4 = 25. A
                // destination missing from gravity throws KeyNotFoundException. A zero distance
                // with positive deterrence gives infinity.
                var val = gravity[key.destSuburbId] / Math.Pow(distance[key], deterrence);
                results[key] = val;

                // Cancellation is checked after each pair is stored, so a cancelled run returns
                // the pairs computed so far rather than throwing.
                if (cancellationToken.HasValue)
                {
                    if (cancellationToken.Value.IsCancellationRequested)
                    {
                        break;
                    }
                }
            }

            return results;
        }
    }
}
