/*
 * One road-link step of a route, adding speed, step cost, running cost, speed side and link id to
 * the base route point.
 */
using System;

namespace Spitfire.Contract
{
    [Serializable]
    public class MDRouteItem : RouteItem
    {
        public double Speed { get; set; }

        public double Cost { get; set; }

        public double CumulativeCost { get; set; }

        public string Description { get; set; }

        public SpeedDirection SpeedSide { get; set; }

        public string RoadLinkId { get; set; }
    }
}
