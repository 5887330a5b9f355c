namespace VeteransAffairs.Registries.Business
{
    /// <summary>The data context the managers open for each unit of work.</summary>
    public class RegistriesDataAccess : RegistriesLinqDataContext
    {
        public RegistriesDataAccess(string connection)
            : base(connection)
        {
        }
    }
}
