/*
 * Kinds of NaPTAN import file; an unset value reads Stop.
 */
namespace Privora.IO.Contract
{
    public enum NaptanImportFiles
    {
        Stop,
        Group,
        GroupsInGroup,
        StopsInGroup,
        AltNatGaz,
        LookUp,
        Localities,
        CoachReference
    }
}
