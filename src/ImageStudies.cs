/*
 * Keeps the studies whose studyType equals IMAGE, ignoring case. On the first read of
 * EncodedImageStudies it encodes their JSON strings and caches the filtered array. ImageStudyCount
 * filters the raw array again on every call and encodes nothing. Both return null when the source
 * array is null or empty.
 */
using System.Linq;

namespace EFR_Lib
{
    public class ImageStudies
    {
        private const string STUDY_TYPE_IMAGE = "IMAGE";

        private readonly Study[] _studies;
        private Study[] _encodedImageStudies;

        public ImageStudies(Study[] studies)
        {
            _studies = studies;
        }

        /// <summary>
        /// Keeps only studies whose type is IMAGE in any letter case and encodes their JSON strings
        /// in place on the first read; later reads return the same encoded studies.
        /// </summary>
        public Study[] EncodedImageStudies
        {
            get
            {
                // An empty filtered array is non-null, so it is cached too. A null or empty source
                // returns null, caches nothing and is checked again on the next read.
                if (_encodedImageStudies != null) return _encodedImageStudies;
                if (_studies != null && _studies.Any())
                {
                    // Equals is called on each study's studyType, so every study needs a non-null
                    // studyType. Where is lazy, so the foreach and ToArray below each run the
                    // filter again.
                    var imageStudies = _studies.Where(s => s.studyType.Equals(STUDY_TYPE_IMAGE, System.StringComparison.OrdinalIgnoreCase));
                    if (imageStudies != null && imageStudies.Any())
                    {
                        foreach (var study in imageStudies)
                        {
                            study.EncodeJsonStrings();
                        }
                    }

                    return _encodedImageStudies = imageStudies.ToArray();
                }

                return null;
            }
        }

        public int? ImageStudyCount
        {
            get
            {
                if (_studies != null && _studies.Any())
                {
                    // This gives 0 when the source has studies but none of type IMAGE, and null
                    // only when the source array is null or empty.
                    return _studies.Where(s => s.studyType.Equals(STUDY_TYPE_IMAGE, System.StringComparison.OrdinalIgnoreCase)).Count();
                }

                return null;
            }
        }
    }
}
