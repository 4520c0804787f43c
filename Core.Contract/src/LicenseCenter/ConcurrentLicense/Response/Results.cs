using System.Collections.Generic;

namespace Core.Contract.LicenseCenter.ConcurrentLicense.Response
{
    public interface IResultBase
    {
        bool Succeeded { get; }

        IEnumerable<string> Messages { get; }
    }

    public interface IResult<T> : IResultBase
    {
        T Data { get; }
    }

    public class ResultBase : IResultBase
    {
        public bool Succeeded { get; set; }

        /// <summary>
        /// Starts as an empty list, so Messages is not null unless set to null.
        /// </summary>
        public List<string> Messages { get; set; } = new List<string>();

        /// <summary>
        /// Exposes the list as a read-only sequence through the interface.
        /// </summary>
        IEnumerable<string> IResultBase.Messages => Messages;
    }

    /// <summary>
    /// A result with a payload in Data.
    /// </summary>
    public class Result<T> : ResultBase, IResult<T>
    {
        public T Data { get; set; }
    }
}
