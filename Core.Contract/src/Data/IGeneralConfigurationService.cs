namespace Core.Contract.Data
{
    /// <summary>
    /// Declares no members, so any class can implement it.
    /// </summary>
    public interface IGeneralConfigurationService
    {
    }
}
