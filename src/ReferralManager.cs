/*
 * Reads and updates referral records through LINQ to SQL, returning them as entities or as flat
 * result rows for lists, and runs the auto-triage stored procedures. Every public method assigns a
 * fresh data context to the shared `_db` field inside a `using` block, so each call gets its own
 * context and disposes it before returning. The query methods build on `LinqAll`, which narrows
 * the referral table to `EFR_REFERRAL` rows. Load options are set before any query runs on the new
 * context, so related rows come back with the referral. Results are materialised before the
 * context is disposed.
 */
using System;
using System.Data.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;
using VeteransAffairs.Registries.Enumerations;
 
namespace EFR_Lib
{
	public class ReferralManager : BaseBO
	{
		#region Contructors...

		/// <summary>
		/// `_defaultSortField` is a Dynamic LINQ ordering string, so the list methods sort newest
		/// referral id first when the caller passes no sort.
		/// </summary>
		public ReferralManager() 
		{
			_defaultSortField = "REFERRAL_ID desc";
		}

		#endregion

		#region Generic Get all

		/// <summary>
		/// `OfType` keeps only the `EFR_REFERRAL` subtype from the shared `REFERRALs` table, so
		/// every query built on this returns only that type.
		/// </summary>
		private IQueryable<EFR_REFERRAL> LinqAll()
		{
			var retval = from e in _db.REFERRALs.OfType<EFR_REFERRAL>()
				select e;
			return retval;
		}

		/// <summary>
		/// Sets up eager loading for a referral graph: patient, institution and its parent, status,
		/// reminder class, details with health factors, and workflow cases with their tracking
		/// rows, activities, type and state. LINQ to SQL rejects `LoadOptions` once the context has
		/// returned results, so this must run right after the context is created and before the
		/// first query.
		/// </summary>
		private void SetLoadWith(RegistriesDataAccess db)
		{
			var dlo = new DataLoadOptions();
			dlo.LoadWith<EFR_REFERRAL>(e => e.PATIENT);
			dlo.LoadWith<PATIENT>(e => e.VTA_PATIENTs);
			dlo.LoadWith<EFR_REFERRAL>(e => e.STD_INSTITUTION);
			dlo.LoadWith<EFR_REFERRAL>(e => e.STD_REFERRALST);
			dlo.LoadWith<EFR_REFERRAL>(e => e.STD_REMINDERCLASS);
			dlo.LoadWith<STD_INSTITUTION>(e => e.STD_INSTITUTION_PARENT); 

            dlo.LoadWith<EFR_REFERRAL>(e => e.REFERRAL_DETAILs); 
            dlo.LoadWith<EFR_REFERRAL>(e => e.WKF_CASEs); 
            dlo.LoadWith<WKF_CASE>(e => e.TBI_TRACKINGs); 
            dlo.LoadWith<WKF_CASE>(e => e.WKF_CASE_ACTIVITies); 
            dlo.LoadWith<WKF_CASE>(e => e.STD_WKFCASETYPE);
            dlo.LoadWith<WKF_CASE>(e => e.STD_WKFCASEST);
            dlo.LoadWith<REFERRAL_DETAIL>(e => e.STD_HEALTHFACTOR); 
			db.LoadOptions = dlo;
			// With deferred loading off, any association not listed above stays unloaded rather
			// than being fetched lazily once the context is gone.
			db.DeferredLoadingEnabled = false;
		}

		/// <summary>
		/// Lighter load options for the per-patient list: only patient and contact logs. Deferred
		/// loading is left as it is.
		/// </summary>
		private void SetPatientWorkflowsLoadWith(RegistriesDataAccess db)
		{
			var dlo = new DataLoadOptions();
			dlo.LoadWith<EFR_REFERRAL>(e => e.PATIENT);
			dlo.LoadWith<EFR_REFERRAL>(e => e.CONTACT_LOGs);
			db.LoadOptions = dlo;
		}
		#endregion

		#region Select by sort and page

		/// <summary>
		/// Dynamic LINQ sorts by the `sort` string, then skips `startRow` rows and takes `maxRows`.
		/// For example, `startRow` 20 and `maxRows` 10 gives rows 21 to 30.
		/// </summary>
		public IEnumerable<EFR_REFERRAL> Select(string sort, int startRow, int maxRows)
		{
			if (string.IsNullOrEmpty(sort))
				sort = _defaultSortField;
			using (_db = GetDataContext())
			{
				SetLoadWith(_db);
                // `ToList` runs the query while the context is still open; a deferred query would
                // run only after `using` had disposed `_db`.
                IEnumerable<EFR_REFERRAL> retval = SelectLinqFilter().OrderBy(sort).Skip(startRow).Take(maxRows).ToList();
				return retval;
			}
		}

