// Stand-in for the DateTimeProviders library (not served by a registry here): the clock
// interface GTFSMetadataReader takes, and a provider reading the local clock.
using System;

namespace DateTimeProviders
{
    public interface IDateTimeProvider
    {
        DateTimeOffset Now { get; }
    }

    public class LocalDateTimeProvider : IDateTimeProvider
    {
        public DateTimeOffset Now => DateTimeOffset.Now;
    }
}
