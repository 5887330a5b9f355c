// J17: the web and utility helpers that need no database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;

namespace EFR_Lib.Tests
{
    // J17: HtmlUtilities and the session items, against an HttpContext as a page has it.
    public class WebHelperTests
    {
        // Under Mono outside a web host, once an HttpRequest exists ConfigurationManager no longer
        // reads the test App.config, which the database tests need. So whatever makes a request,
        // page or response runs in its own AppDomain, set up as the web application "/": it gets
        // "arg" and leaves "result".
        private static string InWebDomain(object arg, CrossAppDomainDelegate call)
        {
            var domain = AppDomain.CreateDomain("J17web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData(".appVPath", "/");
                domain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                domain.SetData("arg", arg);
                domain.DoCallBack(call);
                return (string)domain.GetData("result");
            }
            finally { AppDomain.Unload(domain); }
        }

        private static object Arg { get { return AppDomain.CurrentDomain.GetData("arg"); } }
        private static void Result(object value) { AppDomain.CurrentDomain.SetData("result", Convert.ToString(value)); }

        private static HttpContext NewContext(string query)
        {
            var context = HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", query), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return context;
        }

        // J17: present and numeric -> the number as written; absent -> -1; not a number -> 0.
        [Theory]
        [InlineData("id=7", "7")]
        [InlineData("id=-3", "-3")]
        [InlineData("other=7", "-1")]
        [InlineData("id=abc", "0")]
        public void PositiveIntFromQueryString(string query, string expected)
        {
            Assert.Equal(expected, InWebDomain(query, () =>
                Result(HtmlUtilities.GetPositiveIntFromQueryString(NewContext((string)Arg).Request, "id"))));
        }

        // J17: values of the checked (or, with false, the unchecked) items of every list, in order.
        [Theory]
        [InlineData(true, "a2,b1")]
        [InlineData(false, "a1,b2")]
        public void CheckBoxListValues(bool selected, string expected)
        {
            var first = new CheckBoxList();
            first.Items.AddRange(new[] { new ListItem("a1"), new ListItem("a2") { Selected = true } });
            var second = new CheckBoxList();
            second.Items.AddRange(new[] { new ListItem("b1") { Selected = true }, new ListItem("b2") });
            Assert.Equal(expected, string.Join(",", HtmlUtilities.GetCheckBoxListValues(selected, first, second).Cast<string>()));
        }

        // J17: the onkeypress handler names the button, and the script it calls is on the page.
        [Fact]
        public void ClickButtonOnEnterKey()
        {
            Assert.Equal("return clickButton(event,'Send') True", InWebDomain(null, () =>
            {
                var page = new Page();
                var button = new Button { ID = "Send" };
                page.Controls.Add(button);
                string handler = HtmlUtilities.ClickButtonOnEnterKey(page, button);
                Result(handler + " " + page.ClientScript.IsClientScriptBlockRegistered(page.GetType(), "__ClickButtonOnEnterKeyScript"));
            }));
        }

        // J17: sends the browser to the start page.
        [Fact]
        public void RedirectToSafeLocation()
        {
            Assert.Equal("302 /Default.aspx", InWebDomain(null, () =>
            {
                var response = NewContext("").Response;
                HtmlUtilities.RedirectToSafeLocation(response);
                Result(response.StatusCode + " " + response.RedirectLocation);
            }));
        }

        // J17: the session items round-trip through the session, as pages keep them.
        [Fact]
        public void SessionItemsRoundTripThroughSession()
        {
            Assert.Equal("Smith True", InWebDomain(null, () =>
            {
                var session = NewContext("").Session;
                var ids = new List<int> { 4, 5 };
                session["name"] = SessionItemFactory.Create("Smith");
                session["ids"] = SessionItemFactory.Create(ids);
                Result(SessionItemValue.Get(HttpContext.Current.Session["name"]) + " "
                    + ReferenceEquals(ids, SessionItemReference<List<int>>.Get(HttpContext.Current.Session["ids"])));
            }));
        }

        // J17: they are serializable, so out-of-process session state can store them.
        [Fact]
        public void SessionItemsSurviveSessionSerialization()
        {
            var items = new SessionStateItemCollection();
            items["name"] = SessionItemFactory.Create("Smith");
            items["ids"] = SessionItemFactory.Create(new List<int> { 4, 5 });
            var stream = new MemoryStream();
            items.Serialize(new BinaryWriter(stream));
            var restored = SessionStateItemCollection.Deserialize(new BinaryReader(new MemoryStream(stream.ToArray())));
            Assert.Equal("Smith", SessionItemValue.Get(restored["name"]));
            Assert.Equal(new[] { 4, 5 }, SessionItemReference<List<int>>.Get(restored["ids"]));
        }

