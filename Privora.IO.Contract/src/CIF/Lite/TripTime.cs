/*
 * TripTime holds one stop visit on a trip: arrival and departure times, stop and trip header ids,
 * and details of the next stop. It is built empty or from a record line whose identifier picks
 * where the times come from. Equality and hashing use only stop, trip header and the two times, so
 * they agree for use in hashed collections. ShadowCopy copies all eleven properties into a new
 * instance.
 */
using PointMap.Interfaces;
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class TripTime : IShadowCopy<TripTime>, IEquatable<TripTime>
    {
        public TripTime()
        {
            // Bus is the default, and the parsing constructor keeps it because it chains here
            // first.
            VehicleType = VehicleType.Bus;
        }

        public TripTime(int id, int stopId, int tripHeaderId, string lineQS) : this()
        {
            TripTimeId = id;
            StopId = stopId;
            TripHeaderId = tripHeaderId;

            // Enum.Parse ignores case and throws if the identity text names no RecordIdentifier
            // member.
            var recordIdentifier =
                (RecordIdentifier)Enum.Parse(typeof(RecordIdentifier), lineQS.RecordIdentity(), true);

            switch (recordIdentifier)
            {
                case RecordIdentifier.QI:
                    ArrivalTime = lineQS.QOArrivalTime();
                    DepartureTime = lineQS.QIDepartureTime();
                    break;

                // For QO and QT lines, departure is set to the same value as arrival.
                case RecordIdentifier.QO:
                    ArrivalTime = lineQS.QOArrivalTime();
                    DepartureTime = lineQS.QOArrivalTime();
                    break;

                case RecordIdentifier.QT:
                    ArrivalTime = lineQS.QOArrivalTime();
                    DepartureTime = lineQS.QOArrivalTime();
                    // Any other parsed identifier leaves both times at 0.
                    break;
            }
        }

        public int PTNetworkId { get; set; }

        public int TripTimeId { get; set; }

        public int StopId { get; set; }

        public int TripHeaderId { get; set; }

        public int DepartureTime { get; set; }

        public int ArrivalTime { get; set; }

        public VehicleType VehicleType { get; set; }

        public int NextStopId { get; set; }

        public int NextStopArrivalTime { get; set; }

        public int NextStopDepartureTime { get; set; }

        public StopAccessibility StopAccessibility { get; set; }

        /// <summary>
        /// Only four fields count, so two instances with different ids or next-stop data can still
        /// be equal.
        /// </summary>
        public bool Equals(TripTime other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return StopId == other.StopId &&
                   TripHeaderId == other.TripHeaderId &&
                   DepartureTime == other.DepartureTime &&
                   ArrivalTime == other.ArrivalTime;
        }

        public TripTime ShadowCopy()
        {
            // The object initializer runs after the default constructor, so the Bus default is
            // replaced by the source's VehicleType.
            var dup = new TripTime
            {
                PTNetworkId = PTNetworkId,
                TripTimeId = TripTimeId,
                StopId = StopId,
                TripHeaderId = TripHeaderId,
                DepartureTime = DepartureTime,
                ArrivalTime = ArrivalTime,
                NextStopId = NextStopId,
                NextStopArrivalTime = NextStopArrivalTime,
                NextStopDepartureTime = NextStopDepartureTime,
                VehicleType = this.VehicleType,
                StopAccessibility = this.StopAccessibility
            };

            return dup;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means an instance of a subclass never equals a plain TripTime.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((TripTime)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the products wrap on overflow instead of throwing. For stop 1, header
            // 2, departure 3, arrival 4: 397^2=399, 399*397=158403, ^3=158400, *397=62884800,
            // ^4=62884804.
            unchecked
            {
                return ((StopId * 397 ^ TripHeaderId) * 397 ^ DepartureTime) * 397 ^ ArrivalTime;
            }
        }

        public override string ToString()
        {
            // Prints arrival before departure, such as "480->485".
            return string.Format("{0}->{1}", ArrivalTime, DepartureTime);
        }
    }
}
