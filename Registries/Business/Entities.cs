// The entities of the registry database, mapped with LINQ to SQL attributes; db/01_tables.sql
// holds the tables they map. Each collection sets its items' reference back to the parent.
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace VeteransAffairs.Registries.Business
{
    [Table(Name = "dbo.PATIENT")]
    public partial class PATIENT : EntityBase
    {
        /// <summary>
        /// LINQ to SQL looks up a parameterless method named OnLoaded on an entity type and calls
        /// it after filling a new object from a row. This private copy hides the EntityBase member
        /// with new and forwards to it, so whatever EntityBase does on load still runs for
        /// patients. Every entity below repeats the same one-line forwarder.
        /// </summary>
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// The database assigns PATIENT_ID on insert. LINQ to SQL leaves it out of the INSERT and
        /// reads the new value back during SubmitChanges, so a newly constructed PATIENT shows 0
        /// here until then. The key also indexes the DataContext identity cache, so two queries
        /// returning the same PATIENT_ID in one context yield the same object.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int PATIENT_ID { get; set; }
        [Column()] public string PATIENT_ICN { get; set; }
        /// <summary>
        /// Name maps this property to the SNUM column. A bare Column(), as on the other members,
        /// uses the property name itself as the column name, so renaming such a property also
        /// changes the column the mapping expects.
        /// </summary>
        [Column(Name = "SNUM")] public string Snum { get; set; }
        [Column()] public string LAST_NAME { get; set; }
        [Column()] public string FIRST_NAME { get; set; }
        [Column()] public string MIDDLE_NAME { get; set; }
        /// <summary>
        /// This nullable key pairs with the STD_INSTITUTION reference below through ThisKey. Null
        /// means no institution, and the reference then reads as null. Each of the seven STD_*_ID
        /// columns here pairs with one reference property in the same way.
        /// </summary>
        [Column()] public int? STD_INSTITUTION_ID { get; set; }
        [Column()] public int? STD_COMBATLOCATION_ID { get; set; }
        [Column()] public int? STD_GENDER_ID { get; set; }
        [Column()] public int? STD_MARITALSTATUS_ID { get; set; }
        [Column()] public int? STD_RACE_ID { get; set; }
        [Column()] public int? STD_ETHNICITY_ID { get; set; }
        [Column()] public int? STD_SERVICEBRANCH_ID { get; set; }
        /// <summary>
        /// FULL_NAME is produced by the database. IsDbGenerated keeps it out of INSERT statements,
        /// AutoSync.Always re-reads it after every insert and update, and UpdateCheck.Never drops
        /// it from the optimistic-concurrency WHERE clause. Values assigned to FullName in code are
        /// never sent to the database. The other columns use the default check, so an UPDATE raises
        /// a change conflict if any of them changed in the database since the patient was loaded.
        /// </summary>
        [Column(IsDbGenerated = true, AutoSync = AutoSync.Always, UpdateCheck = UpdateCheck.Never, Name = "FULL_NAME")] public string FullName { get; set; }
        [Column()] public DateTime? BIRTH_DATE { get; set; }
        [Column()] public string SERVICE_STATUS { get; set; }
        [Column()] public string ADDRESS_LINE1 { get; set; }
        [Column()] public string ADDRESS_LINE2 { get; set; }
        [Column()] public string ADDRESS_LINE3 { get; set; }
        [Column()] public string CITY { get; set; }
        [Column()] public string STATE { get; set; }
        [Column()] public string POSTAL_CODE { get; set; }
        [Column()] public string ZIP_PLUS_4 { get; set; }
        [Column()] public string HOME_PHONE { get; set; }
        [Column()] public string WORK_PHONE { get; set; }
        [Column()] public string CELL_PHONE { get; set; }
        /// <summary>
        /// This is the Storage field for the STD_INSTITUTION association, and LINQ to SQL reads and
        /// writes the field rather than the property. As an unassigned struct, its Entity is null
        /// until a value is set or a deferred load fills it.
        /// </summary>
        EntityRef<STD_INSTITUTION> _STD_INSTITUTION;
        /// <summary>
        /// ThisKey names this class's STD_INSTITUTION_ID and OtherKey names STD_INSTITUTION.ID.
        /// IsForeignKey marks this end as the side that holds the key. On an attached patient with
        /// deferred loading on, the first read queries the institution whose ID equals
        /// STD_INSTITUTION_ID. The setter only swaps the referenced object and does not itself
        /// write STD_INSTITUTION_ID. STD_INSTITUTION declares no matching collection, so this link
        /// is navigable from the patient side only.
        /// </summary>
        [Association(Name = "STD_INSTITUTION_PATIENT_STD_INSTITUTION_ID", Storage = "_STD_INSTITUTION", ThisKey = "STD_INSTITUTION_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_INSTITUTION STD_INSTITUTION { get { return _STD_INSTITUTION.Entity; } set { _STD_INSTITUTION.Entity = value; } }
        EntityRef<STD_COMBATLOCATION> _STD_COMBATLOCATION;
        /// <summary>
        /// This reference follows the same pattern as the institution one, keyed by
        /// STD_COMBATLOCATION_ID. The remaining lookup references down to STD_SERVICEBRANCH differ
        /// only in key and target type.
        /// </summary>
        [Association(Name = "STD_COMBATLOCATION_PATIENT_STD_COMBATLOCATION_ID", Storage = "_STD_COMBATLOCATION", ThisKey = "STD_COMBATLOCATION_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_COMBATLOCATION STD_COMBATLOCATION { get { return _STD_COMBATLOCATION.Entity; } set { _STD_COMBATLOCATION.Entity = value; } }
        EntityRef<STD_GENDER> _STD_GENDER;
        [Association(Name = "STD_GENDER_PATIENT_STD_GENDER_ID", Storage = "_STD_GENDER", ThisKey = "STD_GENDER_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_GENDER STD_GENDER { get { return _STD_GENDER.Entity; } set { _STD_GENDER.Entity = value; } }
        EntityRef<STD_MARITALSTATUS> _STD_MARITALSTATUS;
        [Association(Name = "STD_MARITALSTATUS_PATIENT_STD_MARITALSTATUS_ID", Storage = "_STD_MARITALSTATUS", ThisKey = "STD_MARITALSTATUS_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_MARITALSTATUS STD_MARITALSTATUS { get { return _STD_MARITALSTATUS.Entity; } set { _STD_MARITALSTATUS.Entity = value; } }
        EntityRef<STD_RACE> _STD_RACE;
        [Association(Name = "STD_RACE_PATIENT_STD_RACE_ID", Storage = "_STD_RACE", ThisKey = "STD_RACE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_RACE STD_RACE { get { return _STD_RACE.Entity; } set { _STD_RACE.Entity = value; } }
        EntityRef<STD_ETHNICITY> _STD_ETHNICITY;
        [Association(Name = "STD_ETHNICITY_PATIENT_STD_ETHNICITY_ID", Storage = "_STD_ETHNICITY", ThisKey = "STD_ETHNICITY_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_ETHNICITY STD_ETHNICITY { get { return _STD_ETHNICITY.Entity; } set { _STD_ETHNICITY.Entity = value; } }
        EntityRef<STD_SERVICEBRANCH> _STD_SERVICEBRANCH;
        [Association(Name = "STD_SERVICEBRANCH_PATIENT_STD_SERVICEBRANCH_ID", Storage = "_STD_SERVICEBRANCH", ThisKey = "STD_SERVICEBRANCH_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_SERVICEBRANCH STD_SERVICEBRANCH { get { return _STD_SERVICEBRANCH.Entity; } set { _STD_SERVICEBRANCH.Entity = value; } }
        /// <summary>
        /// LINQ to SQL builds each PATIENT through this parameterless constructor when reading
        /// rows, so all six sets exist before it attaches their deferred loaders through the
        /// Storage fields. Each set receives two callbacks: the first runs when an item is added,
        /// the second when one is removed.
        /// </summary>
        public PATIENT()
        {
            // Adding a REFERRAL to REFERRALs sets that referral's PATIENT to this patient, and
            // removing it sets PATIENT to null. Neither callback writes referral.PATIENT_ID.
            // Assigning referral.PATIENT directly does not put the referral into this set, because
            // the child's setter only stores the reference.
            _REFERRALs = new EntitySet<REFERRAL>(c => c.PATIENT = this, c => c.PATIENT = null);
            _VTA_PATIENTs = new EntitySet<VTA_PATIENT>(c => c.PATIENT = this, c => c.PATIENT = null);
            _REGISTRY_DEMOGRAPHICs = new EntitySet<REGISTRY_DEMOGRAPHIC>(c => c.PATIENT = this, c => c.PATIENT = null);
            // Diagnoses attach here by PATIENT_ID. Each EFR_ICD9_DIAG also carries its own
            // institution key, which is independent of the patient's STD_INSTITUTION_ID.
            _EFR_ICD9_DIAGs = new EntitySet<EFR_ICD9_DIAG>(c => c.PATIENT = this, c => c.PATIENT = null);
            _RELATED_LAB_TESTs = new EntitySet<RELATED_LAB_TEST>(c => c.PATIENT = this, c => c.PATIENT = null);
            // WKF_CASE has two possible parents, a patient and a referral, each with its own set.
            // Adding a case here sets only its PATIENT and leaves its REFERRAL as it was.
            _WKF_CASEs = new EntitySet<WKF_CASE>(c => c.PATIENT = this, c => c.PATIENT = null);
        }
        /// <summary>
        /// This is the backing set for REFERRALs. It is named by Storage so LINQ to SQL loads and
        /// tracks it through the field rather than the property.
        /// </summary>
        EntitySet<REFERRAL> _REFERRALs;
        /// <summary>
        /// There is no IsForeignKey on this end, because REFERRAL holds the key. The shared Name
        /// ties this end to REFERRAL.PATIENT so both are treated as one relationship. The set loads
        /// lazily: the first enumeration on an attached patient queries REFERRAL rows whose
        /// PATIENT_ID equals this PATIENT_ID. Because REFERRAL maps an inheritance hierarchy, the
        /// set can contain EFR_REFERRAL objects as well.
        /// </summary>
        [Association(Name = "PATIENT_REFERRAL_PATIENT_ID", Storage = "_REFERRALs", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID")]
        public EntitySet<REFERRAL> REFERRALs { get { return _REFERRALs; } set { _REFERRALs.Assign(value); } }
        EntitySet<VTA_PATIENT> _VTA_PATIENTs;
        [Association(Name = "PATIENT_VTA_PATIENT_PATIENT_ID", Storage = "_VTA_PATIENTs", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID")]
        public EntitySet<VTA_PATIENT> VTA_PATIENTs { get { return _VTA_PATIENTs; } set { _VTA_PATIENTs.Assign(value); } }
        EntitySet<REGISTRY_DEMOGRAPHIC> _REGISTRY_DEMOGRAPHICs;
        [Association(Name = "PATIENT_REGISTRY_DEMOGRAPHIC_PATIENT_ID", Storage = "_REGISTRY_DEMOGRAPHICs", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID")]
        public EntitySet<REGISTRY_DEMOGRAPHIC> REGISTRY_DEMOGRAPHICs { get { return _REGISTRY_DEMOGRAPHICs; } set { _REGISTRY_DEMOGRAPHICs.Assign(value); } }
        EntitySet<EFR_ICD9_DIAG> _EFR_ICD9_DIAGs;
        [Association(Name = "PATIENT_EFR_ICD9_DIAG_PATIENT_ID", Storage = "_EFR_ICD9_DIAGs", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID")]
        public EntitySet<EFR_ICD9_DIAG> EFR_ICD9_DIAGs { get { return _EFR_ICD9_DIAGs; } set { _EFR_ICD9_DIAGs.Assign(value); } }
        EntitySet<RELATED_LAB_TEST> _RELATED_LAB_TESTs;
        [Association(Name = "PATIENT_RELATED_LAB_TEST_PATIENT_ID", Storage = "_RELATED_LAB_TESTs", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID")]
        public EntitySet<RELATED_LAB_TEST> RELATED_LAB_TESTs { get { return _RELATED_LAB_TESTs; } set { _RELATED_LAB_TESTs.Assign(value); } }
        EntitySet<WKF_CASE> _WKF_CASEs;
        [Association(Name = "PATIENT_WKF_CASE_PATIENT_ID", Storage = "_WKF_CASEs", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID")]
        public EntitySet<WKF_CASE> WKF_CASEs { get { return _WKF_CASEs; } set { _WKF_CASEs.Assign(value); } }
    }

    [Table(Name = "dbo.VTA_PATIENT")]
    public partial class VTA_PATIENT : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int VTA_PATIENT_ID { get; set; }
        /// <summary>
        /// PATIENT_ID is a required int, not int?, so a new VTA_PATIENT whose key is never set
        /// carries 0 rather than null.
        /// </summary>
        [Column()] public int PATIENT_ID { get; set; }
        EntityRef<PATIENT> _PATIENT;
        /// <summary>
        /// This association shares its Name with PATIENT.VTA_PATIENTs. Together with IsForeignKey
        /// on this end, that pairs the reference with the patient's set.
        /// </summary>
        [Association(Name = "PATIENT_VTA_PATIENT_PATIENT_ID", Storage = "_PATIENT", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID", IsForeignKey = true)]
        public PATIENT PATIENT { get { return _PATIENT.Entity; } set { _PATIENT.Entity = value; } }
    }

    [Table(Name = "dbo.REGISTRY_DEMOGRAPHIC")]
    public partial class REGISTRY_DEMOGRAPHIC : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// Only the key and the patient link are mapped for VTA_PATIENT above.
        /// REGISTRY_DEMOGRAPHIC, by contrast, carries full address and phone data of its own.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int REGISTRY_DEMOGRAPHIC_ID { get; set; }
        [Column()] public int PATIENT_ID { get; set; }
        /// <summary>
        /// Each row ties one patient to one registry through two required keys. STD_REGISTRY_ID
        /// here is an ordinary key column, unlike on REFERRAL where the same column name is the
        /// inheritance discriminator.
        /// </summary>
        [Column()] public int STD_REGISTRY_ID { get; set; }
        [Column()] public int? STD_ADDRESSTYPE_ID { get; set; }
        /// <summary>
        /// These address and phone columns are separate from PATIENT's columns of the same names.
        /// Nothing in these mappings copies values between the two.
        /// </summary>
        [Column()] public string ADDRESS_LINE1 { get; set; }
        [Column()] public string ADDRESS_LINE2 { get; set; }
        [Column()] public string ADDRESS_LINE3 { get; set; }
        [Column()] public string CITY { get; set; }
        [Column()] public string STATE { get; set; }
        [Column()] public string POSTAL_CODE { get; set; }
        [Column()] public string ZIP_PLUS_4 { get; set; }
        [Column()] public string HOME_PHONE { get; set; }
        [Column()] public string WORK_PHONE { get; set; }
        [Column()] public string CELL_PHONE { get; set; }
        EntityRef<PATIENT> _PATIENT;
        /// <summary>
        /// This is the REGISTRY_DEMOGRAPHIC end of PATIENT.REGISTRY_DEMOGRAPHICs. Assigning it
        /// stores the patient object only, and PATIENT_ID stays as set.
        /// </summary>
        [Association(Name = "PATIENT_REGISTRY_DEMOGRAPHIC_PATIENT_ID", Storage = "_PATIENT", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID", IsForeignKey = true)]
        public PATIENT PATIENT { get { return _PATIENT.Entity; } set { _PATIENT.Entity = value; } }
        EntityRef<STD_REGISTRY> _STD_REGISTRY;
        /// <summary>
        /// STD_REGISTRY declares no collection of demographics, so this reference is
        /// one-directional. STD_ADDRESSTYPE below is likewise one-directional, and its nullable key
        /// lets a row have no address type.
        /// </summary>
        [Association(Name = "STD_REGISTRY_REGISTRY_DEMOGRAPHIC_STD_REGISTRY_ID", Storage = "_STD_REGISTRY", ThisKey = "STD_REGISTRY_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_REGISTRY STD_REGISTRY { get { return _STD_REGISTRY.Entity; } set { _STD_REGISTRY.Entity = value; } }
        EntityRef<STD_ADDRESSTYPE> _STD_ADDRESSTYPE;
        [Association(Name = "STD_ADDRESSTYPE_REGISTRY_DEMOGRAPHIC_STD_ADDRESSTYPE_ID", Storage = "_STD_ADDRESSTYPE", ThisKey = "STD_ADDRESSTYPE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_ADDRESSTYPE STD_ADDRESSTYPE { get { return _STD_ADDRESSTYPE.Entity; } set { _STD_ADDRESSTYPE.Entity = value; } }
    }

    [Table(Name = "dbo.EFR_ICD9_DIAG")]
    public partial class EFR_ICD9_DIAG : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int EFR_ICD9_DIAG_ID { get; set; }
        [Column()] public int PATIENT_ID { get; set; }
        /// <summary>
        /// The encounter time is nullable, so a diagnosis row may carry no timestamp.
        /// </summary>
        [Column()] public DateTime? ENCOUNTER_DATETIME { get; set; }
        /// <summary>
        /// ICD9DIS_ID and ICD_CODESET are required ints with no association, so they stay plain
        /// values. The code and its name are stored as text on the row rather than looked up
        /// through a reference.
        /// </summary>
        [Column()] public int ICD9DIS_ID { get; set; }
        [Column()] public string ICD9_CODE { get; set; }
        [Column()] public string ICD9_CODE_NAME { get; set; }
        [Column()] public int ICD_CODESET { get; set; }
        /// <summary>
        /// This nullable institution key is independent of the patient's own STD_INSTITUTION_ID. It
        /// pairs with the STD_INSTITUTION reference below under a different association Name, so
        /// the two links stay distinct.
        /// </summary>
        [Column()] public int? STD_INSTITUTION_ID { get; set; }
        EntityRef<PATIENT> _PATIENT;
        [Association(Name = "PATIENT_EFR_ICD9_DIAG_PATIENT_ID", Storage = "_PATIENT", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID", IsForeignKey = true)]
        public PATIENT PATIENT { get { return _PATIENT.Entity; } set { _PATIENT.Entity = value; } }
        EntityRef<STD_INSTITUTION> _STD_INSTITUTION;
        [Association(Name = "STD_INSTITUTION_EFR_ICD9_DIAG_STD_INSTITUTION_ID", Storage = "_STD_INSTITUTION", ThisKey = "STD_INSTITUTION_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_INSTITUTION STD_INSTITUTION { get { return _STD_INSTITUTION.Entity; } set { _STD_INSTITUTION.Entity = value; } }
    }

    [Table(Name = "dbo.RELATED_LAB_TEST")]
    public partial class RELATED_LAB_TEST : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int RELATED_LAB_TEST_ID { get; set; }
        /// <summary>
        /// Only the key and the required patient link are mapped for RELATED_LAB_TEST.
        /// </summary>
        [Column()] public int PATIENT_ID { get; set; }
        EntityRef<PATIENT> _PATIENT;
        [Association(Name = "PATIENT_RELATED_LAB_TEST_PATIENT_ID", Storage = "_PATIENT", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID", IsForeignKey = true)]
        public PATIENT PATIENT { get { return _PATIENT.Entity; } set { _PATIENT.Entity = value; } }
    }

    [Table(Name = "dbo.REFERRAL")]
    [InheritanceMapping(Code = 1, Type = typeof(EFR_REFERRAL))]
    [InheritanceMapping(Code = 0, Type = typeof(REFERRAL), IsDefault = true)]
    public partial class REFERRAL : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// The generated key is shared across both mapped types. An EFR_REFERRAL and a plain
        /// REFERRAL never collide, because both come from the same table.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int REFERRAL_ID { get; set; }
        /// <summary>
        /// STD_REGISTRY_ID is the discriminator for the InheritanceMapping attributes on REFERRAL.
        /// A row with 1 is materialized as EFR_REFERRAL and a row with 0 as REFERRAL. Because
        /// REFERRAL is IsDefault, any other value, for example 3, also loads as a plain REFERRAL.
        /// Queries on this table therefore return a mix of both types.
        /// </summary>
        [Column(IsDiscriminator = true)] public int STD_REGISTRY_ID { get; set; }
        [Column()] public int PATIENT_ID { get; set; }
        [Column()] public int? STD_INSTITUTION_ID { get; set; }
        /// <summary>
        /// The column name ends in S while the related class STD_REFERRALST drops it. This required
        /// key pairs with that class by ThisKey, so a new referral left unset points at ID 0.
        /// </summary>
        [Column()] public int STD_REFERRALSTS_ID { get; set; }
        /// <summary>
        /// The reminder class is optional: a null key leaves STD_REMINDERCLASS null.
        /// </summary>
        [Column()] public int? STD_REMINDERCLASS_ID { get; set; }
        [Column()] public DateTime? REFERRAL_DATE { get; set; }
        /// <summary>
        /// The referral keeps an address snapshot of its own. COUNTY and COUNTRY are free text
        /// here, not keys to STD_COUNTY or STD_COUNTRY.
        /// </summary>
        [Column()] public string ADDRESS_LINE1 { get; set; }
        [Column()] public string ADDRESS_LINE2 { get; set; }
        [Column()] public string ADDRESS_LINE3 { get; set; }
        [Column()] public string CITY { get; set; }
        [Column()] public string STATE { get; set; }
        [Column()] public string POSTAL_CODE { get; set; }
        [Column()] public string ZIP_PLUS_4 { get; set; }
        [Column()] public string COUNTY { get; set; }
        [Column()] public string COUNTRY { get; set; }
        [Column()] public string CALTEFEN_CONTACT_NAME { get; set; }
        [Column()] public string CALTEFEN_CONTACT_PHONE { get; set; }
        EntityRef<PATIENT> _PATIENT;
        /// <summary>
        /// This is the referral end of PATIENT.REFERRALs. PATIENT_ID is a non-nullable int, so a
        /// referral always carries some patient key, and 0 if it was never set.
        /// </summary>
        [Association(Name = "PATIENT_REFERRAL_PATIENT_ID", Storage = "_PATIENT", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID", IsForeignKey = true)]
        public PATIENT PATIENT { get { return _PATIENT.Entity; } set { _PATIENT.Entity = value; } }
        EntityRef<STD_INSTITUTION> _STD_INSTITUTION;
        [Association(Name = "STD_INSTITUTION_REFERRAL_STD_INSTITUTION_ID", Storage = "_STD_INSTITUTION", ThisKey = "STD_INSTITUTION_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_INSTITUTION STD_INSTITUTION { get { return _STD_INSTITUTION.Entity; } set { _STD_INSTITUTION.Entity = value; } }
        EntityRef<STD_REFERRALST> _STD_REFERRALST;
        [Association(Name = "STD_REFERRALST_REFERRAL_STD_REFERRALSTS_ID", Storage = "_STD_REFERRALST", ThisKey = "STD_REFERRALSTS_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_REFERRALST STD_REFERRALST { get { return _STD_REFERRALST.Entity; } set { _STD_REFERRALST.Entity = value; } }
        EntityRef<STD_REMINDERCLASS> _STD_REMINDERCLASS;
        [Association(Name = "STD_REMINDERCLASS_REFERRAL_STD_REMINDERCLASS_ID", Storage = "_STD_REMINDERCLASS", ThisKey = "STD_REMINDERCLASS_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_REMINDERCLASS STD_REMINDERCLASS { get { return _STD_REMINDERCLASS.Entity; } set { _STD_REMINDERCLASS.Entity = value; } }
        /// <summary>
        /// EFR_REFERRAL's implicit constructor calls this one, so both mapped types get the same
        /// three child sets.
        /// </summary>
        public REFERRAL()
        {
            _REFERRAL_DETAILs = new EntitySet<REFERRAL_DETAIL>(c => c.REFERRAL = this, c => c.REFERRAL = null);
            // A WKF_CASE added here has its REFERRAL set while its PATIENT is left untouched. To
            // place a case under both parents, add it to both sets or set both references.
            _WKF_CASEs = new EntitySet<WKF_CASE>(c => c.REFERRAL = this, c => c.REFERRAL = null);
            _CONTACT_LOGs = new EntitySet<CONTACT_LOG>(c => c.REFERRAL = this, c => c.REFERRAL = null);
        }
        EntitySet<REFERRAL_DETAIL> _REFERRAL_DETAILs;
        [Association(Name = "REFERRAL_REFERRAL_DETAIL_REFERRAL_ID", Storage = "_REFERRAL_DETAILs", ThisKey = "REFERRAL_ID", OtherKey = "REFERRAL_ID")]
        public EntitySet<REFERRAL_DETAIL> REFERRAL_DETAILs { get { return _REFERRAL_DETAILs; } set { _REFERRAL_DETAILs.Assign(value); } }
        EntitySet<WKF_CASE> _WKF_CASEs;
        [Association(Name = "REFERRAL_WKF_CASE_REFERRAL_ID", Storage = "_WKF_CASEs", ThisKey = "REFERRAL_ID", OtherKey = "REFERRAL_ID")]
        public EntitySet<WKF_CASE> WKF_CASEs { get { return _WKF_CASEs; } set { _WKF_CASEs.Assign(value); } }
        EntitySet<CONTACT_LOG> _CONTACT_LOGs;
        [Association(Name = "REFERRAL_CONTACT_LOG_REFERRAL_ID", Storage = "_CONTACT_LOGs", ThisKey = "REFERRAL_ID", OtherKey = "REFERRAL_ID")]
        public EntitySet<CONTACT_LOG> CONTACT_LOGs { get { return _CONTACT_LOGs; } set { _CONTACT_LOGs.Assign(value); } }
    }

    public partial class EFR_REFERRAL : REFERRAL
    {
        /// <summary>
        /// EFR_REFERRAL adds no columns and exists as the mapped type for discriminator 1.
        /// REFERRAL's private OnLoaded is not accessible from here, so base.OnLoaded() binds to the
        /// EntityBase member. Code placed only in REFERRAL.OnLoaded is not reached by this
        /// forwarder.
        /// </summary>
        new void OnLoaded() { base.OnLoaded(); }
    }

    [Table(Name = "dbo.REFERRAL_DETAIL")]
    public partial class REFERRAL_DETAIL : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int REFERRAL_DETAIL_ID { get; set; }
        [Column()] public int REFERRAL_ID { get; set; }
        /// <summary>
        /// The health factor is optional per detail, so a null key leaves STD_HEALTHFACTOR null.
        /// </summary>
        [Column()] public int? STD_HEALTHFACTOR_ID { get; set; }
        EntityRef<REFERRAL> _REFERRAL;
        /// <summary>
        /// This is the detail end of REFERRAL.REFERRAL_DETAILs. The required REFERRAL_ID means a
        /// detail always names some referral key.
        /// </summary>
        [Association(Name = "REFERRAL_REFERRAL_DETAIL_REFERRAL_ID", Storage = "_REFERRAL", ThisKey = "REFERRAL_ID", OtherKey = "REFERRAL_ID", IsForeignKey = true)]
        public REFERRAL REFERRAL { get { return _REFERRAL.Entity; } set { _REFERRAL.Entity = value; } }
        EntityRef<STD_HEALTHFACTOR> _STD_HEALTHFACTOR;
        [Association(Name = "STD_HEALTHFACTOR_REFERRAL_DETAIL_STD_HEALTHFACTOR_ID", Storage = "_STD_HEALTHFACTOR", ThisKey = "STD_HEALTHFACTOR_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_HEALTHFACTOR STD_HEALTHFACTOR { get { return _STD_HEALTHFACTOR.Entity; } set { _STD_HEALTHFACTOR.Entity = value; } }
    }

    [Table(Name = "dbo.CONTACT_LOG")]
    public partial class CONTACT_LOG : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int CONTACT_LOG_ID { get; set; }
        [Column()] public int REFERRAL_ID { get; set; }
        /// <summary>
        /// Contact rows hang off a referral only. There is no patient key here, so the patient is
        /// reached through REFERRAL.PATIENT.
        /// </summary>
        [Column()] public DateTime? CONTACT_DATE { get; set; }
        [Column()] public string CONTACT_FIRST_NAME { get; set; }
        [Column()] public string CONTACT_LAST_NAME { get; set; }
        [Column()] public string CONTACT_MESSAGE_TEXT { get; set; }
        [Column()] public string CONTACT_REASON_TEXT { get; set; }
        /// <summary>
        /// CREATEDBY is a plain string column, and nothing in this mapping fills it on save.
        /// </summary>
        [Column()] public string CREATEDBY { get; set; }
        /// <summary>
        /// The four flags are non-nullable bool, so a new log starts with all of them false. A NULL
        /// read from any of these columns cannot be stored in bool, and LINQ to SQL throws while
        /// materializing the row.
        /// </summary>
        [Column()] public bool FOLLOWUP_REQUIRED_FLAG { get; set; }
        [Column()] public bool INPATIENT_EVAL_RECOM_FLAG { get; set; }
        [Column()] public bool TELEMEDICINE_PATIENT_FLAG { get; set; }
        [Column()] public bool TELEMEDICINE_PROVIDER_FLAG { get; set; }
        EntityRef<REFERRAL> _REFERRAL;
        [Association(Name = "REFERRAL_CONTACT_LOG_REFERRAL_ID", Storage = "_REFERRAL", ThisKey = "REFERRAL_ID", OtherKey = "REFERRAL_ID", IsForeignKey = true)]
        public REFERRAL REFERRAL { get { return _REFERRAL.Entity; } set { _REFERRAL.Entity = value; } }
    }

    [Table(Name = "dbo.WKF_CASE")]
    public partial class WKF_CASE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int WKF_CASE_ID { get; set; }
        /// <summary>
        /// Both parent keys are nullable, so a case can belong to a referral, a patient, both, or
        /// neither. Each parent's WKF_CASEs set lists only the cases whose matching key equals that
        /// parent's key.
        /// </summary>
        [Column()] public int? REFERRAL_ID { get; set; }
        [Column()] public int? PATIENT_ID { get; set; }
        /// <summary>
        /// The case type and case status are required keys into the STD_WKFCASETYPE and
        /// STD_WKFCASESTS lookups below.
        /// </summary>
        [Column()] public int STD_WKFCASETYPE_ID { get; set; }
        [Column()] public int STD_WKFCASESTS_ID { get; set; }
        EntityRef<REFERRAL> _REFERRAL;
        /// <summary>
        /// This is the case end of REFERRAL.WKF_CASEs. A null REFERRAL_ID reads as a null REFERRAL.
        /// </summary>
        [Association(Name = "REFERRAL_WKF_CASE_REFERRAL_ID", Storage = "_REFERRAL", ThisKey = "REFERRAL_ID", OtherKey = "REFERRAL_ID", IsForeignKey = true)]
        public REFERRAL REFERRAL { get { return _REFERRAL.Entity; } set { _REFERRAL.Entity = value; } }
        EntityRef<PATIENT> _PATIENT;
        /// <summary>
        /// This is the case end of PATIENT.WKF_CASEs. It is independent of the REFERRAL reference,
        /// so a case's patient need not match its referral's patient in this mapping.
        /// </summary>
        [Association(Name = "PATIENT_WKF_CASE_PATIENT_ID", Storage = "_PATIENT", ThisKey = "PATIENT_ID", OtherKey = "PATIENT_ID", IsForeignKey = true)]
        public PATIENT PATIENT { get { return _PATIENT.Entity; } set { _PATIENT.Entity = value; } }
        EntityRef<STD_WKFCASETYPE> _STD_WKFCASETYPE;
        [Association(Name = "STD_WKFCASETYPE_WKF_CASE_STD_WKFCASETYPE_ID", Storage = "_STD_WKFCASETYPE", ThisKey = "STD_WKFCASETYPE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_WKFCASETYPE STD_WKFCASETYPE { get { return _STD_WKFCASETYPE.Entity; } set { _STD_WKFCASETYPE.Entity = value; } }
        EntityRef<STD_WKFCASEST> _STD_WKFCASEST;
        [Association(Name = "STD_WKFCASEST_WKF_CASE_STD_WKFCASESTS_ID", Storage = "_STD_WKFCASEST", ThisKey = "STD_WKFCASESTS_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_WKFCASEST STD_WKFCASEST { get { return _STD_WKFCASEST.Entity; } set { _STD_WKFCASEST.Entity = value; } }
        /// <summary>
        /// The activity and tracking sets are created here, before LINQ to SQL attaches their
        /// loaders.
        /// </summary>
        public WKF_CASE()
        {
            _WKF_CASE_ACTIVITies = new EntitySet<WKF_CASE_ACTIVITY>(c => c.WKF_CASE = this, c => c.WKF_CASE = null);
            _TBI_TRACKINGs = new EntitySet<TBI_TRACKING>(c => c.WKF_CASE = this, c => c.WKF_CASE = null);
        }
        EntitySet<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITies;
        [Association(Name = "WKF_CASE_WKF_CASE_ACTIVITY_WKF_CASE_ID", Storage = "_WKF_CASE_ACTIVITies", ThisKey = "WKF_CASE_ID", OtherKey = "WKF_CASE_ID")]
        public EntitySet<WKF_CASE_ACTIVITY> WKF_CASE_ACTIVITies { get { return _WKF_CASE_ACTIVITies; } set { _WKF_CASE_ACTIVITies.Assign(value); } }
        EntitySet<TBI_TRACKING> _TBI_TRACKINGs;
        [Association(Name = "WKF_CASE_TBI_TRACKING_WKF_CASE_ID", Storage = "_TBI_TRACKINGs", ThisKey = "WKF_CASE_ID", OtherKey = "WKF_CASE_ID")]
        public EntitySet<TBI_TRACKING> TBI_TRACKINGs { get { return _TBI_TRACKINGs; } set { _TBI_TRACKINGs.Assign(value); } }
    }

    [Table(Name = "dbo.TBI_TRACKING")]
    public partial class TBI_TRACKING : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int TBI_TRACKING_ID { get; set; }
        /// <summary>
        /// TBI_TRACKING maps only its key and a required link to its case.
        /// </summary>
        [Column()] public int WKF_CASE_ID { get; set; }
        EntityRef<WKF_CASE> _WKF_CASE;
        [Association(Name = "WKF_CASE_TBI_TRACKING_WKF_CASE_ID", Storage = "_WKF_CASE", ThisKey = "WKF_CASE_ID", OtherKey = "WKF_CASE_ID", IsForeignKey = true)]
        public WKF_CASE WKF_CASE { get { return _WKF_CASE.Entity; } set { _WKF_CASE.Entity = value; } }
    }

    [Table(Name = "dbo.WKF_CASE_ACTIVITY")]
    public partial class WKF_CASE_ACTIVITY : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// Every column of WKF_CASE_ACTIVITY, key included, sets UpdateCheck.Never, so an UPDATE
        /// matches the row by WKF_CASE_ACTIVITY_ID alone with no original-value comparison. When
        /// two contexts load the same activity and both submit, the second write replaces the first
        /// without a ChangeConflictException. A column added later with the default check would
        /// bring it back into the WHERE clause.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)] public int WKF_CASE_ACTIVITY_ID { get; set; }
        /// <summary>
        /// WKF_CASE_ID is required, so every activity belongs to one case.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public int WKF_CASE_ID { get; set; }
        /// <summary>
        /// The activity type and activity status are required keys into STD_WKFACTIVITYTYPE and
        /// STD_WKFACTIVITYSTS.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public int STD_WKFACTIVITYTYPE_ID { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public int STD_WKFACTIVITYSTS_ID { get; set; }
        /// <summary>
        /// ARCHIVED_FLAG and FOLLOWUP_REQUIRED_FLAG are non-nullable and start false on new
        /// objects.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public bool ARCHIVED_FLAG { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public bool FOLLOWUP_REQUIRED_FLAG { get; set; }
        /// <summary>
        /// The activity stores its own address and contact text, separate from the patient and
        /// referral addresses.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public string ADDRESS_LINE1 { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string ADDRESS_LINE2 { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string ADDRESS_LINE3 { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string CITY { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string STATE { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string POSTAL_CODE { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string ZIP_PLUS_4 { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string COUNTY { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string COUNTRY { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string CONTACT_NAME { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string CONTACT_PHONE { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public string REPRESENTATIVE_NAME { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime? KIT_ORDER_DATE { get; set; }
        /// <summary>
        /// This flag is bool?, so it has three states: true, false, or not recorded as null.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public bool? KIT_USE_STOCK_FLAG { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime? RECEIVED_DATE { get; set; }
        /// <summary>
        /// UPDATED is an ordinary nullable column. Nothing in this mapping sets it on save, unlike
        /// PATIENT.FullName which the database supplies.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime? UPDATED { get; set; }
        EntityRef<WKF_CASE> _WKF_CASE;
        [Association(Name = "WKF_CASE_WKF_CASE_ACTIVITY_WKF_CASE_ID", Storage = "_WKF_CASE", ThisKey = "WKF_CASE_ID", OtherKey = "WKF_CASE_ID", IsForeignKey = true)]
        public WKF_CASE WKF_CASE { get { return _WKF_CASE.Entity; } set { _WKF_CASE.Entity = value; } }
        EntityRef<STD_WKFACTIVITYTYPE> _STD_WKFACTIVITYTYPE;
        [Association(Name = "STD_WKFACTIVITYTYPE_WKF_CASE_ACTIVITY_STD_WKFACTIVITYTYPE_ID", Storage = "_STD_WKFACTIVITYTYPE", ThisKey = "STD_WKFACTIVITYTYPE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_WKFACTIVITYTYPE STD_WKFACTIVITYTYPE { get { return _STD_WKFACTIVITYTYPE.Entity; } set { _STD_WKFACTIVITYTYPE.Entity = value; } }
        EntityRef<STD_WKFACTIVITYST> _STD_WKFACTIVITYST;
        [Association(Name = "STD_WKFACTIVITYST_WKF_CASE_ACTIVITY_STD_WKFACTIVITYSTS_ID", Storage = "_STD_WKFACTIVITYST", ThisKey = "STD_WKFACTIVITYSTS_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_WKFACTIVITYST STD_WKFACTIVITYST { get { return _STD_WKFACTIVITYST.Entity; } set { _STD_WKFACTIVITYST.Entity = value; } }
        /// <summary>
        /// Seven child sets are created here, one per detail table keyed by WKF_CASE_ACTIVITY_ID.
        /// </summary>
        public WKF_CASE_ACTIVITY()
        {
            _SHIPPING_DETAILs = new EntitySet<SHIPPING_DETAIL>(c => c.WKF_CASE_ACTIVITY = this, c => c.WKF_CASE_ACTIVITY = null);
            _LAB_ORDERs = new EntitySet<LAB_ORDER>(c => c.WKF_CASE_ACTIVITY = this, c => c.WKF_CASE_ACTIVITY = null);
            // SPECIMEN_ANALYSI is the class mapped to the SPECIMEN_ANALYSIS table. Its rows join
            // here through WKF_CASE_ACTIVITY_ID like the other six sets.
            _SPECIMEN_ANALYSIs = new EntitySet<SPECIMEN_ANALYSI>(c => c.WKF_CASE_ACTIVITY = this, c => c.WKF_CASE_ACTIVITY = null);
            _FRAGMENT_ANALYSIs = new EntitySet<FRAGMENT_ANALYSI>(c => c.WKF_CASE_ACTIVITY = this, c => c.WKF_CASE_ACTIVITY = null);
            _INTERPRETATION_LETTERs = new EntitySet<INTERPRETATION_LETTER>(c => c.WKF_CASE_ACTIVITY = this, c => c.WKF_CASE_ACTIVITY = null);
            _QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs = new EntitySet<QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT>(c => c.WKF_CASE_ACTIVITY = this, c => c.WKF_CASE_ACTIVITY = null);
            _QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORMs = new EntitySet<QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM>(c => c.WKF_CASE_ACTIVITY = this, c => c.WKF_CASE_ACTIVITY = null);
        }
        EntitySet<SHIPPING_DETAIL> _SHIPPING_DETAILs;
        /// <summary>
        /// This is the activity end of SHIPPING_DETAIL.WKF_CASE_ACTIVITY. Like each set below, its
        /// Association Name equals the one on the child's reference.
        /// </summary>
        [Association(Name = "WKF_CASE_ACTIVITY_SHIPPING_DETAIL_WKF_CASE_ACTIVITY_ID", Storage = "_SHIPPING_DETAILs", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID")]
        public EntitySet<SHIPPING_DETAIL> SHIPPING_DETAILs { get { return _SHIPPING_DETAILs; } set { _SHIPPING_DETAILs.Assign(value); } }
        EntitySet<LAB_ORDER> _LAB_ORDERs;
        [Association(Name = "WKF_CASE_ACTIVITY_LAB_ORDER_WKF_CASE_ACTIVITY_ID", Storage = "_LAB_ORDERs", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID")]
        public EntitySet<LAB_ORDER> LAB_ORDERs { get { return _LAB_ORDERs; } set { _LAB_ORDERs.Assign(value); } }
        EntitySet<SPECIMEN_ANALYSI> _SPECIMEN_ANALYSIs;
        [Association(Name = "WKF_CASE_ACTIVITY_SPECIMEN_ANALYSI_WKF_CASE_ACTIVITY_ID", Storage = "_SPECIMEN_ANALYSIs", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID")]
        public EntitySet<SPECIMEN_ANALYSI> SPECIMEN_ANALYSIs { get { return _SPECIMEN_ANALYSIs; } set { _SPECIMEN_ANALYSIs.Assign(value); } }
        EntitySet<FRAGMENT_ANALYSI> _FRAGMENT_ANALYSIs;
        [Association(Name = "WKF_CASE_ACTIVITY_FRAGMENT_ANALYSI_WKF_CASE_ACTIVITY_ID", Storage = "_FRAGMENT_ANALYSIs", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID")]
        public EntitySet<FRAGMENT_ANALYSI> FRAGMENT_ANALYSIs { get { return _FRAGMENT_ANALYSIs; } set { _FRAGMENT_ANALYSIs.Assign(value); } }
        EntitySet<INTERPRETATION_LETTER> _INTERPRETATION_LETTERs;
        [Association(Name = "WKF_CASE_ACTIVITY_INTERPRETATION_LETTER_WKF_CASE_ACTIVITY_ID", Storage = "_INTERPRETATION_LETTERs", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID")]
        public EntitySet<INTERPRETATION_LETTER> INTERPRETATION_LETTERs { get { return _INTERPRETATION_LETTERs; } set { _INTERPRETATION_LETTERs.Assign(value); } }
        EntitySet<QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT> _QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs;
        [Association(Name = "WKF_CASE_ACTIVITY_QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT_WKF_CASE_ACTIVITY_ID", Storage = "_QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID")]
        public EntitySet<QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT> QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs { get { return _QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs; } set { _QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KITs.Assign(value); } }
        EntitySet<QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM> _QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORMs;
        [Association(Name = "WKF_CASE_ACTIVITY_QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM_WKF_CASE_ACTIVITY_ID", Storage = "_QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORMs", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID")]
        public EntitySet<QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM> QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORMs { get { return _QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORMs; } set { _QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORMs.Assign(value); } }
    }

    [Table(Name = "dbo.SHIPPING_DETAIL")]
    public partial class SHIPPING_DETAIL : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int SHIPPING_DETAIL_ID { get; set; }
        [Column()] public int WKF_CASE_ACTIVITY_ID { get; set; }
        /// <summary>
        /// Shipment status is optional, and a null key leaves STD_SHIPMENTST null.
        /// </summary>
        [Column()] public int? STD_SHIPMENTSTS_ID { get; set; }
        [Column()] public DateTime? RECEIVED_DATE { get; set; }
        /// <summary>
        /// SURVEY_RECEIVED_FLAG is non-nullable and starts false.
        /// </summary>
        [Column()] public bool SURVEY_RECEIVED_FLAG { get; set; }
        EntityRef<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITY;
        [Association(Name = "WKF_CASE_ACTIVITY_SHIPPING_DETAIL_WKF_CASE_ACTIVITY_ID", Storage = "_WKF_CASE_ACTIVITY", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID", IsForeignKey = true)]
        public WKF_CASE_ACTIVITY WKF_CASE_ACTIVITY { get { return _WKF_CASE_ACTIVITY.Entity; } set { _WKF_CASE_ACTIVITY.Entity = value; } }
        EntityRef<STD_SHIPMENTST> _STD_SHIPMENTST;
        [Association(Name = "STD_SHIPMENTST_SHIPPING_DETAIL_STD_SHIPMENTSTS_ID", Storage = "_STD_SHIPMENTST", ThisKey = "STD_SHIPMENTSTS_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_SHIPMENTST STD_SHIPMENTST { get { return _STD_SHIPMENTST.Entity; } set { _STD_SHIPMENTST.Entity = value; } }
    }

    [Table(Name = "dbo.LAB_ORDER")]
    public partial class LAB_ORDER : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int LAB_ORDER_ID { get; set; }
        /// <summary>
        /// LAB_ORDER has a required link to its activity. The identifiers and dates that follow are
        /// plain columns with no references.
        /// </summary>
        [Column()] public int WKF_CASE_ACTIVITY_ID { get; set; }
        [Column()] public string BSO_NUMBER { get; set; }
        /// <summary>
        /// The four lab dates are independent nullable columns. This mapping enforces no ordering
        /// among them.
        /// </summary>
        [Column()] public DateTime? LAB_SEND_DATE { get; set; }
        [Column()] public DateTime? LAB_RECEIVED_DATE { get; set; }
        [Column()] public DateTime? LAB_RETURN_DATE { get; set; }
        [Column()] public DateTime? LAB_REPORT_DATE { get; set; }
        [Column()] public string LAB_ID_NUMBER { get; set; }
        [Column()] public string METALS_LAB_CODE { get; set; }
        [Column()] public DateTime? FRAGMENT_PROD_EVENT_DATE { get; set; }
        EntityRef<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITY;
        [Association(Name = "WKF_CASE_ACTIVITY_LAB_ORDER_WKF_CASE_ACTIVITY_ID", Storage = "_WKF_CASE_ACTIVITY", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID", IsForeignKey = true)]
        public WKF_CASE_ACTIVITY WKF_CASE_ACTIVITY { get { return _WKF_CASE_ACTIVITY.Entity; } set { _WKF_CASE_ACTIVITY.Entity = value; } }
        public LAB_ORDER()
        {
            // LAB_ORDER_DETAIL rows join by LAB_ORDER_ID. Adding one here sets its LAB_ORDER
            // reference.
            _LAB_ORDER_DETAILs = new EntitySet<LAB_ORDER_DETAIL>(c => c.LAB_ORDER = this, c => c.LAB_ORDER = null);
        }
        EntitySet<LAB_ORDER_DETAIL> _LAB_ORDER_DETAILs;
        [Association(Name = "LAB_ORDER_LAB_ORDER_DETAIL_LAB_ORDER_ID", Storage = "_LAB_ORDER_DETAILs", ThisKey = "LAB_ORDER_ID", OtherKey = "LAB_ORDER_ID")]
        public EntitySet<LAB_ORDER_DETAIL> LAB_ORDER_DETAILs { get { return _LAB_ORDER_DETAILs; } set { _LAB_ORDER_DETAILs.Assign(value); } }
    }

    [Table(Name = "dbo.LAB_ORDER_DETAIL")]
    public partial class LAB_ORDER_DETAIL : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int LAB_ORDER_DETAIL_ID { get; set; }
        /// <summary>
        /// LAB_ORDER_ID is the required link back to the owning order.
        /// </summary>
        [Column()] public int LAB_ORDER_ID { get; set; }
        EntityRef<LAB_ORDER> _LAB_ORDER;
        [Association(Name = "LAB_ORDER_LAB_ORDER_DETAIL_LAB_ORDER_ID", Storage = "_LAB_ORDER", ThisKey = "LAB_ORDER_ID", OtherKey = "LAB_ORDER_ID", IsForeignKey = true)]
        public LAB_ORDER LAB_ORDER { get { return _LAB_ORDER.Entity; } set { _LAB_ORDER.Entity = value; } }
    }

    [Table(Name = "dbo.LAB_ORDER_STATIC")]
    public partial class LAB_ORDER_STATIC : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// Only the key is mapped for LAB_ORDER_STATIC, and it has no association, so reading it
        /// returns just LAB_ORDER_STATIC_ID.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int LAB_ORDER_STATIC_ID { get; set; }
    }

    [Table(Name = "dbo.SPECIMEN_ANALYSIS")]
    public partial class SPECIMEN_ANALYSI : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// The property and column keep the table's full spelling, SPECIMEN_ANALYSIS_ID, while the
        /// class name drops the final S.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int SPECIMEN_ANALYSIS_ID { get; set; }
        [Column()] public int WKF_CASE_ACTIVITY_ID { get; set; }
        [Column()] public string LAB_UID_NUMBER { get; set; }
        [Column()] public DateTime? LAB_REPORT_DATE { get; set; }
        [Column()] public DateTime? SPECIMEN_COLLECTION_DATE { get; set; }
        /// <summary>
        /// The three measurements are decimal?, so each may be absent independently.
        /// </summary>
        [Column()] public decimal? TIME_ELAPSED_NUMBER { get; set; }
        [Column()] public decimal? TOTAL_VOLUME_NUMBER { get; set; }
        [Column()] public decimal? ANALYTE_VOLUME_NUMBER { get; set; }
        EntityRef<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITY;
        [Association(Name = "WKF_CASE_ACTIVITY_SPECIMEN_ANALYSI_WKF_CASE_ACTIVITY_ID", Storage = "_WKF_CASE_ACTIVITY", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID", IsForeignKey = true)]
        public WKF_CASE_ACTIVITY WKF_CASE_ACTIVITY { get { return _WKF_CASE_ACTIVITY.Entity; } set { _WKF_CASE_ACTIVITY.Entity = value; } }
        public SPECIMEN_ANALYSI()
        {
            // Adding an ANALYSIS_DETAIL here sets its SPECIMEN_ANALYSI and leaves its
            // FRAGMENT_ANALYSI as it was.
            _ANALYSIS_DETAILs = new EntitySet<ANALYSIS_DETAIL>(c => c.SPECIMEN_ANALYSI = this, c => c.SPECIMEN_ANALYSI = null);
        }
        EntitySet<ANALYSIS_DETAIL> _ANALYSIS_DETAILs;
        /// <summary>
        /// ThisKey and OtherKey both name SPECIMEN_ANALYSIS_ID, which is nullable on
        /// ANALYSIS_DETAIL. Details with a null key never appear in any specimen analysis set.
        /// </summary>
        [Association(Name = "SPECIMEN_ANALYSI_ANALYSIS_DETAIL_SPECIMEN_ANALYSIS_ID", Storage = "_ANALYSIS_DETAILs", ThisKey = "SPECIMEN_ANALYSIS_ID", OtherKey = "SPECIMEN_ANALYSIS_ID")]
        public EntitySet<ANALYSIS_DETAIL> ANALYSIS_DETAILs { get { return _ANALYSIS_DETAILs; } set { _ANALYSIS_DETAILs.Assign(value); } }
    }

    [Table(Name = "dbo.FRAGMENT_ANALYSIS")]
    public partial class FRAGMENT_ANALYSI : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int FRAGMENT_ANALYSIS_ID { get; set; }
        [Column()] public int WKF_CASE_ACTIVITY_ID { get; set; }
        /// <summary>
        /// FRAGMENT_ID_NUMBER and FRAGMENT_DESCR are plain text columns.
        /// </summary>
        [Column()] public string FRAGMENT_ID_NUMBER { get; set; }
        [Column()] public string FRAGMENT_DESCR { get; set; }
        EntityRef<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITY;
        [Association(Name = "WKF_CASE_ACTIVITY_FRAGMENT_ANALYSI_WKF_CASE_ACTIVITY_ID", Storage = "_WKF_CASE_ACTIVITY", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID", IsForeignKey = true)]
        public WKF_CASE_ACTIVITY WKF_CASE_ACTIVITY { get { return _WKF_CASE_ACTIVITY.Entity; } set { _WKF_CASE_ACTIVITY.Entity = value; } }
        public FRAGMENT_ANALYSI()
        {
            // Adding an ANALYSIS_DETAIL here sets its FRAGMENT_ANALYSI and leaves its
            // SPECIMEN_ANALYSI as it was.
            _ANALYSIS_DETAILs = new EntitySet<ANALYSIS_DETAIL>(c => c.FRAGMENT_ANALYSI = this, c => c.FRAGMENT_ANALYSI = null);
        }
        EntitySet<ANALYSIS_DETAIL> _ANALYSIS_DETAILs;
        [Association(Name = "FRAGMENT_ANALYSI_ANALYSIS_DETAIL_FRAGMENT_ANALYSIS_ID", Storage = "_ANALYSIS_DETAILs", ThisKey = "FRAGMENT_ANALYSIS_ID", OtherKey = "FRAGMENT_ANALYSIS_ID")]
        public EntitySet<ANALYSIS_DETAIL> ANALYSIS_DETAILs { get { return _ANALYSIS_DETAILs; } set { _ANALYSIS_DETAILs.Assign(value); } }
    }

    [Table(Name = "dbo.ANALYSIS_DETAIL")]
    public partial class ANALYSIS_DETAIL : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ANALYSIS_DETAIL_ID { get; set; }
        /// <summary>
        /// Both parent keys are nullable, so a detail can belong to a specimen analysis, a fragment
        /// analysis, or in this mapping both or neither. A detail with SPECIMEN_ANALYSIS_ID 7 and
        /// FRAGMENT_ANALYSIS_ID null appears only in specimen analysis 7's ANALYSIS_DETAILs.
        /// </summary>
        [Column()] public int? SPECIMEN_ANALYSIS_ID { get; set; }
        [Column()] public int? FRAGMENT_ANALYSIS_ID { get; set; }
        /// <summary>
        /// All five lookup keys are optional, and each null leaves its matching reference null.
        /// </summary>
        [Column()] public int? STD_ANALYSISMETHOD_ID { get; set; }
        [Column()] public int? STD_ANALYTETYPE_ID { get; set; }
        [Column()] public int? STD_FRAGMENT_ANALYSIS_TYPE_ID { get; set; }
        [Column()] public int? STD_TEST_NAME_ID { get; set; }
        /// <summary>
        /// STD_UNIT_ID, STD_UNIT1_ID and STD_UNIT2_ID all point at STD_UNIT.ID. Each has its own
        /// reference property below.
        /// </summary>
        [Column()] public int? STD_UNIT_ID { get; set; }
        [Column()] public int? STD_UNIT1_ID { get; set; }
        [Column()] public int? STD_UNIT2_ID { get; set; }
        /// <summary>
        /// ANALYTE_NAME and TEST_NAME are stored as text next to the optional STD_ANALYTETYPE and
        /// STD_TEST_NAME keys. Nothing here keeps the text and the keyed name in step.
        /// </summary>
        [Column()] public string ANALYTE_NAME { get; set; }
        [Column()] public string LAB_REFERENCE_RANGE { get; set; }
        [Column()] public string RESULT_TEXT { get; set; }
        [Column()] public string TEST_NAME { get; set; }
        EntityRef<SPECIMEN_ANALYSI> _SPECIMEN_ANALYSI;
        [Association(Name = "SPECIMEN_ANALYSI_ANALYSIS_DETAIL_SPECIMEN_ANALYSIS_ID", Storage = "_SPECIMEN_ANALYSI", ThisKey = "SPECIMEN_ANALYSIS_ID", OtherKey = "SPECIMEN_ANALYSIS_ID", IsForeignKey = true)]
        public SPECIMEN_ANALYSI SPECIMEN_ANALYSI { get { return _SPECIMEN_ANALYSI.Entity; } set { _SPECIMEN_ANALYSI.Entity = value; } }
        EntityRef<FRAGMENT_ANALYSI> _FRAGMENT_ANALYSI;
        [Association(Name = "FRAGMENT_ANALYSI_ANALYSIS_DETAIL_FRAGMENT_ANALYSIS_ID", Storage = "_FRAGMENT_ANALYSI", ThisKey = "FRAGMENT_ANALYSIS_ID", OtherKey = "FRAGMENT_ANALYSIS_ID", IsForeignKey = true)]
        public FRAGMENT_ANALYSI FRAGMENT_ANALYSI { get { return _FRAGMENT_ANALYSI.Entity; } set { _FRAGMENT_ANALYSI.Entity = value; } }
        EntityRef<STD_ANALYSISMETHOD> _STD_ANALYSISMETHOD;
        [Association(Name = "STD_ANALYSISMETHOD_ANALYSIS_DETAIL_STD_ANALYSISMETHOD_ID", Storage = "_STD_ANALYSISMETHOD", ThisKey = "STD_ANALYSISMETHOD_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_ANALYSISMETHOD STD_ANALYSISMETHOD { get { return _STD_ANALYSISMETHOD.Entity; } set { _STD_ANALYSISMETHOD.Entity = value; } }
        EntityRef<STD_ANALYTETYPE> _STD_ANALYTETYPE;
        [Association(Name = "STD_ANALYTETYPE_ANALYSIS_DETAIL_STD_ANALYTETYPE_ID", Storage = "_STD_ANALYTETYPE", ThisKey = "STD_ANALYTETYPE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_ANALYTETYPE STD_ANALYTETYPE { get { return _STD_ANALYTETYPE.Entity; } set { _STD_ANALYTETYPE.Entity = value; } }
        EntityRef<STD_FRAGMENT_ANALYSIS_TYPE> _STD_FRAGMENT_ANALYSIS_TYPE;
        [Association(Name = "STD_FRAGMENT_ANALYSIS_TYPE_ANALYSIS_DETAIL_STD_FRAGMENT_ANALYSIS_TYPE_ID", Storage = "_STD_FRAGMENT_ANALYSIS_TYPE", ThisKey = "STD_FRAGMENT_ANALYSIS_TYPE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_FRAGMENT_ANALYSIS_TYPE STD_FRAGMENT_ANALYSIS_TYPE { get { return _STD_FRAGMENT_ANALYSIS_TYPE.Entity; } set { _STD_FRAGMENT_ANALYSIS_TYPE.Entity = value; } }
        EntityRef<STD_TEST_NAME> _STD_TEST_NAME;
        [Association(Name = "STD_TEST_NAME_ANALYSIS_DETAIL_STD_TEST_NAME_ID", Storage = "_STD_TEST_NAME", ThisKey = "STD_TEST_NAME_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_TEST_NAME STD_TEST_NAME { get { return _STD_TEST_NAME.Entity; } set { _STD_TEST_NAME.Entity = value; } }
        EntityRef<STD_UNIT> _STD_UNIT;
        [Association(Name = "STD_UNIT_ANALYSIS_DETAIL_STD_UNIT_ID", Storage = "_STD_UNIT", ThisKey = "STD_UNIT_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_UNIT STD_UNIT { get { return _STD_UNIT.Entity; } set { _STD_UNIT.Entity = value; } }
        /// <summary>
        /// A distinct Storage field and association Name keep this second unit link apart from
        /// STD_UNIT and STD_UNIT2, although all three target the same table.
        /// </summary>
        EntityRef<STD_UNIT> _STD_UNIT1;
        [Association(Name = "STD_UNIT_ANALYSIS_DETAIL_STD_UNIT1_ID", Storage = "_STD_UNIT1", ThisKey = "STD_UNIT1_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_UNIT STD_UNIT1 { get { return _STD_UNIT1.Entity; } set { _STD_UNIT1.Entity = value; } }
        EntityRef<STD_UNIT> _STD_UNIT2;
        [Association(Name = "STD_UNIT_ANALYSIS_DETAIL_STD_UNIT2_ID", Storage = "_STD_UNIT2", ThisKey = "STD_UNIT2_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_UNIT STD_UNIT2 { get { return _STD_UNIT2.Entity; } set { _STD_UNIT2.Entity = value; } }
    }

    [Table(Name = "dbo.INTERPRETATION_LETTER")]
    public partial class INTERPRETATION_LETTER : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int INTERPRETATION_LETTER_ID { get; set; }
        [Column()] public int WKF_CASE_ACTIVITY_ID { get; set; }
        /// <summary>
        /// PRINT_QUEUE is a non-nullable bool and starts false on a new letter.
        /// </summary>
        [Column()] public bool PRINT_QUEUE { get; set; }
        /// <summary>
        /// The letter holds its own copy of patient and provider name and address text. It has no
        /// link to PATIENT or to any institution, so later changes there do not reach it.
        /// </summary>
        [Column()] public string PATIENT_NAME { get; set; }
        [Column()] public string PATIENT_ADDR1 { get; set; }
        [Column()] public string PATIENT_ADDR2 { get; set; }
        [Column()] public string PATIENT_ADDR3 { get; set; }
        [Column()] public string PATIENT_CITY { get; set; }
        [Column()] public string PATIENT_STATE { get; set; }
        [Column()] public string PATIENT_POSTAL { get; set; }
        [Column()] public string PATIENT_COUNTRY { get; set; }
        [Column()] public string PATIENT_INTERPRETATION_TEXT { get; set; }
        [Column()] public string PROVIDER_NAME { get; set; }
        [Column()] public string PROVIDER_ADDR1 { get; set; }
        [Column()] public string PROVIDER_ADDR2 { get; set; }
        [Column()] public string PROVIDER_ADDR3 { get; set; }
        [Column()] public string PROVIDER_CITY { get; set; }
        [Column()] public string PROVIDER_STATE { get; set; }
        [Column()] public string PROVIDER_POSTAL { get; set; }
        [Column()] public string PROVIDER_COUNTRY { get; set; }
        EntityRef<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITY;
        [Association(Name = "WKF_CASE_ACTIVITY_INTERPRETATION_LETTER_WKF_CASE_ACTIVITY_ID", Storage = "_WKF_CASE_ACTIVITY", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID", IsForeignKey = true)]
        public WKF_CASE_ACTIVITY WKF_CASE_ACTIVITY { get { return _WKF_CASE_ACTIVITY.Entity; } set { _WKF_CASE_ACTIVITY.Entity = value; } }
    }

    [Table(Name = "dbo.LETTER_BATCH_PRINTING_STATUS")]
    public partial class LETTER_BATCH_PRINTING_STATUS : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// Only the key is mapped for LETTER_BATCH_PRINTING_STATUS, and it has no association.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int LETTER_BATCH_PRINTING_STATUS_ID { get; set; }
    }

    [Table(Name = "dbo.QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT")]
    public partial class QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT_ID { get; set; }
        /// <summary>
        /// This questionnaire row maps only its key and a required link to its activity. The
        /// fragment kit form below follows the same shape.
        /// </summary>
        [Column()] public int WKF_CASE_ACTIVITY_ID { get; set; }
        EntityRef<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITY;
        [Association(Name = "WKF_CASE_ACTIVITY_QUES_BIOLOGICAL_MONITORING_SPECIMEN_COLLECTION_KIT_WKF_CASE_ACTIVITY_ID", Storage = "_WKF_CASE_ACTIVITY", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID", IsForeignKey = true)]
        public WKF_CASE_ACTIVITY WKF_CASE_ACTIVITY { get { return _WKF_CASE_ACTIVITY.Entity; } set { _WKF_CASE_ACTIVITY.Entity = value; } }
    }

    [Table(Name = "dbo.QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM")]
    public partial class QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM_ID { get; set; }
        [Column()] public int WKF_CASE_ACTIVITY_ID { get; set; }
        EntityRef<WKF_CASE_ACTIVITY> _WKF_CASE_ACTIVITY;
        [Association(Name = "WKF_CASE_ACTIVITY_QUES_FRAGMENT_SPECIMEN_COLLECTION_KIT_FORM_WKF_CASE_ACTIVITY_ID", Storage = "_WKF_CASE_ACTIVITY", ThisKey = "WKF_CASE_ACTIVITY_ID", OtherKey = "WKF_CASE_ACTIVITY_ID", IsForeignKey = true)]
        public WKF_CASE_ACTIVITY WKF_CASE_ACTIVITY { get { return _WKF_CASE_ACTIVITY.Entity; } set { _WKF_CASE_ACTIVITY.Entity = value; } }
    }

    [Table(Name = "dbo.LABRESULT_CHANGE_TRACKING")]
    public partial class LABRESULT_CHANGE_TRACKING : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int LABRESULT_CHANGE_TRACKING_ID { get; set; }
        /// <summary>
        /// WKF_CASE_ID is a plain int with no association, and WKF_CASE declares no set of these
        /// rows. Finding a case's change records therefore needs an explicit query on this column.
        /// </summary>
        [Column()] public int WKF_CASE_ID { get; set; }
        [Column()] public string CHANGE_FIELD { get; set; }
        [Column()] public string CHANGE_DESCRIPTION { get; set; }
        /// <summary>
        /// CHANGE_DATE is non-nullable, so an unset value on a new object is DateTime.MinValue
        /// rather than null.
        /// </summary>
        [Column()] public DateTime CHANGE_DATE { get; set; }
    }

    [Table(Name = "dbo.DOD_FRAGMENT_LAB")]
    public partial class DOD_FRAGMENT_LAB : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int DOD_FRAGMENT_LAB_ID { get; set; }
        [Column()] public string LAB_NAME { get; set; }
        /// <summary>
        /// PATIENT_ID here is a plain int with no association to PATIENT, and PATIENT has no set of
        /// fragment labs.
        /// </summary>
        [Column()] public int PATIENT_ID { get; set; }
        public DOD_FRAGMENT_LAB()
        {
            // DOD_FRAGMENT rows join by DOD_FRAGMENT_LAB_ID, and adding one sets its
            // DOD_FRAGMENT_LAB reference.
            _DOD_FRAGMENTs = new EntitySet<DOD_FRAGMENT>(c => c.DOD_FRAGMENT_LAB = this, c => c.DOD_FRAGMENT_LAB = null);
        }
        EntitySet<DOD_FRAGMENT> _DOD_FRAGMENTs;
        [Association(Name = "DOD_FRAGMENT_LAB_DOD_FRAGMENT_DOD_FRAGMENT_LAB_ID", Storage = "_DOD_FRAGMENTs", ThisKey = "DOD_FRAGMENT_LAB_ID", OtherKey = "DOD_FRAGMENT_LAB_ID")]
        public EntitySet<DOD_FRAGMENT> DOD_FRAGMENTs { get { return _DOD_FRAGMENTs; } set { _DOD_FRAGMENTs.Assign(value); } }
    }

    [Table(Name = "dbo.DOD_FRAGMENT")]
    public partial class DOD_FRAGMENT : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int DOD_FRAGMENT_ID { get; set; }
        /// <summary>
        /// DOD_FRAGMENT_LAB_ID is the required link to the owning lab row.
        /// </summary>
        [Column()] public int DOD_FRAGMENT_LAB_ID { get; set; }
        EntityRef<DOD_FRAGMENT_LAB> _DOD_FRAGMENT_LAB;
        [Association(Name = "DOD_FRAGMENT_LAB_DOD_FRAGMENT_DOD_FRAGMENT_LAB_ID", Storage = "_DOD_FRAGMENT_LAB", ThisKey = "DOD_FRAGMENT_LAB_ID", OtherKey = "DOD_FRAGMENT_LAB_ID", IsForeignKey = true)]
        public DOD_FRAGMENT_LAB DOD_FRAGMENT_LAB { get { return _DOD_FRAGMENT_LAB.Entity; } set { _DOD_FRAGMENT_LAB.Entity = value; } }
        public DOD_FRAGMENT()
        {
            // DOD_FRAGMENT_DETAIL rows join by DOD_FRAGMENT_ID, one level below the fragment.
            _DOD_FRAGMENT_DETAILs = new EntitySet<DOD_FRAGMENT_DETAIL>(c => c.DOD_FRAGMENT = this, c => c.DOD_FRAGMENT = null);
        }
        EntitySet<DOD_FRAGMENT_DETAIL> _DOD_FRAGMENT_DETAILs;
        [Association(Name = "DOD_FRAGMENT_DOD_FRAGMENT_DETAIL_DOD_FRAGMENT_ID", Storage = "_DOD_FRAGMENT_DETAILs", ThisKey = "DOD_FRAGMENT_ID", OtherKey = "DOD_FRAGMENT_ID")]
        public EntitySet<DOD_FRAGMENT_DETAIL> DOD_FRAGMENT_DETAILs { get { return _DOD_FRAGMENT_DETAILs; } set { _DOD_FRAGMENT_DETAILs.Assign(value); } }
    }

    [Table(Name = "dbo.DOD_FRAGMENT_DETAIL")]
    public partial class DOD_FRAGMENT_DETAIL : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int DOD_FRAGMENT_DETAIL_ID { get; set; }
        [Column()] public int DOD_FRAGMENT_ID { get; set; }
        /// <summary>
        /// This optional key points at the same STD_FRAGMENT_ANALYSIS_TYPE lookup that
        /// ANALYSIS_DETAIL uses, under a different association Name.
        /// </summary>
        [Column()] public int? STD_FRAGMENT_ANALYSIS_TYPE_ID { get; set; }
        EntityRef<DOD_FRAGMENT> _DOD_FRAGMENT;
        [Association(Name = "DOD_FRAGMENT_DOD_FRAGMENT_DETAIL_DOD_FRAGMENT_ID", Storage = "_DOD_FRAGMENT", ThisKey = "DOD_FRAGMENT_ID", OtherKey = "DOD_FRAGMENT_ID", IsForeignKey = true)]
        public DOD_FRAGMENT DOD_FRAGMENT { get { return _DOD_FRAGMENT.Entity; } set { _DOD_FRAGMENT.Entity = value; } }
        EntityRef<STD_FRAGMENT_ANALYSIS_TYPE> _STD_FRAGMENT_ANALYSIS_TYPE;
        [Association(Name = "STD_FRAGMENT_ANALYSIS_TYPE_DOD_FRAGMENT_DETAIL_STD_FRAGMENT_ANALYSIS_TYPE_ID", Storage = "_STD_FRAGMENT_ANALYSIS_TYPE", ThisKey = "STD_FRAGMENT_ANALYSIS_TYPE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_FRAGMENT_ANALYSIS_TYPE STD_FRAGMENT_ANALYSIS_TYPE { get { return _STD_FRAGMENT_ANALYSIS_TYPE.Entity; } set { _STD_FRAGMENT_ANALYSIS_TYPE.Entity = value; } }
    }

    [Table(Name = "dbo.DOD_FRAGMENT_RAW_DATA")]
    public partial class DOD_FRAGMENT_RAW_DATA : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int DOD_FRAGMENT_RAW_DATA_ID { get; set; }
        [Column()] public string SOURCE_LAB { get; set; }
        /// <summary>
        /// CREATED is non-nullable, so an unset value is DateTime.MinValue. DOD_FRAGMENT_RAW_DATA
        /// declares no set of receive logs.
        /// </summary>
        [Column()] public DateTime CREATED { get; set; }
    }

    [Table(Name = "dbo.DoD_FRAGMENT_DATA_RECEIVELOG")]
    public partial class DoD_FRAGMENT_DATA_RECEIVELOG : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int DoD_FRAGMENT_DATA_RECEIVELOG_ID { get; set; }
        /// <summary>
        /// This is a required key to DOD_FRAGMENT_RAW_DATA. The reference below is navigable from
        /// the log side only.
        /// </summary>
        [Column()] public int DOD_FRAGMENT_RAW_DATA_ID { get; set; }
        [Column()] public DateTime? LAB_REPORT_DATE { get; set; }
        /// <summary>
        /// PATIENTSNUM is text with no association to PATIENT, so any match against PATIENT.Snum
        /// happens in queries rather than through this mapping.
        /// </summary>
        [Column()] public string PATIENTSNUM { get; set; }
        [Column()] public DateTime? ORIGINALINPUTDATE { get; set; }
        EntityRef<DOD_FRAGMENT_RAW_DATA> _DOD_FRAGMENT_RAW_DATA;
        [Association(Name = "DOD_FRAGMENT_RAW_DATA_DoD_FRAGMENT_DATA_RECEIVELOG_DOD_FRAGMENT_RAW_DATA_ID", Storage = "_DOD_FRAGMENT_RAW_DATA", ThisKey = "DOD_FRAGMENT_RAW_DATA_ID", OtherKey = "DOD_FRAGMENT_RAW_DATA_ID", IsForeignKey = true)]
        public DOD_FRAGMENT_RAW_DATA DOD_FRAGMENT_RAW_DATA { get { return _DOD_FRAGMENT_RAW_DATA.Entity; } set { _DOD_FRAGMENT_RAW_DATA.Entity = value; } }
    }

    [Table(Name = "dbo.vwEFRPatientOEFOIFHealthFactors")]
    public partial class vwEFRPatientOEFOIFHealthFactor : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// vwEFRPatientOEFOIFHealthFactor is mapped to a view, with PATIENT_ID declared as the key
        /// so LINQ to SQL can track identity. The key is not IsDbGenerated. If the view returns two
        /// rows with the same PATIENT_ID, one DataContext hands back the first materialized object
        /// for both.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int PATIENT_ID { get; set; }
    }

    [Table(Name = "dbo.STD_ANALYTE_TEST_REFERENCE_RANGE")]
    public partial class STD_ANALYTE_TEST_REFERENCE_RANGE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// Unlike the other STD_* types, this ID is IsDbGenerated, so inserts leave it to the
        /// database.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int ID { get; set; }
        /// <summary>
        /// STD_TEST_NAME_ID and STD_ANALYTETYPE_ID are required plain ints without references. Only
        /// the unit key below has a navigation property.
        /// </summary>
        [Column()] public int STD_TEST_NAME_ID { get; set; }
        [Column()] public int STD_ANALYTETYPE_ID { get; set; }
        [Column()] public int STD_UNITS_ID { get; set; }
        [Column()] public string REFERENCE_RANGE { get; set; }
        EntityRef<STD_UNIT> _STD_UNIT;
        /// <summary>
        /// ThisKey is STD_UNITS_ID, spelled with an S, while OtherKey is STD_UNIT.ID. The Name
        /// differs from the three ANALYSIS_DETAIL unit links.
        /// </summary>
        [Association(Name = "STD_UNIT_STD_ANALYTE_TEST_REFERENCE_RANGE_STD_UNITS_ID", Storage = "_STD_UNIT", ThisKey = "STD_UNITS_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_UNIT STD_UNIT { get { return _STD_UNIT.Entity; } set { _STD_UNIT.Entity = value; } }
    }

    [Table(Name = "dbo.USER_ROLE")]
    public partial class USER_ROLE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int USER_ROLE_ID { get; set; }
        /// <summary>
        /// Each row grants a user name one role within one registry. USERNAME is plain text, and
        /// STD_ROLE_ID has no association.
        /// </summary>
        [Column()] public string USERNAME { get; set; }
        [Column()] public int STD_REGISTRY_ID { get; set; }
        [Column()] public int STD_ROLE_ID { get; set; }
        EntityRef<STD_REGISTRY> _STD_REGISTRY;
        /// <summary>
        /// This reference targets STD_REGISTRY, as REGISTRY_DEMOGRAPHIC's does, under its own
        /// association Name.
        /// </summary>
        [Association(Name = "STD_REGISTRY_USER_ROLE_STD_REGISTRY_ID", Storage = "_STD_REGISTRY", ThisKey = "STD_REGISTRY_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_REGISTRY STD_REGISTRY { get { return _STD_REGISTRY.Entity; } set { _STD_REGISTRY.Entity = value; } }
    }

    [Table(Name = "dbo.USER_SESSION_LOG")]
    public partial class USER_SESSION_LOG : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int USER_SESSION_LOG_ID { get; set; }
        [Column()] public string USERNAME { get; set; }
        [Column()] public int STD_REGISTRY_ID { get; set; }
        /// <summary>
        /// OBJECT_ID and STD_USERACTIVITYTYPE_ID are plain ints with no associations. The log row
        /// links to nothing else through this mapping.
        /// </summary>
        [Column()] public int OBJECT_ID { get; set; }
        [Column()] public int STD_USERACTIVITYTYPE_ID { get; set; }
        [Column()] public string DESCRIPTION_TEXT { get; set; }
        [Column()] public string URL { get; set; }
        /// <summary>
        /// LOG_DATE is non-nullable, so it must be set before insert or it carries
        /// DateTime.MinValue.
        /// </summary>
        [Column()] public DateTime LOG_DATE { get; set; }
    }

    [Table(Name = "dbo.STD_INSTITUTION")]
    public partial class STD_INSTITUTION : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// This ID is not IsDbGenerated, so inserting an institution requires the caller to supply
        /// ID. The same holds for every STD_* lookup below.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
        [Column()] public string STATIONNUMBER { get; set; }
        /// <summary>
        /// PARENT_ID pairs with STD_INSTITUTION_PARENT, a separate table, rather than with another
        /// STD_INSTITUTION row.
        /// </summary>
        [Column()] public int? PARENT_ID { get; set; }
        [Column()] public int? STD_STATE_ID { get; set; }
        [Column()] public int? STD_COUNTRY_ID { get; set; }
        [Column()] public string MAILINGADDRESSLINE1 { get; set; }
        [Column()] public string MAILINGADDRESSLINE2 { get; set; }
        [Column()] public string MAILINGADDRESSLINE3 { get; set; }
        [Column()] public string MAILINGCITY { get; set; }
        /// <summary>
        /// The mailing and street state, county and country keys are plain int? columns without
        /// references. Only STD_STATE_ID and STD_COUNTRY_ID below can be navigated.
        /// </summary>
        [Column()] public int? MAILINGSTATE_ID { get; set; }
        [Column()] public string MAILINGPOSTALCODE { get; set; }
        [Column()] public int? MAILINGCOUNTY_ID { get; set; }
        [Column()] public int? MAILINGCOUNTRY_ID { get; set; }
        [Column()] public string STREETADDRESSLINE1 { get; set; }
        [Column()] public string STREETADDRESSLINE2 { get; set; }
        [Column()] public string STREETADDRESSLINE3 { get; set; }
        [Column()] public string STREETCITY { get; set; }
        [Column()] public int? STREETSTATE_ID { get; set; }
        [Column()] public string STREETPOSTALCODE { get; set; }
        [Column()] public int? STREETCOUNTY_ID { get; set; }
        [Column()] public int? STREETCOUNTRY_ID { get; set; }
        EntityRef<STD_INSTITUTION_PARENT> _STD_INSTITUTION_PARENT;
        [Association(Name = "STD_INSTITUTION_PARENT_STD_INSTITUTION_PARENT_ID", Storage = "_STD_INSTITUTION_PARENT", ThisKey = "PARENT_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_INSTITUTION_PARENT STD_INSTITUTION_PARENT { get { return _STD_INSTITUTION_PARENT.Entity; } set { _STD_INSTITUTION_PARENT.Entity = value; } }
        EntityRef<STD_STATE> _STD_STATE;
        [Association(Name = "STD_STATE_STD_INSTITUTION_STD_STATE_ID", Storage = "_STD_STATE", ThisKey = "STD_STATE_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_STATE STD_STATE { get { return _STD_STATE.Entity; } set { _STD_STATE.Entity = value; } }
        EntityRef<STD_COUNTRY> _STD_COUNTRY;
        [Association(Name = "STD_COUNTRY_STD_INSTITUTION_STD_COUNTRY_ID", Storage = "_STD_COUNTRY", ThisKey = "STD_COUNTRY_ID", OtherKey = "ID", IsForeignKey = true)]
        public STD_COUNTRY STD_COUNTRY { get { return _STD_COUNTRY.Entity; } set { _STD_COUNTRY.Entity = value; } }
    }

    [Table(Name = "dbo.STD_INSTITUTION_PARENT")]
    public partial class STD_INSTITUTION_PARENT : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
        [Column()] public string STATIONNUMBER { get; set; }
    }

    [Table(Name = "dbo.STD_REFERRALSTS")]
    public partial class STD_REFERRALST : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// The lookup types from here to the end map an ID and text columns only. None declares a
        /// collection of referencing rows, so navigation always starts from the entity holding the
        /// key.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_REMINDERCLASS")]
    public partial class STD_REMINDERCLASS : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_HEALTHFACTOR")]
    public partial class STD_HEALTHFACTOR : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
        [Column()] public string CODE { get; set; }
    }

    [Table(Name = "dbo.STD_WKFCASETYPE")]
    public partial class STD_WKFCASETYPE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string CODE { get; set; }
        /// <summary>
        /// STD_WKFCASETYPE exposes the NAME column as Name, unlike the NAME property on the other
        /// lookups. Code reading it must use this spelling.
        /// </summary>
        [Column(Name = "NAME")] public string Name { get; set; }
    }

    [Table(Name = "dbo.STD_WKFCASESTS")]
    public partial class STD_WKFCASEST : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_WKFACTIVITYTYPE")]
    public partial class STD_WKFACTIVITYTYPE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_WKFACTIVITYSTS")]
    public partial class STD_WKFACTIVITYST : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_SHIPMENTSTS")]
    public partial class STD_SHIPMENTST : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_COMBATLOCATION")]
    public partial class STD_COMBATLOCATION : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_GENDER")]
    public partial class STD_GENDER : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_MARITALSTATUS")]
    public partial class STD_MARITALSTATUS : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_RACE")]
    public partial class STD_RACE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_ETHNICITY")]
    public partial class STD_ETHNICITY : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_SERVICEBRANCH")]
    public partial class STD_SERVICEBRANCH : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_REGISTRY")]
    public partial class STD_REGISTRY : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// STD_REGISTRY is referenced by REGISTRY_DEMOGRAPHIC and USER_ROLE. REFERRAL and
        /// USER_SESSION_LOG carry STD_REGISTRY_ID as a plain column, and on REFERRAL it is the
        /// discriminator.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string CODE { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_ADDRESSTYPE")]
    public partial class STD_ADDRESSTYPE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_STATE")]
    public partial class STD_STATE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
        /// <summary>
        /// POSTALNAME sits alongside NAME, and institutions reach a state row through STD_STATE_ID.
        /// </summary>
        [Column()] public string POSTALNAME { get; set; }
    }

    [Table(Name = "dbo.STD_COUNTRY")]
    public partial class STD_COUNTRY : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
        [Column()] public string SHORTNAME { get; set; }
    }

    [Table(Name = "dbo.STD_COUNTY")]
    public partial class STD_COUNTY : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_ANALYSISMETHOD")]
    public partial class STD_ANALYSISMETHOD : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
        [Column()] public string CODE { get; set; }
    }

    [Table(Name = "dbo.STD_ANALYTETYPE")]
    public partial class STD_ANALYTETYPE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_FRAGMENT_ANALYSIS_TYPE")]
    public partial class STD_FRAGMENT_ANALYSIS_TYPE : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_TEST_NAME")]
    public partial class STD_TEST_NAME : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

    [Table(Name = "dbo.STD_UNITS")]
    public partial class STD_UNIT : EntityBase
    {
        new void OnLoaded() { base.OnLoaded(); }
        /// <summary>
        /// STD_UNIT is the target of four associations: three from ANALYSIS_DETAIL and one from
        /// STD_ANALYTE_TEST_REFERENCE_RANGE, each under its own Name.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column()] public string NAME { get; set; }
    }

}