		public Int32 SelectCount(string sort, int startRow, int maxRows)
		{
			using (_db = GetDataContext())
			{
				SetLoadWith(_db);
                // Counts every referral that `SelectLinqFilter` returns, which is the total row
                // count for paging.
                return SelectLinqFilter().Count();
			}
		}

		#endregion

		#region LINQ filter clause - Select all items sorted by filter parameter

		/// <summary>
		/// Currently returns `LinqAll` unchanged, so `Select` and `SelectCount` page over all
		/// referrals.
		/// </summary>
		private IQueryable<EFR_REFERRAL> SelectLinqFilter()
		{
			return LinqAll();
		}

		#endregion

        #region Method to get a patient referralStatus by its referral Id ( individual ).

        public STD_REFERRALST getReferralStatusByReferralID(int id)
        {
            STD_REFERRALST retval = null;
            using (_db = GetDataContext())
            {
                SetLoadWith(_db);
                // Joins the status table to the referral with this id and returns its status. The
                // result is null if there is no such referral. `SingleOrDefault` throws if the
                // join yields more than one row.
                retval = (from rst in _db.STD_REFERRALSTs
                          join refs in _db.REFERRALs.OfType<EFR_REFERRAL>().Where(r => r.REFERRAL_ID == id)
                          on rst.ID equals refs.STD_REFERRALSTS_ID
                          select rst).SingleOrDefault();
            }
            return retval;
        }

        #endregion

        #region Method to get a referral by its referral ID ( individual ).

        /// <summary>
        /// Returns null when no referral has this id. With `SetLoadWith` applied, the returned
        /// entity carries the related rows those options list.
        /// </summary>
        public EFR_REFERRAL getReferralByReferralID(int id)
        {
            EFR_REFERRAL retval = null;
            using (_db=GetDataContext())
            {
                SetLoadWith(_db);
                retval = _db.REFERRALs.
                    OfType<EFR_REFERRAL>().
                    Where(refr => refr.REFERRAL_ID==id).
                    FirstOrDefault();
            }
            return retval;
        }

        #endregion

        #region Method to get a patient by its referral Id ( individual ).

        /// <summary>
        /// Returns the referral's patient, or null when the referral id does not exist.
        /// </summary>
        public PATIENT GetPatientByReferralId(int id)
        {
            PATIENT retval = null;
            using (_db = GetDataContext())
            {
                retval = _db.REFERRALs.
                    OfType<EFR_REFERRAL>().
                    Where(refs => refs.REFERRAL_ID == id).Select(refs => refs.PATIENT).FirstOrDefault();
            }
            return retval;
        }

        /// <summary>
        /// A positive `referralId` takes precedence, and the patient is read through that referral.
        /// Only when it is zero or negative is `patientId` used directly. If both are zero or
        /// negative, the result is null.
        /// </summary>
        public PATIENT GetPatient(int referralId, int patientId)
        {
            PATIENT pat = null;
            using (_db = GetDataContext())
            {
                if (referralId > 0)
                {
                    pat = _db.REFERRALs.
                    OfType<EFR_REFERRAL>().
                    Where(refs => refs.REFERRAL_ID == referralId).Select(refs => refs.PATIENT).FirstOrDefault();
                }
                else if (patientId > 0)
                {
                    pat = _db.PATIENTs.Where(p => p.PATIENT_ID == patientId).FirstOrDefault();
                }
            }
            return pat;
        }

        #endregion

        #region Method to check for a health factor by its patient Id ( individual ).

        public bool IraqAfghanServiceHealthFactorExists(int patientId)
        {
            bool retVal = false;

            using (_db = GetDataContext())
            {
                // True when the view has at least one row for this patient.
                retVal = _db.vwEFRPatientOEFOIFHealthFactors.Where(e => e.PATIENT_ID == patientId).FirstOrDefault() != null;
            }

            return retVal;
        }

        #endregion

        #region Method to get a Name referral Status by its Status Id ( individual ).

