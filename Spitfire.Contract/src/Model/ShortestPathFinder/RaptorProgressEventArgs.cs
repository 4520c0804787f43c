/*
 * Carries a stage and its completion percentage as immutable progress data, and formats them into
 * a readable message. The static constructor builds the stage-to-description lookup and the stage
 * count once, before any instance is used. ProgressMessage reads both each time it is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Spitfire.Contract.Model.ShortestPathFinder
{
    public readonly struct RaptorProgressEventArgs
    {
        private static readonly int s_maxNumberOfStages;

        private static readonly Dictionary<RaptorStagesEnum, string> s_raptorStagesDescription;

        static RaptorProgressEventArgs()
        {
            // Distinct drops the repeated values that aliased members produce, because
            // ToDictionary throws on duplicate keys.
            s_raptorStagesDescription = Enum.GetValues(typeof(RaptorStagesEnum))
                                            .OfType<RaptorStagesEnum>()
                                            .Distinct()
                                            .ToDictionary(x => x, x => GetEnumDescription(x));
            // Counts every enum member, so the "n/total" in the message assumes stage values run 1
            // to that count.
            s_maxNumberOfStages = s_raptorStagesDescription.Keys.Count;
        }

        private static string GetEnumDescription(Enum value)
        {
            // Falls back to the member name when no Description attribute is present.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
            if (attributes != null && attributes.Any())
            {
                return attributes.First().Description;
            }

            return value.ToString();
        }
        public RaptorProgressEventArgs(RaptorStagesEnum stage, double percentage)
        {
            Stage = stage;
            ProgressPercentage = percentage;
        }

        public RaptorStagesEnum Stage { get; }

        public double ProgressPercentage { get; }

        /// <summary>
        /// For example, stage value 2 out of 5 at 12.345 gives "Stage 2/5: &lt;description&gt; -
        /// 12.35%". A stage value not defined in the enum throws KeyNotFoundException here.
        /// </summary>
        public string ProgressMessage =>
            $"Stage {(int)Stage}/{s_maxNumberOfStages}: {s_raptorStagesDescription[Stage]} - {ProgressPercentage:F2}%";
    }
}
