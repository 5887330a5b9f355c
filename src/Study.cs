using System.Web;

namespace EFR_Lib
{
    /// <summary>
    /// One study of a patient as the study query service sends it; property names match the
    /// response's field names.
    /// </summary>
    public class Study
    {
        public string studyId { get; set; }
        public string patientICN { get; set; }
        public int imageCount { get; set; }
        public bool isSensitive { get; set; }
        public string studyClass { get; set; }
        public string studyType { get; set; }
        public string studyDescription { get; set; }
        public string procedureDescription { get; set; }
        public string specialtyDescription { get; set; }
        public string detailsUrl { get; set; }
        public string reportUrl { get; set; }
        public string manageUrl { get; set; }
        public string viewerUrl { get; set; }
        public string thumbnailUrl { get; set; }
        public string studyDate { get; set; }
        public string acquisitionDate { get; set; }

        /// <summary>Escapes the descriptive texts so they can be written into a JavaScript string.</summary>
        public void EncodeJsonStrings()
        {
            studyDescription = HttpUtility.JavaScriptStringEncode(studyDescription);
            procedureDescription = HttpUtility.JavaScriptStringEncode(procedureDescription);
            specialtyDescription = HttpUtility.JavaScriptStringEncode(specialtyDescription);
        }
    }
}