        public STD_REFERRALST GetNameByStatusId(int id)
        {
            STD_REFERRALST retVal = null;

            using (_db = GetDataContext())
            {
                // Looks up a status row by its own id, not by referral id, and returns null when
                // none matches.
                retVal = _db.STD_REFERRALSTs.Where(st => st.ID == id).FirstOrDefault();
            }

            return retVal;
        }

        #endregion

        #region Method to get a list of HealthFactors by ReferralId

        public List<string> GetHealthfactorsByReferralId(int id)
        {
            List<string> retVal;

            using (_db = GetDataContext())
            {
                // Fetches the referral through `getReferralByReferralID`. It walks the referral's
                // entity tree, keeping the `STD_HEALTHFACTOR` objects, and returns their names.
                retVal = this.getReferralByReferralID(id).ToEntityTree().OfType<STD_HEALTHFACTOR>().Select(
                    shf =>
                    {
                        return shf.NAME;
                    }).ToList();
            }

            return retVal;
        }

        #endregion

        #region Method to get a list of WorkflowCase Comments by ReferralId

        public List<WKF_CASE_ACTIVITY> GetCommentsByReferralId(int id)
        {
            List<WKF_CASE_ACTIVITY> retVal;

            using (_db = GetDataContext())
            {
                // Flattens the activities of every workflow case on the referral into one list.
                // The cases and activities come from the load options that
                // `getReferralByReferralID` sets.
                retVal = this.getReferralByReferralID(id).WKF_CASEs.
                    SelectMany(wfc =>
                    {
                        return wfc.WKF_CASE_ACTIVITies;
                    }).ToList();
            }

            return retVal;
        }

        #endregion

        #region LINQ filter by status clause - Select all items sorted by filter parameter.

        /// <summary>
        /// Builds the status-and-surname query used by `SelectByStatus` and `SelectByStatusCount`,
        /// so both see the same rows.
        /// </summary>
        private IQueryable<EFR_REFERRAL> SelectByStatusLinqFilter(string value, int id)
        {
            IQueryable<EFR_REFERRAL> paramRes = LinqAll();

            // Status id 6 also matches referrals in status 10. Any other id matches only that
            // exact status.
            if (id == 6)
            {
                int[] stats = { 6, 10 };
                paramRes = paramRes.Where(t => stats.Contains(t.STD_REFERRALSTS_ID));
            }
            else
            {
                paramRes = paramRes.Where(t => t.STD_REFERRALSTS_ID == id);
            }

            // Builds an expression tree `PATIENT => PATIENT.PATIENT.LAST_NAME.Contains(value)` by
            // hand. LINQ to SQL translates `Contains` into a SQL `LIKE` substring match on the
            // surname.
            ParameterExpression argParam = Expression.Parameter(typeof(EFR_REFERRAL), "PATIENT"); 
            MemberExpression nameProperty = Expression.PropertyOrField(Expression.PropertyOrField(argParam, "PATIENT"), "LAST_NAME");
            ConstantExpression someValue = Expression.Constant(value, typeof(string));
            MethodCallExpression containsMethodExp = Expression.Call(nameProperty, "Contains", null, someValue);

            Expression<Func<EFR_REFERRAL, bool>> res;
            // An empty or null search value gives a lambda that is always true, so only the status
            // filter applies.
            if (string.IsNullOrEmpty(value))
            {
                res = x => true;
            }
            else
            {
                res = Expression.Lambda<Func<EFR_REFERRAL, bool>>(containsMethodExp, argParam); 
            }
            var retval = from p in paramRes.Where(res)
                         select p;
            return retval;
        }
        #endregion

        #region Select all referrals by status sorted by filter parameter by pagination.
        public IEnumerable<ReferralsGetListByStatusResult> SelectByStatus(string searchValue, int id, string sort, int maxRows, int startRow)
        {
            if (string.IsNullOrEmpty(sort))
                sort = _defaultSortField;
            using (_db = GetDataContext())
            {
                SetLoadWith(_db);
                // Sorting and paging run in SQL. After `ToList`, the projection runs in memory on
                // the loaded patient, status and institution rows. `PatientName` takes the form
                // "Last, First Middle", and `{0:d}` formats the referral date as a short date in
                // the current culture.
                return SelectByStatusLinqFilter(searchValue, id).OrderBy(sort).Skip(startRow).Take(maxRows).ToList().Select(e =>
                    new ReferralsGetListByStatusResult()
                    {
                        ReferralId = e.REFERRAL_ID,
                        PatientName = e.PATIENT.LAST_NAME + ", " + e.PATIENT.FIRST_NAME + " " + e.PATIENT.MIDDLE_NAME,
                        ReferralDate = string.Format("{0:d}", e.REFERRAL_DATE),
                        ReferralStatus = e.STD_REFERRALST.NAME,
                        StationNumber = e.STD_INSTITUTION.STATIONNUMBER,
                        InstitutionName = e.STD_INSTITUTION.NAME
                    }
                ).ToList();
            }
        }
        #endregion