        // J17: a missing entry or an item of another kind reads as null/default, not an exception.
        [Fact]
        public void SessionItemsOfAnotherKindReadAsNull()
        {
            Assert.Null(SessionItemValue.Get(null));
            Assert.Null(SessionItemValue.Get(SessionItemFactory.Create<string>("Smith")));
            Assert.Null(SessionItemReference<List<int>>.Get(SessionItemFactory.Create("Smith")));
            Assert.Equal(0, SessionItemReference<int>.Get(SessionItemFactory.Create(7L)));
        }
    }

    // J17: the plain helpers.
    public class UtilityTests
    {
        // J17: left-padded with spaces to the length; a longer input is kept whole.
        [Theory]
        [InlineData("abc", 5, "  abc")]
        [InlineData("abcdef", 3, "abcdef")]
        public void PaddedString(string input, int length, string expected)
        {
            Assert.Equal(expected, StringUtility.GetPaddedString(input, length));
        }

        // J17: only a whole-path match, ignoring case; no list or no uri allows nothing.
        [Theory]
        [InlineData("/api/studies", "http://h/API/Studies?x=1", true)]
        [InlineData("/api/studies", "http://h/api/studies/1", false)]
        [InlineData("", "http://h/api/studies", false)]
        [InlineData(null, "http://h/api/studies", false)]
        [InlineData("/api/studies", null, false)]
        public void ValidPathSource(string sources, string uri, bool expected)
        {
            var list = sources == null ? null : sources.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(expected, UriUtility.IsValidPathSource(list, uri == null ? null : new Uri(uri)));
        }

        // J17: as the imaging check uses it: every wanted ICN already among the cached keys.
        [Theory]
        [InlineData("a,b,c", "c,a", true)]
        [InlineData("a,b", "a,d", false)]
        [InlineData("a", "", true)]
        public void ContainsAllItems(string cached, string wanted, bool expected)
        {
            Func<string, List<string>> split = s => s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Assert.Equal(expected, split(cached).ContainsAllItems(split(wanted)));
        }

        // J17: base64 of "user:password" in ISO-8859-1 (one byte per accented letter).
        [Theory]
        [InlineData("user", "pass", "dXNlcjpwYXNz")]
        [InlineData("jos\u00e9", "p\u00e4ss", "am9z6Tpw5HNz")]
        public void SimpleAuthorizationHeader(string user, string password, string expected)
        {
            Assert.Equal(expected, AuthHelper.GetEncodedSimpleAuthorizationHeader(user, password));
        }

        // J17: a token up to 9192 characters comes back as it is; empty or longer is refused.
        [Theory]
        [InlineData(9192, true)]
        [InlineData(9193, false)]
        [InlineData(0, false)]
        [InlineData(-1, false)]
        public void ApiToken(int length, bool valid)
        {
            string token = length < 0 ? null : new string('t', length);
            Func<string> call = () => new ApiTokenValidator().ValidateAndReturnToken(token);
            if (valid)
                Assert.Same(token, call());
            else
                Assert.Equal("TokenValidator: invalid token.", Assert.Throws<Exception>(call).Message);
        }

        // J17: ContactComments joins the set flags in a fixed order.
        [Theory]
        [InlineData(false, false, false, false, "")]
        [InlineData(true, false, true, false, "Telemedicine consultation with patient recommended, Follow-up needed")]
        [InlineData(true, true, true, true, "Telemedicine consultation with patient recommended, Telemedicine consultation with provider recommended, Follow-up needed, Inpatient Evaluation Recommended")]
        public void ContactComments(bool patient, bool provider, bool followup, bool inpatient, string expected)
        {
            var log = new ContactLogManager.ContactLog { TelemedicinePatient = patient, TelemedicineProvider = provider, Followup = followup, InpatientEvaluation = inpatient };
            Assert.Equal(expected, log.ContactComments);
        }

        // J17: as the kit queue uses it: one kit per workflow case activity, the first kept.
        [Fact]
        public void DistinctKitsByActivity()
        {
            var kits = new[] { 1, 1, 2 }.Select((id, i) => new LabInProcessKitDetails { ActivityId = id, PatientName = "ABC"[i].ToString() });
            Assert.Equal(new[] { "A", "C" }, kits.Distinct(new WorkflowCaseActivityComparer()).Select(k => k.PatientName));
        }
    }

