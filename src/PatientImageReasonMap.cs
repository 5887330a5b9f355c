/*
 * Holds three plain data shapes. PatientImageAnalysis is an image-analysis record whose values are
 * set only through its constructor. PatientImageReviewMap links a review ID to an ID and a
 * description. PatientStudyCount pairs a patient ICN with a study count. The last two have public
 * setters and can be changed after construction.
 */
using System;

namespace EFR_Lib
{
    public class PatientImageAnalysis
    {
        /// <summary>
        /// The flags are nullable, so null is kept apart from false.
        /// </summary>
        public bool? ImagesInCprsFlag { get; }
        public bool? FragmentVerifiedFlag { get; }
        public bool? BoneFractureDocumentedFlag { get; }
        public bool? FragmentsInJointSpaceFlag { get; }
        public int? StandardImageFragmentSizeId { get; }
        public string JointSpace { get; }
        public string OtherObservations { get; }
        /// <summary>
        /// DateReviewed is nullable, so a record can exist without a review date.
        /// </summary>
        public DateTime? DateReviewed { get; }

        public PatientImageAnalysis(bool? imagesInCprsFlag, bool? fragmentVerifiedFlag, bool? boneFractureDocumentedFlag,
            bool? fragmentsInJointSpaceFlag, int? standardImageFragmentSizeId, string jointSpace, string otherObservations, DateTime? dateReviewed)
        {
            ImagesInCprsFlag = imagesInCprsFlag;
            FragmentVerifiedFlag = fragmentVerifiedFlag;
            BoneFractureDocumentedFlag = boneFractureDocumentedFlag;
            FragmentsInJointSpaceFlag = fragmentsInJointSpaceFlag;
            StandardImageFragmentSizeId = standardImageFragmentSizeId;
            JointSpace = jointSpace;
            OtherObservations = otherObservations;
            DateReviewed = dateReviewed;
        }
    }

    public class PatientImageReviewMap
    {
        /// <summary>
        /// Unlike PatientImageAnalysis, all three properties here can be reassigned after
        /// construction.
        /// </summary>
        public int PatientImageReviewId { get; set; }
        public int Id { get; set; }
        public string Description { get; set; }

        public PatientImageReviewMap(int patientImageReviewId, int id, string description)
        {
            PatientImageReviewId = patientImageReviewId;
            Id = id;
            Description = description;
        }
    }

    public class PatientStudyCount
    {
        public string PatientIcn { get; set; }
        /// <summary>
        /// The count is nullable, so an unset count stays apart from zero.
        /// </summary>
        public int? StudyCount { get; set; }
    }
}