        #region Select all referrals by patient id filter
        private IQueryable<EFR_REFERRAL> SelectByPatientIdLinqFilter(int id)
        {
                // Filters to referrals whose `PATIENT_ID` matches; it is used only by
                // `SelectByPatientId`.
                return LinqAll().Where(t => t.PATIENT_ID == id);
        }
        #endregion

        #region Select all patient referrals by patient id sorted by status.
        public IEnumerable<ReferralsGetListByPatientResult> SelectByPatientId(int id)
        {
            using (_db = GetDataContext())
            {
                SetPatientWorkflowsLoadWith(_db);
                // This projection is part of the query, so the counts of workflow cases, contact
                // logs and flagged contact logs are computed by the database. `BioFollowUps`
                // gathers the workflow activities flagged for follow-up.
                List<ReferralsGetListByPatientResult> results = SelectByPatientIdLinqFilter(id).Select(e =>
                   new ReferralsGetListByPatientResult()
                   {
                       ReferralId = e.REFERRAL_ID,
                       ReferralStatusId = e.STD_REFERRALSTS_ID,
                       ReferralStatus = e.STD_REFERRALST.NAME,
                       StationNumber = e.STD_INSTITUTION.STATIONNUMBER,
                       InstitutionName = e.STD_INSTITUTION.NAME,
                       ReferralWorkflowCount = e.WKF_CASEs.Count(),
                       ContactLogsCount = e.CONTACT_LOGs.Count(),
                       ContactLogsFollowupCount = e.CONTACT_LOGs.Where(t => t.FOLLOWUP_REQUIRED_FLAG == true).Count(),
                       BioFollowUps = e.WKF_CASEs.SelectMany(o => o.WKF_CASE_ACTIVITies).Where(a => a.FOLLOWUP_REQUIRED_FLAG == true).ToList(),
                       PatientSSN = e.PATIENT.Snum,
                       PatientId = e.PATIENT.PATIENT_ID
                   }
               ).ToList();

                // Sorts in memory by status rank: NotEligible 0, ReferralDuplicate 1,
                // PendingExport 2, Exported 3, anything else 4. Ties are broken by descending
                // referral id. For example, referral 5 Exported, 9 other and 7 NotEligible come
                // out as 7, 5, 9.
                return results.OrderBy(item => {
                    if (item.ReferralStatusId == (int)(ReferralStatusEnum.NotEligible))
                        return 0;
                    if (item.ReferralStatusId == (int)(ReferralStatusEnum.ReferralDuplicate))
                        return 1;
                    if (item.ReferralStatusId == (int)(ReferralStatusEnum.PendingExport))
                        return 2;
                    if (item.ReferralStatusId == (int)(ReferralStatusEnum.Exported))
                        return 3;
                    return 4;
                })
                .ThenByDescending(s => s.ReferralId).ToList();
            }
        }

        #endregion

        #region InstitutionGetByReferralResult
        /// <summary>
        /// A plain holder for institution name and address fields.
        /// </summary>
        public class InstitutionGetByReferralResult
        {
            public string InstitutionName { get; set; }
            public string InstitutionAddress1 { get; set; }
            public string InstitutionAddress2 { get; set; }
            public string InstitutionCity { get; set; }
            public string InstitutionState { get; set; }
            public string InstitutionPostal { get; set; }
            public string InstitutionCountry { get; set; }
        }
        #endregion

        #region InstitutionContactGetByReferralResult
        /// <summary>
        /// A plain holder for an institution contact's name, email, phone and fax.
        /// </summary>
        public class InstitutionContactGetByReferralResult
        {
            public string ContactName { get; set; }
            public string ContactEMail { get; set; }
            public string ContactPhone { get; set; }
            public string ContactFax { get; set; }
        }
        #endregion

        #region Method Update Referral

