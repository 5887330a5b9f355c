using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EFR_Lib
{
    /// <summary>
    /// Utilities for working with html server controls.
    /// </summary>
    public static class HtmlUtilities
    {
        /// <summary>
        /// Gets positive int value from query string.
        /// </summary>
        public static int GetPositiveIntFromQueryString(HttpRequest request, string key)
        {
            // -1 is returned when the key is absent, so callers can test for a value below 1.
            int id = -1;
            if (request.QueryString[key] != null)
            {
                // A failed parse sets id to 0, not -1, so a non-numeric value comes back as 0; a
                // negative number in the query string is returned as it stands.
                int.TryParse(request.QueryString[key], out id);
            }
            return id;
        }

        /// <summary>
        /// Gets a string collection of the values of the selected list items.
        /// </summary>
        public static StringCollection GetCheckBoxListValues(bool selected, params CheckBoxList[] checkBoxLists)
        {
            var stringCollection = new StringCollection();
            foreach (var checkBoxList in checkBoxLists)
            {
                foreach (ListItem item in checkBoxList.Items)
                {
                    // Passing false collects the unchecked items instead; lists with no matching
                    // items just add nothing.
                    if (item.Selected == selected)
                    {
                        stringCollection.Add(item.Value);
                    }
                }
            }
            return stringCollection;
        }

        /// <summary>
        /// Clicks given button object when user of input type text presses enter key on that input type.
        /// </summary>
        public static string ClickButtonOnEnterKey(Page page, Control buttonToClick)
        {
            // The check uses the include registry while the script is registered as a block, so it
            // does not detect an earlier block registration; RegisterClientScriptBlock itself
            // ignores a repeat of the same type and key.
            if (!page.ClientScript.IsClientScriptIncludeRegistered("__ClickButtonOnEnterKeyScript"))
            {
                page.ClientScript.RegisterClientScriptBlock(page.GetType(), "__ClickButtonOnEnterKeyScript", ClickButtonOnEnterKeyScript);
            }
            // Meant for an input's onkeypress; the returned false from the script cancels the
            // default Enter handling after the button is clicked.
            return string.Format(CultureInfo.InvariantCulture, "return clickButton(event,'{0}')", buttonToClick.ClientID);
        }

        private const string ClickButtonOnEnterKeyScript = @"<script language=Javascript>
			function clickButton(e, buttonid){
			var bt = document.getElementById(buttonid); 
			if (typeof bt == 'object'){ 
					if(navigator.appName.indexOf('Netscape')>(-1)){ 
						if (e.keyCode == 13){ 
								bt.click(); 
								return false; 
						} 
					} 
					if (navigator.appName.indexOf('Microsoft Internet Explorer')>(-1)){ 
						if (event.keyCode == 13){ 
								bt.click(); 
								return false; 
						} 
					} 
				} 
			}
			</script>";
        /// <summary>
        /// Redirects to safe location.
        /// </summary>
        /// <param name="response"></param>
        public static void RedirectToSafeLocation(HttpResponse response)
        {
            // Redirect(string) ends the current response, so code after this call does not run.
            response.Redirect("Default.aspx");
        }
    }
}
