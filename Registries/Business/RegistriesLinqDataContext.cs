/*
 * Maps the registry database for LINQ to SQL. Each table property hands out the context's Table<T>
 * for one entity class, and each function method calls a database function or stored procedure
 * through ExecuteMethodCall, which reads the SQL name and parameters from the attributes on the
 * method that called it. A context tracks the entities it loads and submits their changes, so each
 * instance serves one unit of work and is disposed afterwards.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Reflection;

namespace VeteransAffairs.Registries.Business
{
    /// <summary>The LINQ to SQL data context of the registry database.</summary>
    public class RegistriesLinqDataContext : DataContext
    {
        /// <summary>
        /// Every context built here shares the mapping source in EntityBase.Mapping; the connection
        /// string comes from the caller, which BaseBO reads from the RegistryConnectionString
        /// setting.
        /// </summary>
        public RegistriesLinqDataContext(string connection)
            : base(connection, EntityBase.Mapping)
        {
        }

        /// <summary>
        /// GetTable is called on every read, but DataContext keeps one Table&lt;T&gt; per entity
        /// type, so queries from repeated reads share the context's identity tracking and pending
        /// changes.
        /// </summary>
        public Table<WKF_CASE_ACTIVITY> WKF_CASE_ACTIVITies { get { return GetTable<WKF_CASE_ACTIVITY>(); } }
        public Table<REFERRAL> REFERRALs { get { return GetTable<REFERRAL>(); } }
        public Table<WKF_CASE> WKF_CASEs { get { return GetTable<WKF_CASE>(); } }
        public Table<INTERPRETATION_LETTER> INTERPRETATION_LETTERs { get { return GetTable<INTERPRETATION_LETTER>(); } }
        public Table<DoD_FRAGMENT_DATA_RECEIVELOG> DoD_FRAGMENT_DATA_RECEIVELOGs { get { return GetTable<DoD_FRAGMENT_DATA_RECEIVELOG>(); } }
        public Table<LAB_ORDER> LAB_ORDERs { get { return GetTable<LAB_ORDER>(); } }
        public Table<SPECIMEN_ANALYSI> SPECIMEN_ANALYSIs { get { return GetTable<SPECIMEN_ANALYSI>(); } }
        public Table<PATIENT> PATIENTs { get { return GetTable<PATIENT>(); } }
        public Table<DOD_FRAGMENT_DETAIL> DOD_FRAGMENT_DETAILs { get { return GetTable<DOD_FRAGMENT_DETAIL>(); } }
        public Table<STD_WKFACTIVITYST> STD_WKFACTIVITYSTs { get { return GetTable<STD_WKFACTIVITYST>(); } }
        public Table<STD_REFERRALST> STD_REFERRALSTs { get { return GetTable<STD_REFERRALST>(); } }
        public Table<FRAGMENT_ANALYSI> FRAGMENT_ANALYSIs { get { return GetTable<FRAGMENT_ANALYSI>(); } }
        public Table<DOD_FRAGMENT> DOD_FRAGMENTs { get { return GetTable<DOD_FRAGMENT>(); } }
        public Table<DOD_FRAGMENT_RAW_DATA> DOD_FRAGMENT_RAW_DATAs { get { return GetTable<DOD_FRAGMENT_RAW_DATA>(); } }
        public Table<DOD_FRAGMENT_LAB> DOD_FRAGMENT_LABs { get { return GetTable<DOD_FRAGMENT_LAB>(); } }
        public Table<ANALYSIS_DETAIL> ANALYSIS_DETAILs { get { return GetTable<ANALYSIS_DETAIL>(); } }
        public Table<vwEFRPatientOEFOIFHealthFactor> vwEFRPatientOEFOIFHealthFactors { get { return GetTable<vwEFRPatientOEFOIFHealthFactor>(); } }
        public Table<STD_STATE> STD_STATEs { get { return GetTable<STD_STATE>(); } }
        public Table<STD_REMINDERCLASS> STD_REMINDERCLASSes { get { return GetTable<STD_REMINDERCLASS>(); } }
        public Table<STD_COUNTY> STD_COUNTies { get { return GetTable<STD_COUNTY>(); } }
        public Table<STD_COUNTRY> STD_COUNTRies { get { return GetTable<STD_COUNTRY>(); } }
        public Table<SHIPPING_DETAIL> SHIPPING_DETAILs { get { return GetTable<SHIPPING_DETAIL>(); } }
        /// <summary>
        /// Unlike its neighbours, this property has the same name as its class with no plural
        /// ending, so callers must use exactly this name.
        /// </summary>
        public Table<LETTER_BATCH_PRINTING_STATUS> LETTER_BATCH_PRINTING_STATUS { get { return GetTable<LETTER_BATCH_PRINTING_STATUS>(); } }
        public Table<LAB_ORDER_STATIC> LAB_ORDER_STATICs { get { return GetTable<LAB_ORDER_STATIC>(); } }
        public Table<CONTACT_LOG> CONTACT_LOGs { get { return GetTable<CONTACT_LOG>(); } }
        public Table<EFR_ICD9_DIAG> EFR_ICD9_DIAGs { get { return GetTable<EFR_ICD9_DIAG>(); } }
        public Table<STD_REGISTRY> STD_REGISTRies { get { return GetTable<STD_REGISTRY>(); } }
        public Table<USER_ROLE> USER_ROLEs { get { return GetTable<USER_ROLE>(); } }
        public Table<USER_SESSION_LOG> USER_SESSION_LOGs { get { return GetTable<USER_SESSION_LOG>(); } }
        public Table<STD_ANALYTE_TEST_REFERENCE_RANGE> STD_ANALYTE_TEST_REFERENCE_RANGEs { get { return GetTable<STD_ANALYTE_TEST_REFERENCE_RANGE>(); } }

        /// <summary>
        /// IsComposable marks this as a scalar function that can appear inside a query. Called
        /// directly, it runs on its own and returns what dbo.GetSystemDate returns; SessionLog uses
        /// it for LOG_DATE.
        /// </summary>
        [Function(Name = "dbo.GetSystemDate", IsComposable = true)]
        public DateTime GetSystemDate()
        {
            // GetCurrentMethod passes this method's MethodInfo so ExecuteMethodCall can find its
            // Function attribute; the cast to DateTime throws if the function returns NULL.
            return (DateTime)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod()).ReturnValue;
        }

        /// <summary>Loads the lab results that the biochemical lab sent for a case.</summary>
        [Function(Name = "dbo.sp_LoadBioLabResults")]
        public int sp_LoadBioLabResults([Parameter(Name = "WKF_CASE_ID", DbType = "Int")] int? caseId)
        {
            // Because caseId is nullable, a null reaches the procedure as a database NULL; the
            // result is the procedure's integer return code.
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), caseId).ReturnValue;
        }

        /// <summary>
        /// The ref parameter is mapped as an output parameter. Its value is sent in, and after the
        /// call GetParameterValue(0) reads back what the procedure wrote, so the caller gets a
        /// count in numAccepted and the return code as the result. For example, passing null when
        /// the procedure sets 12 leaves numAccepted at 12.
        /// </summary>
        [Function(Name = "dbo.AutoTriageReferrals_Accept")]
        public int AutoTriageReferrals_Accept([Parameter(DbType = "Int")] ref int? numAccepted)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), numAccepted);
            // Index 0 is the parameter's position, so adding a parameter before it would change
            // which value is read here.
            numAccepted = (int?)result.GetParameterValue(0);
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// Uses the same output-parameter pattern as AutoTriageReferrals_Accept and returns its
        /// count through numDuplicate.
        /// </summary>
        [Function(Name = "dbo.AutoTriageReferrals_Duplicates")]
        public int AutoTriageReferrals_Duplicates([Parameter(DbType = "Int")] ref int? numDuplicate)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), numDuplicate);
            numDuplicate = (int?)result.GetParameterValue(0);
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// Uses the same output-parameter pattern and returns its count through numIneligibles.
        /// </summary>
        [Function(Name = "dbo.AutoTriageReferrals_Ineligible")]
        public int AutoTriageReferrals_Ineligible([Parameter(DbType = "Int")] ref int? numIneligibles)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), numIneligibles);
            numIneligibles = (int?)result.GetParameterValue(0);
            return (int)result.ReturnValue;
        }
    }
}
