/*
 * Reads and saves contact-log entries tied to EFR referrals through LINQ to SQL. Every query
 * starts from LinqAll, which keeps only logs joined to an EFR_REFERRAL. Each public method opens
 * its own data context, stores it in the shared _db field, applies SetLoadWith, and materialises
 * results before the context is disposed. SelectAll and SelectAllCount build one row per referral
 * for a paged list. SelectByID lists one referral's logs. SelectByContactID loads one entity,
 * which Update later writes back through a fresh context.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Dynamic;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;

namespace EFR_Lib
{
	/// <summary>
	/// Business Manager Class for CONTACT_LOG
	/// </summary>
    public class ContactLogManager : BaseBO
    {
		/// <summary>Default Constructor</summary>
		public ContactLogManager()
		{
			// Set the default sort
            this._defaultSortField = "ReferralId desc";
		}

        #region LinqAll

        /// <summary>
        /// Returns an IQueryable of the LINQ CONTACT_LOG
        /// </summary>
        /// <returns>
        /// IQueryable of the LINQ CONTACT_LOG
        /// </returns>
        private IQueryable<CONTACT_LOG> LinqAll()
        {
            // The inner join drops any contact log whose referral is missing or is not an
            // EFR_REFERRAL, so every query in this class sees only EFR contacts.
            var qryFilteredResult = from e in _db.CONTACT_LOGs
                                    join r in _db.REFERRALs.OfType<EFR_REFERRAL>() on e.REFERRAL_ID equals r.REFERRAL_ID
                                    select e;

            return qryFilteredResult;
        }

		/// <summary>
		/// Defines the child objects to prefetch with the 
		/// parent collection
		/// </summary>
		/// <returns>
		/// None
		/// </returns>
		private void SetLoadWith(RegistriesDataAccess db)
		{
			// LINQ to SQL only accepts load options before the context runs its first query, so
			// every caller invokes this right after creating the context.
			DataLoadOptions dlo = new DataLoadOptions();
			dlo.LoadWith<CONTACT_LOG>(e => e.REFERRAL);
			dlo.LoadWith<REFERRAL>(e => e.STD_REFERRALST);
            dlo.LoadWith<REFERRAL>(e => e.PATIENT);
			db.LoadOptions = dlo;

			//Added for performance
            //Added to prevent too many connections error.
			db.DeferredLoadingEnabled = false;
		}	

        #endregion


        #region SelectAll

        /// <summary>
        /// One row per referral for the summary list; property names here are what the dynamic sort
        /// string in SelectAll refers to.
        /// </summary>
        public class Contact
        {
            public int ReferralId { get; set; }
            public string PatientName { get; set; }
            public DateTime ReferralDate { get; set; }
            public string ReferralStatus { get; set; }
            public int NumberOfContacts { get; set; }
            public DateTime LastContactDate { get; set; }
            public string VAMC { get; set; }
            public string StationNumber { get; set; }
            public string PatientNameSort { get; set; }
        }

        /// <summary>
        /// Returns one page of referral summaries; startRow is a zero-based skip count, so startRow
        /// 20 with maxRows 10 yields rows 21 to 30.
        /// </summary>
        public IEnumerable<Contact> SelectAll(
            string searchValue,
            string sort,
            int startRow,
            int maxRows)
        {
            if (string.IsNullOrEmpty(sort))
            {
                // An empty sort falls back to "ReferralId desc", which is parsed by
                // System.Linq.Dynamic against Contact properties.
                sort = this._defaultSortField;
            }

            // The context is assigned to both the local and the _db field because LinqAll reads
            // _db; disposing the local ends the field's context too.
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                SetLoadWith(_db);

                // ToList runs the query while the context is still open; returning the bare query
                // would fail after disposal.
                return SelectAllLinqFilter(searchValue).OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
            }
        }

        /// <summary>
        /// Only searchValue affects the result; sort, startRow and maxRows are accepted but not
        /// used by this count.
        /// </summary>
        public int SelectAllCount(
            string searchValue,
            string sort,
            int startRow,
            int maxRows)
        {
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                SetLoadWith(_db);

                return SelectAllLinqFilter(searchValue).Count();
            }
        }

        private IQueryable<Contact> SelectAllLinqFilter(string value)
        {
            var qryFilteredResult = LinqAll();

            // A null or empty search matches every log; otherwise the patient's last name must
            // contain the text, so "mit" matches "Smith".
            qryFilteredResult = qryFilteredResult.Where(x => string.IsNullOrEmpty(value) || x.REFERRAL.PATIENT.LAST_NAME.Contains(value));

            // Grouping on the referral id together with its display fields yields one group per
            // referral, with those fields available from the key.
            var qryContactLog = from cl in qryFilteredResult
                                group cl by new
                                {
                                    cl.REFERRAL_ID,
                                    cl.REFERRAL.STD_REFERRALST.NAME,                                    
                                    cl.REFERRAL.REFERRAL_DATE,
                                    cl.REFERRAL.PATIENT.LAST_NAME,
                                    cl.REFERRAL.PATIENT.FIRST_NAME,
                                    cl.REFERRAL.PATIENT.MIDDLE_NAME,
                                    VAMCName = cl.REFERRAL.STD_INSTITUTION.NAME,
                                    StationNumber = cl.REFERRAL.STD_INSTITUTION.STATIONNUMBER
                                } into grp
                                select new Contact
                                {
                                    // LastContactDate is the newest CONTACT_DATE in the group, and
                                    // NumberOfContacts counts the logs, so three logs give 3.
                                    ReferralId = grp.Key.REFERRAL_ID,
                                    LastContactDate = (from x in grp orderby x.CONTACT_DATE descending select x).First().CONTACT_DATE.Value,
                                    NumberOfContacts = grp.Count(),                                    
                                    ReferralStatus = grp.Key.NAME,
                                    ReferralDate = grp.Key.REFERRAL_DATE.Value,                                    
                                    PatientName = (string.IsNullOrEmpty(grp.Key.MIDDLE_NAME) ? (grp.Key.LAST_NAME + ", " + grp.Key.FIRST_NAME) : grp.Key.LAST_NAME + ", " + grp.Key.FIRST_NAME + " " + grp.Key.MIDDLE_NAME),
                                    VAMC = grp.Key.VAMCName,
                                    StationNumber = grp.Key.StationNumber,
                                    PatientNameSort = grp.Key.LAST_NAME + " " + grp.Key.FIRST_NAME
                                };
            
            return qryContactLog;     
        }

        #endregion


        #region SelectByID

        /// <summary>
        /// Detail row for one contact; ContactDate is already a formatted string, not a DateTime.
        /// </summary>
        public class ContactLog
        {
            public int ContactId { get; set; }
            public string ContactName { get; set; }
            public string ContactInitiator { get; set; }
            public string ContactDate { get; set; }
            public string ContactReason { get; set; }
            public string ContactText { get; set; }
            public bool TelemedicinePatient { get; set; }
            public bool TelemedicineProvider { get; set; }
            public bool InpatientEvaluation { get; set; }
            public bool Followup { get; set; }
            public string ContactComments
            {
                get
                {
                    // Only the true flags contribute; with TelemedicinePatient and Followup set
                    // the result is "Telemedicine consultation with patient recommended, Follow-up
                    // needed", and with none set it is an empty string.
                    return string.Join(", ", (new string[] { 
                        this.TelemedicinePatient ? "Telemedicine consultation with patient recommended" : string.Empty,
                        this.TelemedicineProvider ? "Telemedicine consultation with provider recommended" : string.Empty,
                        this.Followup ? "Follow-up needed" : string.Empty, 
                        this.InpatientEvaluation ? "Inpatient Evaluation Recommended" : string.Empty}).Where(s => !String.IsNullOrEmpty(s)).ToArray());                                                                     
                }
            }
        }

        /// <summary>
        /// The id is a referral id, not a contact log id; the result holds all that referral's
        /// logs, newest first.
        /// </summary>
        public IEnumerable<ContactLog> SelectByID(int id)
        {
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                SetLoadWith(_db);
                
                return SelectByIDLinqFilter(id).OrderByDescending(c => c.CONTACT_DATE).Select(e =>
                    new ContactLog
                    {
                        ContactId = e.CONTACT_LOG_ID,
                        ContactName = e.CONTACT_LAST_NAME + ", " + e.CONTACT_FIRST_NAME,
                        ContactDate = String.Format("{0:g}", e.CONTACT_DATE.Value),
                        ContactReason = e.CONTACT_REASON_TEXT,
                        ContactText = e.CONTACT_MESSAGE_TEXT,
                        ContactInitiator = e.CREATEDBY,
                        TelemedicinePatient = e.TELEMEDICINE_PATIENT_FLAG,
                        TelemedicineProvider = e.TELEMEDICINE_PROVIDER_FLAG,
                        InpatientEvaluation = e.INPATIENT_EVAL_RECOM_FLAG,
                        Followup = e.FOLLOWUP_REQUIRED_FLAG
                    }
                ).ToList();
            }
        }

        private IQueryable<CONTACT_LOG> SelectByIDLinqFilter(
            int id)
        {
            var qryFilteredResult = LinqAll();

            qryFilteredResult = qryFilteredResult.Where(t => t.REFERRAL_ID == id);
            
            return qryFilteredResult;
        }

        #endregion


        #region SelectByContactID

        /// <summary>
        /// Loads one contact log by its own id, or null when none matches; SingleOrDefault throws
        /// if more than one row matches.
        /// </summary>
        public CONTACT_LOG SelectByContactID(
            int id)
        {
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                SetLoadWith(_db);

                CONTACT_LOG objToReturn =
                    this.SelectByContactIDLinqFilter(id).SingleOrDefault();

                if (objToReturn != null)
                {
                    // Called only on a found entity, before the context that loaded it is
                    // disposed.
                    objToReturn.SetAsChangeTrackingRoot(true);
                }

                return objToReturn;
            }
        }

        private IQueryable<CONTACT_LOG> SelectByContactIDLinqFilter(
            int id)
        {
            var qryFilteredResult = LinqAll();

            qryFilteredResult = from t in qryFilteredResult
                                where t.CONTACT_LOG_ID == id
                                select t;

            return qryFilteredResult;
        }

        #endregion


        #region Update

        /// <summary>
        /// Saves a contact log through a context separate from the one that loaded it, and returns
        /// its CONTACT_LOG_ID.
        /// </summary>
        public int Update(
            CONTACT_LOG contact)
		{
            using (RegistriesDataAccess db = _db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;

                // Hands the passed entity to the new context, so SubmitChanges has changes to
                // write.
                contact.SynchroniseWithDataContext(_db);

                BOSaveSuccessEventArgs e = new BOSaveSuccessEventArgs();
                e.SaveStatusArg = SaveStatus.None;

                try
                {
                    // ContinueOnConflict attempts every pending update and collects all conflicts
                    // before throwing ChangeConflictException.
                    _db.SubmitChanges(System.Data.Linq.ConflictMode.ContinueOnConflict);

                    e.SavedItemId = contact.CONTACT_LOG_ID;
                    e.SaveStatusArg = SaveStatus.Saved;
                }
                catch (System.Data.Linq.ChangeConflictException)
                {
                    // KeepChanges keeps this caller's values and refreshes the other members from
                    // the database; the changes are then submitted again.
                    _db.ChangeConflicts.ResolveAll(System.Data.Linq.RefreshMode.KeepChanges);
                    _db.SubmitChanges(System.Data.Linq.ConflictMode.ContinueOnConflict);

                    e.SavedItemId = contact.CONTACT_LOG_ID;
                    e.SaveStatusArg = SaveStatus.Saved;
                }

                // Listeners receive the saved id with status Saved; SaveStatus.None from the start
                // remains only if neither submit finishes, and then an exception ends the method
                // before this line.
                RaiseSaveEvent(this, e);
            }

            return contact.CONTACT_LOG_ID;
        }

        #endregion
    }
}
