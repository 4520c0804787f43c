/*
 * Numeric road-type codes grouped in the 3000, 3500 and 4000 ranges; no member is zero, so an
 * unset value matches none of them.
 */
namespace Privora.IO.Contract.GMLRoad
{
    /// <summary>
    /// Provides enumeration of road types
    /// </summary>
    public enum RoadTypes
    {
        Motorway = 3000,
        ARoad = 3001,
        BRoad = 3002,
        MinorRoad = 3004,
        PrivateRoadRestrictedAccess = 3006,
        LocalStreet = 3007,
        PrivateRoadPubliclyAccessible = 3008,
        Alley = 3009,
        /// <summary>
        /// PedestrianisedStreet, Footpath and UrbanPath all equal 3010, so a stored value cannot
        /// tell them apart and a switch can use only one of them as a case label.
        /// </summary>
        PedestrianisedStreet = 3010,
        Footpath = 3010,
        UrbanPath = 3010,
        CanalPath = 3011,
        RoadNode = 3500,
        RoadEdgeNode = 3501,
        ConnectionSpeed = 3502,
        UrbanMotorway = 3503,
        Bridleway = 3504,
        CyclePath = 3505,
        Footbridge = 3507,
        SharedUse = 3510,
        NotAccessible = 3511,
        ARoadPrimary = 4001,
        BRoadPrimary = 4002,
        ClassifiedUnnumbered = 4004,
        LocalAccessRoad = 4006,
        RestrictedLocalAccessRoad = 4007,
        SecondaryAccessRoad = 4009,
        RestrictedSecondaryAccessRoad = 4010,
        NotClassified = 4011,
        Unclassified = 4012,
        Ferry = 4013,
        Gate = 4014,
        VirtualLink = 4015
    }
}
