/*
 * Reads one patient's diagnosis records with their institution, turns them into flat view rows and
 * returns them sorted by a field the caller names. LinqAll builds the base query,
 * SelectByPatientIDLinqFilter narrows it to one patient, and SelectByPatientID opens a data
 * context, projects, sorts and loads the rows. Both query helpers read the inherited _db field
 * when called, so they work only while SelectByPatientID has set it to an open context.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using System.Collections.Generic;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using System.ComponentModel;

namespace EFR_Lib
{
    [Serializable]
    [DataObject]
    public class RelatedDiagnosticsManager : BaseBO
    {
        /// <summary>
        /// The constructor only sets the fallback sort used when a caller passes no sort.
        /// </summary>
        public RelatedDiagnosticsManager()
        {
            // The sort is applied after projection, so this must name a RelatedDiagnosticsView
            // property rather than a table column.
            _defaultSortField = "ICDCode";
        }

        #region "Class(es)"

        /// <summary>
        /// Represents an instance of an EFR_ICD9_DIAG record
        /// </summary>
        public class RelatedDiagnosticsView
        {
            #region "Fields"

            /// <summary>
            /// EFR_ICD9_DIAG.ICD9DIS_ID
            /// </summary>
            public int ID { get; set; }

            /// <summary>
            /// EFR_ICD9_DIAG.ICD9_CODE
            /// </summary>
            public string ICDCode { get; set; }

            /// <summary>
            /// EFR_ICD9_DIAG.ICD_CODESET
            /// </summary>
            public int ICDCodeSet { get; set; }

            /// <summary>
            /// EFR_ICD9_DIAG.ICD9_CODE_NAME
            /// </summary>
            public string ICDCodeName { get; set; }

            /// <summary>
            /// EFR_ICD9_DIAG.ENCOUNTER_DATETIME
            /// </summary>
            public DateTime? EncounterDate { get; set; }

            /// <summary>
            /// STD_INSTITUTION.STATIONNUMBER
            /// </summary>
            public string SiteCode { get; set; }

            /// <summary>
            /// STD_INSTITUTION.NAME
            /// </summary>
            public string FacilityName { get; set; }

            #endregion "Fields"
        }

        #endregion "Class(es)"

        #region "Linq"

        /// <summary>
        /// Base Linq Query Expression
        /// </summary>
        /// <returns>IQueryable(EFR_ICD9_DIAG)</returns>
        IQueryable<EFR_ICD9_DIAG> LinqAll()
        {
            // Returns a deferred query; no database call happens until something enumerates it.
            return (from e in _db.EFR_ICD9_DIAGs
                    select e);
        }

        /// <summary>
        /// Select a list of EFR_ICD9_DIAG records, where PATIENT_ID=PatientID.
        /// </summary>
        /// <param name="PatientID">EFR_ICD9_DIAG.PATIENT_ID</param>
        /// <returns>IQueryable(EFR_ICD9_DIAG)</returns>
        IQueryable<EFR_ICD9_DIAG> SelectByPatientIDLinqFilter(int PatientID)
        {
            // Adds the patient filter to the base query; the result is still deferred.
            return (from e in LinqAll()
                    where e.PATIENT_ID == PatientID
                    select e);
        }

        #endregion "Linq"

        #region "Methods"

        /// <summary>
        /// Retrieve a list RelatedDiagnosticsView(EFR_ICD9_DIAG) by EFR_ICD9_DIAG.PATIENT_ID using LINQ
        /// </summary>
        /// <param name="PatientID">EFR_ICD9_DIAG.PATIENT_ID</param>
        /// <param name="sort">Sort Order Parameter</param>
        /// <returns>IEnumerable(RelatedDiagnosticsView)</returns>
        public IEnumerable<RelatedDiagnosticsView> SelectByPatientID(int PatientID, string sort)
        {
            // A null or empty sort falls back to the default, so "" becomes "ICDCode".
            if ((string.IsNullOrEmpty(sort)))
            {
                sort = this._defaultSortField;
            }
            // The using block disposes the context on exit, and _db keeps pointing at that
            // disposed context afterwards.
            using (this._db = GetDataContext())
            {
                // The string OrderBy from System.Linq.Dynamic reads sort as an expression over
                // view properties, such as "EncounterDate desc". ToList runs the query before the
                // context is disposed; returning the bare query would fail when enumerated later.
                return (from e in SelectByPatientIDLinqFilter(PatientID)
                        select new RelatedDiagnosticsView
                               {
                                   ID = e.ICD9DIS_ID,
                                   ICDCode = e.ICD9_CODE,
                                   ICDCodeSet = e.ICD_CODESET,
                                   ICDCodeName = e.ICD9_CODE_NAME,
                                   EncounterDate = e.ENCOUNTER_DATETIME,
                                   SiteCode = e.STD_INSTITUTION.STATIONNUMBER,
                                   FacilityName = e.STD_INSTITUTION.NAME
                               }).OrderBy(sort).ToList();
            }
        }

        #endregion "Methods"
    }
}
