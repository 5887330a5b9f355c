using System;
using System.Configuration;
using System.Threading;
using VeteransAffairs.Registries.Business;

namespace VeteransAffairs.Registries.BusinessManager
{
    public enum SaveStatus
    {
        None,
        BeginSave,
        EndSave,
        Saved,
        Success,
        Failed
    }

    /// <summary>
    /// Base of the managers: each public method opens its own data context in _db from the
    /// RegistryConnectionString setting and reports saves through the Save event.
    /// </summary>
    public abstract class BaseBO
    {
        public class BOSaveSuccessEventArgs : EventArgs
        {
            public int SavedItemId { get; set; }
            public SaveStatus SaveStatusArg { get; set; }
        }

        protected RegistriesDataAccess _db;
        protected string _defaultSortField;

        public event EventHandler<BOSaveSuccessEventArgs> Save;

        protected RegistriesDataAccess GetDataContext()
        {
            return new RegistriesDataAccess(ConfigurationManager.ConnectionStrings["RegistryConnectionString"].ConnectionString);
        }

        protected void RaiseSaveEvent(object sender, BOSaveSuccessEventArgs e)
        {
            Save?.Invoke(sender, e);
        }

        /// <summary>The signed-in user, as the host set it on the current thread.</summary>
        protected UserAccountManager UserMgr
        {
            get { return (UserAccountManager)Thread.CurrentPrincipal; }
        }

        protected string UserName
        {
            get { return Thread.CurrentPrincipal.Identity.Name; }
        }
    }
}
