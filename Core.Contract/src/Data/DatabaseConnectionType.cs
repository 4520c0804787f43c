namespace Core.Contract.Data
{
    /// <summary>
    /// Unknown is first, so it is the value of an unset field.
    /// </summary>
    public enum DatabaseConnectionType
    {
        Unknown,
        SqlLocal,
        SqlEmbedded,
        SqlServerDb
    }
}
