/*
 * Extension methods that convert between CIF codes and TXC enums in both directions, plus a parser
 * from a compact year-month-day string to DateTime. Most mappings are many-to-one with fallback
 * defaults, so a round trip can change the value. For example, TXC hailAndRideStart becomes CIF P,
 * which converts back to pickUp.
 */
using System;

namespace Privora.IO.Contract.Model
{
    public static class Extention
    {
        /// <summary>
        /// N and any other CIF value map to pass.
        /// </summary>
        public static Activity ToTXCActivity(this CIFActivity activity)
        {
            switch (activity)
            {
                case CIFActivity.B: return Activity.pickUpAndSetDown;
                case CIFActivity.P: return Activity.pickUp;
                case CIFActivity.S: return Activity.setDown;
                default: return Activity.pass;
            }
        }

        /// <summary>
        /// Only T0 maps to OTH; every other value becomes PTP. Together with
        /// ToCIFTimingPointIndicator, T0 goes to OTH and back to T0, and T1 goes to PTP and back to
        /// T1.
        /// </summary>
        public static TimingPointIndicator ToTXCTimingPointIndicator(this CIFTimingPointIndicator timingPointIndicator)
        {
            if (timingPointIndicator != CIFTimingPointIndicator.T0)
            {
                return TimingPointIndicator.PTP;
            }

            return TimingPointIndicator.OTH;
        }

        /// <summary>
        /// Any direction other than I, O or C falls back to Inbound.
        /// </summary>
        public static TXCDirection ToTXCDirection(this CIFDirection direction)
        {
            switch (direction)
            {
                case CIFDirection.I:
                    return TXCDirection.Inbound;
                case CIFDirection.O:
                    return TXCDirection.Outbound;
                case CIFDirection.C:
                    return TXCDirection.Circular;
                default:
                    return TXCDirection.Inbound;
            }
        }

        /// <summary>
        /// The argument is ignored: every CIF association type maps to GuaranteedConnection.
        /// </summary>
        public static AssociationType ToTXCAssociationType(this CIFAssociationType type)
        {
            return AssociationType.GuaranteedConnection;
        }

        /// <summary>
        /// The hail-and-ride start and end values fold into P and S. Anything else, such as pass,
        /// gives N.
        /// </summary>
        public static CIFActivity ToCIFActivity(this Activity activity)
        {
            switch (activity)
            {
                case Activity.pickUp: return CIFActivity.P;
                case Activity.setDown: return CIFActivity.S;
                case Activity.pickUpAndSetDown: return CIFActivity.B;
                case Activity.hailAndRideStart: return CIFActivity.P;
                case Activity.hailAndRideEnd: return CIFActivity.S;
                default: return CIFActivity.N;
            }
        }

        /// <summary>
        /// Matches names without regard to case. Null, unmatched text and "pickupandsetdown" all
        /// give B, whereas the enum overload above falls back to N.
        /// </summary>
        public static CIFActivity ToCIFActivity(this string activity)
        {
            switch (activity?.ToLower())
            {
                case "pickup":
                    return CIFActivity.P;
                case "hailandridestart":
                    return CIFActivity.P;
                case "setdown":
                    return CIFActivity.S;
                case "hailandrideend":
                    return CIFActivity.S;
                case "pickupandsetdown":
                    return CIFActivity.B;
                default:
                    return CIFActivity.B;
            }
        }

        /// <summary>
        /// principalTimingPoint and PTP both give T1, and every other indicator gives T0.
        /// </summary>
        public static CIFTimingPointIndicator ToCIFTimingPointIndicator(this TimingPointIndicator timingPointIndicator)
        {
            if (timingPointIndicator == TimingPointIndicator.principalTimingPoint ||
                timingPointIndicator == TimingPointIndicator.PTP)
            {
                return CIFTimingPointIndicator.T1;
            }

            return CIFTimingPointIndicator.T0;
        }

        /// <summary>
        /// InboundAndOutbound and Clockwise also become I, so Clockwise comes back from
        /// ToTXCDirection as Inbound. Outbound and any unlisted value become O.
        /// </summary>
        public static CIFDirection ToCIFDirection(this TXCDirection direction)
        {
            switch (direction)
            {
                case TXCDirection.Inbound:
                case TXCDirection.InboundAndOutbound:
                case TXCDirection.Clockwise:
                    return CIFDirection.I;
                case TXCDirection.Circular:
                    return CIFDirection.C;
                default:
                    return CIFDirection.O;
            }
        }

        /// <summary>
        /// Both branches return G, so every association type maps to the same code.
        /// </summary>
        public static CIFAssociationType ToCIFAssociationType(this AssociationType type)
        {
            switch (type)
            {
                case AssociationType.GuaranteedConnection:
                    return CIFAssociationType.G;
                default:
                    return CIFAssociationType.G;
            }
        }


        /// <summary>
        /// Characters 0–3 are read as the year, 4–5 as the month and 6–7 as the day, giving
        /// midnight of that date; anything after the eighth character is ignored. A null or shorter
        /// string throws, and so does an out-of-range month or day, from Substring, Convert.ToInt16
        /// or the DateTime constructor.
        /// </summary>
        public static DateTime ToDateTime(this string str) => new DateTime(Convert.ToInt16(str.Substring(0, 4)), Convert.ToInt16(str.Substring(4, 2)), Convert.ToInt16(str.Substring(6, 2)));

    }
}