        /// <summary>
        /// Attaches the caller's referral to a new context through `SynchroniseWithDataContext` and
        /// submits it. The same object is returned, so after a successful submit its key holds the
        /// saved id.
        /// </summary>
        public EFR_REFERRAL Update(EFR_REFERRAL referral)
        {
            using (_db = GetDataContext())
            {
                _db.DeferredLoadingEnabled = false;
                referral.SynchroniseWithDataContext(_db);
                try
                {
                    // `ContinueOnConflict` tries every update and gathers all conflicts into one
                    // `ChangeConflictException`, rather than stopping at the first one. Only a
                    // submit that succeeds first time raises the save event with the referral id.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                    BOSaveSuccessEventArgs e = new BOSaveSuccessEventArgs();
                    e.SavedItemId = referral.REFERRAL_ID;
                    RaiseSaveEvent(this, e);
                }
                catch (ChangeConflictException)
                {
                    // KeepChanges keeps this caller's values and takes database values only for
                    // members it did not change. The changes are submitted again, and the save
                    // event is not raised.
                    _db.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    // If this second submit conflicts again, the exception leaves the method.
                    _db.SubmitChanges(ConflictMode.ContinueOnConflict);
                }

            }
            return referral;
        }
        #endregion

        #region Count for pagination by status.

        public int SelectByStatusCount(string searchValue, int id)
        {
            using (_db = GetDataContext())
            {
                // Counts with the same filter as `SelectByStatus`, so paging totals match the
                // listed rows.
                return SelectByStatusLinqFilter(searchValue, id).Count();
            }
        }

        #endregion

        #region Method for AutoTriageService - REFERRALS.
        /// <summary>
        /// Runs the accept stored procedure, which reports its count through the `ref` output
        /// parameter. If the procedure leaves that output null, `.Value` throws
        /// `InvalidOperationException`.
        /// </summary>
        public int AutoTriageAcceptedReferrals()
        {
            using (_db = GetDataContext())
            {
                int? numAccepted = 0;
                _db.AutoTriageReferrals_Accept(ref numAccepted);
                return numAccepted.Value;
            }
        }
        /// <summary>
        /// Runs the duplicate-triage procedure and returns the count from its output parameter,
        /// read the same way as for the accept procedure.
        /// </summary>
        public int AutoTriageDuplicates()
        {
            using (_db = GetDataContext())
            {
                int? numDuplicate = 0;
                _db.AutoTriageReferrals_Duplicates(ref numDuplicate);
                return numDuplicate.Value;
            }
        }
        /// <summary>
        /// Runs the ineligible-triage procedure and returns its output count. A null output throws
        /// in the same way.
        /// </summary>
        public int AutoTriageIneligibles()
        {
            using (_db = GetDataContext())
            {
                int? numIneligibles = 0;
                _db.AutoTriageReferrals_Ineligible(ref numIneligibles);
                return numIneligibles.Value;
            }
        }

        /// <summary>
        /// Counts referrals whose status id is 4, through the same base query as `Select`.
        /// </summary>
        public int AutoTriageReferralCount()
        {
            using (_db = GetDataContext())
            {
                return SelectLinqFilter().Where(s => s.STD_REFERRALSTS_ID == 4).Count(); 
            }
        }
        #endregion

        #region ReferralsGetListByPatientResult
        /// <summary>
        /// One row of the per-patient referral list. It holds counts for workflows, contact logs
        /// and flagged contact logs, and `BioFollowUps` holds the flagged workflow activities.
        /// </summary>
        public class ReferralsGetListByPatientResult
        {
            public int ReferralId { get; set; }
            public int ReferralStatusId { get; set; }
            public int ContactLogsCount { get; set; }
            public int ContactLogsFollowupCount { get; set; }
            public string ReferralStatus { get; set; }
            public int ReferralWorkflowCount { get; set; }
            public List<WKF_CASE_ACTIVITY> BioFollowUps { get; set; }
            public string StationNumber { get; set; }
            public string InstitutionName { get; set; }
            public string PatientSSN { get; set; }
            public int PatientId { get; set; }
        }
        #endregion

        #region ReferralsGetListByStatusResult
        /// <summary>
        /// One row of the status list. The name and date are already formatted as text for display.
        /// </summary>
        public class ReferralsGetListByStatusResult
        {
            public int ReferralId { get; set; }
            public string PatientName { get; set; }
            public string ReferralDate { get; set; }
            public string ReferralStatus { get; set; }
            public string StationNumber { get; set; }
            public string InstitutionName { get; set; }
        }
        #endregion
    }
}
