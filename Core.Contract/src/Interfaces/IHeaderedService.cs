namespace Core.Contract.Interfaces
{
    /// <summary>
    /// A service over a table of named headers (networks, origin and destination sets, jobs).
    /// </summary>
    public interface IHeaderedService
    {
        object GetSingle(int id);

        string GetNameById(int? id);
    }
}
