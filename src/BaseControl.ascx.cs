using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;

namespace EFR_Lib
{
    public class BaseControl : System.Web.UI.UserControl
    {
        #region "Properties"

        /// <summary>
        /// Level control referral ID
        /// </summary>
        public int ReferralId { get; set; }

        UserAccountManager _currentUser;
        #endregion "Properties"

        #region "Methods"

        /// <summary>
        /// Create and log custom logging message
        /// </summary>
        /// <param name="objectId">Calling Parent Object's Id Value</param>
        /// <param name="userActivityType">See DVEIRUserActivityType enumeration for options</param>
        /// <param name="description">The Description of the Activity that took place</param>
        protected void CreateLoggingRecord(int objectId, DVEIRUserActivityType userActivityType, string description)
        {
            // The current principal must be a UserAccountManager; any other principal type makes
            // this cast throw InvalidCastException.
            this._currentUser = (UserAccountManager)HttpContext.Current.User;
            // The activity enum is stored as its integer value, and the requested raw URL is
            // recorded with the message, so the log shows which page raised the activity.
            this._currentUser.SessionLog(objectId, (int)userActivityType, description, Request.RawUrl);
        }

        #endregion "Methods"
    }
}
