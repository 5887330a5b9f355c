/*
 * Carries the review data of one patient image as a read-only record: the constructor is its only
 * writer, since every setter is private. Apart from the two identifiers, each value-typed field is
 * nullable, so a missing value can be held. Strings may also be null, because nothing checks them.
 */
namespace EFR_Lib
{
    /// <summary>The review details of one patient image.</summary>
    public class PatientImageDetail
    {
        /// <summary>
        /// Copies each argument to the property of the same name, with no checks or defaults. Many
        /// parameters share a type (two nullable ints, four decimals, four bools, five strings), so
        /// swapping two of them still compiles and silently swaps those properties. Callers must
        /// keep this exact order.
        /// </summary>
        public PatientImageDetail(
            int patientImageId,
            int patientId,
            int? standardImageFragmentCountId,
            int? standardImageTypeId,
            decimal? largestFragmentLength,
            decimal? largestFragmentWidth,
            decimal? smallestFragmentLength,
            decimal? smallestFragmentWidth,
            bool? hasFragmentVerifiedFlag,
            bool? systemFragmentFlag,
            bool? hasBeenReviewedFlag,
            bool? includeInReportFlag,
            string studyId,
            string studyDescription,
            string comments,
            string imageReasonOtherText,
            string imageTypeOtherText)
        {
            PatientImageId = patientImageId;
            PatientId = patientId;
            StandardImageFragmentCountId = standardImageFragmentCountId;
            StandardImageTypeId = standardImageTypeId;
            LargestFragmentLength = largestFragmentLength;
            LargestFragmentWidth = largestFragmentWidth;
            SmallestFragmentLength = smallestFragmentLength;
            SmallestFragmentWidth = smallestFragmentWidth;
            HasFragmentVerifiedFlag = hasFragmentVerifiedFlag;
            SystemFragmentFlag = systemFragmentFlag;
            HasBeenReviewedFlag = hasBeenReviewedFlag;
            IncludeInReportFlag = includeInReportFlag;
            StudyId = studyId;
            StudyDescription = studyDescription;
            Comments = comments;
            ImageReasonOtherText = imageReasonOtherText;
            ImageTypeOtherText = imageTypeOtherText;
        }

        public int PatientImageId { get; private set; }
        public int PatientId { get; private set; }
        public int? StandardImageFragmentCountId { get; private set; }
        public int? StandardImageTypeId { get; private set; }
        /// <summary>
        /// Largest and smallest length and width are four separate values, and any of them may be
        /// null. Nothing here checks that the largest is at least the smallest.
        /// </summary>
        public decimal? LargestFragmentLength { get; private set; }
        public decimal? LargestFragmentWidth { get; private set; }
        public decimal? SmallestFragmentLength { get; private set; }
        public decimal? SmallestFragmentWidth { get; private set; }
        public bool? HasFragmentVerifiedFlag { get; private set; }
        public bool? SystemFragmentFlag { get; private set; }
        public bool? HasBeenReviewedFlag { get; private set; }
        public bool? IncludeInReportFlag { get; private set; }
        public string StudyId { get; private set; }
        public string StudyDescription { get; private set; }
        public string Comments { get; private set; }
        public string ImageReasonOtherText { get; private set; }
        public string ImageTypeOtherText { get; private set; }
    }
}
