// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): the attributes that
// mark a field as required and as always written in quotes.
using System;

namespace GTFS.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }
}

namespace GTFS.GTFSReadWriter.Contracts
{
    [AttributeUsage(AttributeTargets.Property)]
    public class QuoteAttribute : Attribute
    {
    }
}