    // J17: the study query answer, as StudyService reads it.
    public class StudyTests
    {
        private static Study NewStudy(string type, string description = "x")
        {
            return new Study { studyType = type, studyDescription = description };
        }

        // J17: valid JSON is read into studies; fields the type lacks are allowed, and null where
        // the field's type allows it.
        [Fact]
        public void DeserializeAndValidateStudies()
        {
            var response = JsonSchemaValidator.DeserializeAndValidate<StudyQueryResponse>(
                "{\"studies\":[{\"studyId\":\"s1\",\"patientICN\":\"1V1\",\"imageCount\":3,\"isSensitive\":false,\"studyClass\":null,\"studyType\":\"IMAGE\","
                + "\"studyDescription\":\"d\",\"procedureDescription\":null,\"specialtyDescription\":null,\"detailsUrl\":null,\"reportUrl\":null,\"manageUrl\":null,"
                + "\"viewerUrl\":null,\"thumbnailUrl\":null,\"studyDate\":\"2020-01-02T03:04:05\",\"acquisitionDate\":null,\"extra\":1}]}");
            var study = Assert.Single(response.studies);
            Assert.Equal("s1", study.studyId);
            Assert.Equal(3, study.imageCount);
            Assert.Equal("2020-01-02T03:04:05", study.studyDate);
            Assert.Null(JsonSchemaValidator.DeserializeAndValidate<StudyQueryResponse>("{\"studies\":null}").studies);
        }

        // J17: JSON that the serializer can read but that breaks the schema is refused, the
        // message naming each violation.
        [Fact]
        public void InvalidJsonIsRefused()
        {
            var error = Assert.Throws<Exception>(() => JsonSchemaValidator.DeserializeAndValidate<StudyQueryResponse>(
                "{\"studies\":[{\"studyId\":5,\"imageCount\":\"3\"}]}"));
            Assert.StartsWith("JsonSchemaValidator: Invalid Json Response: ", error.Message);
            Assert.Contains("studies[0].studyId", error.Message);
            Assert.Contains("studies[0].imageCount", error.Message);

            // Every property is required.
            error = Assert.Throws<Exception>(() => JsonSchemaValidator.DeserializeAndValidate<StudyQueryResponse>(
                "{\"studies\":[{\"studyId\":\"Q-5\",\"imageCount\":3,\"isSensitive\":false,\"studyType\":\"IMAGE\"}]}"));
            Assert.StartsWith("JsonSchemaValidator: Invalid Json Response: ", error.Message);
            Assert.Contains("studyDate", error.Message);
            error = Assert.Throws<Exception>(() => JsonSchemaValidator.DeserializeAndValidate<StudyQueryResponse>("{}"));
            Assert.Contains("studies", error.Message);
        }

        // J17: only the study query answer is a supported type.
        [Fact]
        public void UnsupportedTypeIsRefused()
        {
            var error = Assert.Throws<Exception>(() => JsonSchemaValidator.DeserializeAndValidate<Study>("{}"));
            Assert.Equal("JsonSchemaValidator: Type not spported.", error.Message);
        }

        // J17: IMAGE studies in any case are kept and their texts escaped for JavaScript.
        [Fact]
        public void EncodedImageStudies()
        {
            var studies = new ImageStudies(new[] { NewStudy("image", "Chest \"PA\"\\lat"), NewStudy("DOCUMENT"), NewStudy("IMAGE") });
            var images = studies.EncodedImageStudies;
            Assert.Equal(2, images.Length);
            Assert.Equal("Chest \\\"PA\\\"\\\\lat", images[0].studyDescription);
            Assert.Equal(2, studies.ImageStudyCount);
        }

        // J17: no studies at all -> null; studies but no images -> empty/0.
        [Theory]
        [InlineData(null, true)]
        [InlineData("", true)]
        [InlineData("DOCUMENT", false)]
        public void NoImageStudies(string type, bool none)
        {
            var studies = new ImageStudies(type == null ? null : type == "" ? new Study[0] : new[] { NewStudy(type) });
            Assert.Equal(none ? null : "", studies.EncodedImageStudies == null ? null : string.Concat(studies.EncodedImageStudies.Select(s => s.studyId)));
            Assert.Equal(none ? (int?)null : 0, studies.ImageStudyCount);
        }
    }
}
