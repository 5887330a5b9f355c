// J15: the reference range web service over HTTP in xsp4. J16: activity logging from a control on a page.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json.Linq;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using Xunit;

namespace EFR_Lib.Tests
{
    public class WebTests : RegistryTest
    {
        // J15: a stored pair answers its unit and range; a pair with none stored (test and analyte
        // both exist) answers unit 0 and empty strings. The script-service JSON call a page makes.
        [Theory]
        [InlineData(1, 1, 2, "ug/g creatinine", "0.000-0.050")]
        [InlineData(1, 3, 0, "", "")]
        public void GetUnitAndReferenceRange_OverHttp(int testId, int analyteId, int unitId, string unitName, string range)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                string answer = web.UploadString(ConfigurationManager.AppSettings["WebUrl"] + "ReferenceRangeTestUnits.asmx/GetUnitAndReferenceRange",
                    "{\"testId\":" + testId + ",\"analyteId\":" + analyteId + "}");
                JToken d = JObject.Parse(answer)["d"];
                Assert.Equal(Tuple.Create(unitId, unitName, range), Tuple.Create((int)d["UnitId"], (string)d["UnitName"], (string)d["RefRange"]));
            }
        }

        private class LoggingControl : BaseControl
        {
            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                CreateLoggingRecord(4016, DVEIRUserActivityType.Update, (string)AppDomain.CurrentDomain.GetData("description"));
            }
        }

        // J16: a control on a page logs the activity as the signed-in user, with the page's raw URL.
        // The page runs as Mono hosts a web application: in its own app domain, marked hosted, on
        // the web root of the WebRoot setting (relative to the test folder), whose Web.config names
        // the database.
        [Fact]
        public void CreateLoggingRecord_FromControlOnPage()
        {
            string description = "J16 " + Guid.NewGuid();
            AppDomain web = AppDomain.CreateDomain("J16web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                web.SetData(".:!MonoAspNetHostedApp!:.", "yes");
                web.SetData(".appVPath", "/");
                web.SetData(".appPath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["WebRoot"])));
                web.SetData("description", description);
                web.DoCallBack(() =>
                {
                    var context = new HttpContext(new HttpRequest("", "http://localhost/EFR/Referral.aspx", "id=4016"), new HttpResponse(TextWriter.Null));
                    context.User = new UserAccountManager(@"VA\tester", "EFR");
                    HttpContext.Current = context;
                    var page = new Page();
                    page.Controls.Add(new LoggingControl());
                    page.ProcessRequest(context);
                });
            }
            finally
            {
                AppDomain.Unload(web);
            }
            using (var db = new RegistriesDataAccess(ConfigurationManager.ConnectionStrings["RegistryConnectionString"].ConnectionString))
            {
                USER_SESSION_LOG row = db.USER_SESSION_LOGs.Single(r => r.DESCRIPTION_TEXT == description);
                Assert.Equal(Tuple.Create(@"VA\tester", 1, 4016, 3, "/EFR/Referral.aspx?id=4016"),
                    Tuple.Create(row.USERNAME, row.STD_REGISTRY_ID, row.OBJECT_ID, row.STD_USERACTIVITYTYPE_ID, row.URL));
            }
        }
    }
}
