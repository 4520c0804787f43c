using Core.Contract.Data;

namespace Core.Service.Data
{
    /// <summary>
    /// The general configuration service the GeoCoder installer resolves; nothing reads a member of
    /// it yet.
    /// </summary>
    public class GeneralConfigurationService : IGeneralConfigurationService
    {
    }
}
