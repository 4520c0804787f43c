namespace Core.Contract.Data
{
    public interface ITRACCDbContextFactory
    {
        /// <summary>
        /// The context is bound to the project active at creation; switching project later does not
        /// move it.
        /// </summary>
        ITRACCDbContext CreateContextBasedonActiveProject();
    }
}
