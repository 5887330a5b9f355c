/*
 * Returns the imaging data export as a DataTable by handing the call to an
 * ImagingDataExportRepository that each manager creates once in its constructor.
 */
using System.Data;

namespace EFR_Lib
{
    public class PatientImagingDataExportManager
    {
        private readonly ImagingDataExportRepository _imagingDataExportRepository;

        public PatientImagingDataExportManager()
        {
            _imagingDataExportRepository = new ImagingDataExportRepository();
        }
        public DataTable GetImagingDataExport()
        {
            return _imagingDataExportRepository.GetImagingDataExport();
        }
    }
}
