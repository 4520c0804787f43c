/*
 * Internal contract for the name, user profile and sales offer package that fares share.
 */
namespace Privora.IO.Contract.Model.Fare
{
    internal interface IFareBase
    {
        string Name { get; set; }
        string UserProfile { get; set; }
        string SalesOfferPackage { get; set; }
    }
}
