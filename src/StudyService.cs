/*
 * Queries a remote study endpoint for patients' imaging studies and hands stored studies to a
 * repository. Each query gets a token for the user, turns it into request headers, posts a JSON
 * body holding the patient ICN to the endpoint from the cached configuration, and deserializes the
 * reply through JsonSchemaValidator. GetStudiesForPatient returns one patient's response, while
 * CheckPatientsForImages queries many patients in parallel and returns only study counts.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using Newtonsoft.Json;
using System.Net;
using System.Linq;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
namespace EFR_Lib
{
    public class StudyService
    {
        AuthService _authService;
        AuthService Auth
        {
            get
            {
                if (_authService == null)
                {
                    _authService = new AuthService();
                }

                return _authService;
            }
        }

        PatientImageRepository _patientImageRepository;
        PatientImageRepository ImageRepository
        {
            get
            {
                if (_patientImageRepository == null)
                {
                    _patientImageRepository = new PatientImageRepository();
                }

                return _patientImageRepository;
            }
        }

        VistaImagingConfigurationService _vistaImagingConfigurationService;
        VistaImagingConfigurationService ConfigurationService
        {
            get
            {
                if (_vistaImagingConfigurationService == null)
                {
                    _vistaImagingConfigurationService = new VistaImagingConfigurationService();
                }

                return _vistaImagingConfigurationService;
            }
        }

        public StudyService()
        {
            _patientImageRepository = new PatientImageRepository();
        }

        public StudyQueryResponse GetStudiesForPatient(string patientIcn, string userId)
        {
            StudyQueryResponse response = null;
            // The token and body are built outside the try, so a failure getting the token reaches
            // the caller instead of being swallowed by the WebException catch.
            var headers = AuthService.GetAuthRequestHeaders(Auth.GetToken(userId).Value);
            var json = GetRequestAsBytes(patientIcn);
            try
            {
                string content = WebRequestor.Post(ConfigurationService.GetConfiguration().StudyQueryEndpoint, json, userId, headers);

                // A schema failure throws a plain Exception, which the WebException catch does not
                // handle, so it reaches the caller; a web failure returns null.
                response = JsonSchemaValidator.DeserializeAndValidate<StudyQueryResponse>(content);
                if (response != null)
                {
                    response.studies = new ImageStudies(response.studies).EncodedImageStudies;
                }
            }
            catch (WebException)
            {
                // ignore missing data
            }

            return response;
        }

        public IEnumerable<PatientStudyCount> CheckPatientsForImages(IEnumerable<string> patientIcns, string userId)
        {
            var accessToken = Auth.GetToken(userId);
            // ThreadLocal builds one header collection per worker thread from the single shared
            // token, so parallel requests never share a NameValueCollection instance.
            using (ThreadLocal<NameValueCollection> headers = new ThreadLocal<NameValueCollection>(() => AuthService.GetAuthRequestHeaders(accessToken.Value)))
            {
                // Pushes come from many threads; ToList returns them in reverse push order, which
                // follows thread scheduling, not input order.
                var patientImageCounts = new ConcurrentStack<PatientStudyCount>();
                Parallel.ForEach(patientIcns, patientIcn =>
                {
                    // A WebException for one ICN only drops that patient from the results; any
                    // other exception stops the loop and surfaces from Parallel.ForEach as an
                    // AggregateException.
                    try
                    {
                        var json = JsonConvert.SerializeObject(new StudyQueryRequest { patientICN = patientIcn });
                        var body = System.Text.Encoding.UTF8.GetBytes(json);

                        string content = WebRequestor.Post(ConfigurationService.GetConfiguration().StudyQueryEndpoint, body, userId, headers.Value);
                        StudyQueryResponse response = JsonSchemaValidator.DeserializeAndValidate<StudyQueryResponse>(content);
                        PatientStudyCount patientCount = new PatientStudyCount { PatientIcn = patientIcn, StudyCount = new ImageStudies(response.studies).ImageStudyCount };
                        patientImageCounts.Push(patientCount);
                    }
                    catch (WebException)
                    {
                        // ignore missing data
                    }
                });
                return patientImageCounts.ToList();
            }
        }

        byte[] GetRequestAsBytes(string patientIcn)
        {
            string json = JsonConvert.SerializeObject(new StudyQueryRequest { patientICN = patientIcn });
            return Encoding.UTF8.GetBytes(json);
        }

        public void InsertUpdateStudies(IEnumerable<Study> studies)
        {
            ImageRepository.InsertUpdateStudies(studies);
        }
    }

}
