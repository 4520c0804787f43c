namespace Core.Contract.RequirementsChecker
{
    /// <summary>
    /// Texts the checkers and operations report, which their callers look for.
    /// </summary>
    public static class CheckerLogs
    {
        public const string InternetConnection = "Internet connection is not available";
    }
}
