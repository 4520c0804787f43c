/*
 * Vehicle qualifiers carry an ExceptionFor flag. The two subclasses map free-text descriptions to
 * enum values, falling back to Unknown when nothing matches. Both constructors strip spaces,
 * hyphens and dots from the description and from each enum name, then compare the results.
 */
namespace Privora.IO.Contract.ITN
{
    using Privora.IO.Contract.GMLRoad;
    using System;
    using System.Linq;

    /// <summary>
    /// Class for Vehicle Qualifier
    /// </summary>
    public class VehicleQualifier
    {
        public bool ExceptionFor { get; set; }
    }

    /// <summary>
    /// Class to get Vehicle Qualifier Type
    /// </summary>
    public class VehicleQualifierType : VehicleQualifier
    {
        public VehicleQualifierTypes Description { get; protected set; }

        public VehicleQualifierType(string description)
        {
            // Contains is case-sensitive, so "Goods Vehicles" matches only an enum name equal to
            // "GoodsVehicles" exactly. Enum.Parse then ignores case, but it only runs after a
            // match. A null description throws when it is stripped.
            if (Enum.GetValues(enumType: typeof(VehicleQualifierTypes)).Cast<VehicleQualifierTypes>()
                .Select(v =>
                    v.ToString()
                        .RemoveSpaceAndExtraCharacters()).Contains(value: description.RemoveSpaceAndExtraCharacters()))
            {
                Description = (VehicleQualifierTypes)Enum.Parse(enumType: typeof(VehicleQualifierTypes), value: description.RemoveSpaceAndExtraCharacters(), ignoreCase: true);
            }
            else
            {
                // Unknown is the fallback for any description that matches no enum name.
                Description = VehicleQualifierTypes.Unknown;
            }
        }
    }

    /// <summary>
    /// Class to get Vehicle Qualifier Use
    /// </summary>
    public class VehicleQualifierUse : VehicleQualifier
    {
        public VehicleQualifierUses Description { get; protected set; }

        public VehicleQualifierUse(string description)
        {
            // The same rule applies here: an exact, case-sensitive match after stripping, with
            // Unknown otherwise.
            if (Enum.GetValues(enumType: typeof(VehicleQualifierUses)).Cast<VehicleQualifierUses>()
                .Select(v => v.ToString().RemoveSpaceAndExtraCharacters()).Contains(value: description.RemoveSpaceAndExtraCharacters()))
            {
                Description = (VehicleQualifierUses)Enum.Parse(enumType: typeof(VehicleQualifierUses), value: description.RemoveSpaceAndExtraCharacters(), ignoreCase: true);

            }
            else
            {
                Description = VehicleQualifierUses.Unknown;
            }
        }
    }
}
