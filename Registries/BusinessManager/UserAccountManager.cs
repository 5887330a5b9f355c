using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using VeteransAffairs.Registries.Business;

namespace VeteransAffairs.Registries.BusinessManager
{
    /// <summary>
    /// The signed-in user of a registry. The host signs the user in and puts this principal in
    /// HttpContext.Current.User and Thread.CurrentPrincipal.
    /// </summary>
    public class UserAccountManager : BaseBO, IPrincipal
    {
        readonly GenericIdentity _identity;
        readonly string _registry;

        public UserAccountManager(string userId, string registry)
        {
            _identity = new GenericIdentity(userId);
            _registry = registry;
        }

        public IIdentity Identity
        {
            get { return _identity; }
        }

        /// <summary>The id of the registry the user signed in to, or 0 when it is unknown.</summary>
        public int RegistryId
        {
            get
            {
                using (_db = GetDataContext())
                {
                    return _db.STD_REGISTRies.Where(r => r.CODE == _registry).Select(r => r.ID).FirstOrDefault();
                }
            }
        }

        /// <summary>The role ids the user holds in this registry.</summary>
        public List<int> GetRoles()
        {
            using (_db = GetDataContext())
            {
                return _db.USER_ROLEs.Where(r => r.USERNAME == _identity.Name && r.STD_REGISTRY.CODE == _registry)
                    .Select(r => r.STD_ROLE_ID).ToList();
            }
        }

        public bool IsInRole(string role)
        {
            int id;
            return int.TryParse(role, out id) && GetRoles().Contains(id);
        }

        /// <summary>Writes one row of the user's activity log.</summary>
        public void SessionLog(int objectId, int activityTypeId, string description, string url)
        {
            int registryId = RegistryId;
            using (_db = GetDataContext())
            {
                _db.USER_SESSION_LOGs.InsertOnSubmit(new USER_SESSION_LOG
                {
                    USERNAME = _identity.Name,
                    STD_REGISTRY_ID = registryId,
                    OBJECT_ID = objectId,
                    STD_USERACTIVITYTYPE_ID = activityTypeId,
                    DESCRIPTION_TEXT = description,
                    URL = url,
                    LOG_DATE = _db.GetSystemDate()
                });
                _db.SubmitChanges();
            }
        }
    }
}
