-- The view and the procedures of the registry that the data context maps
-- (Registries/Business/RegistriesLinqDataContext.cs). Procedures are functions of the same schema
-- and name; output parameters are INOUT arguments (see stubs/SqlServer).

-- Patients whose EFR referrals carry a health factor of service in Iraq or Afghanistan (OEF/OIF).
CREATE VIEW "dbo"."vwEFRPatientOEFOIFHealthFactors" AS
SELECT DISTINCT r."PATIENT_ID"
FROM "dbo"."REFERRAL" r
JOIN "dbo"."REFERRAL_DETAIL" d ON d."REFERRAL_ID" = r."REFERRAL_ID"
JOIN "dbo"."STD_HEALTHFACTOR" h ON h."ID" = d."STD_HEALTHFACTOR_ID"
WHERE r."STD_REGISTRY_ID" = 1 AND h."CODE" IN ('OEF', 'OIF');

-- The parent facility of a facility, as its own entity type (a facility cannot load itself).
CREATE VIEW "dbo"."STD_INSTITUTION_PARENT" AS
SELECT "ID", "NAME", "STATIONNUMBER" FROM "dbo"."STD_INSTITUTION";

-- The database's clock, to the second.
CREATE FUNCTION "dbo"."GetSystemDate"() RETURNS timestamp
LANGUAGE sql STABLE AS $$ SELECT date_trunc('second', localtimestamp) $$;

-- Auto-triage of new EFR referrals (status 4). A referral is a duplicate when an older EFR referral
-- of the same patient is not itself a duplicate; otherwise it is accepted (status 1) when the
-- patient has served in Iraq or Afghanistan, and not eligible (status 3) when not. Each procedure
-- applies one outcome and gives how many referrals it moved.
CREATE FUNCTION "dbo"."AutoTriageNew"(outcome integer) RETURNS integer
LANGUAGE plpgsql AS $$
DECLARE moved integer;
BEGIN
  WITH triage AS (
    SELECT r."REFERRAL_ID",
           CASE WHEN EXISTS (SELECT 1 FROM "dbo"."REFERRAL" o
                             WHERE o."PATIENT_ID" = r."PATIENT_ID" AND o."STD_REGISTRY_ID" = 1
                               AND o."REFERRAL_ID" < r."REFERRAL_ID" AND o."STD_REFERRALSTS_ID" <> 5) THEN 5
                WHEN r."PATIENT_ID" IN (SELECT "PATIENT_ID" FROM "dbo"."vwEFRPatientOEFOIFHealthFactors") THEN 1
                ELSE 3 END AS status
    FROM "dbo"."REFERRAL" r
    WHERE r."STD_REGISTRY_ID" = 1 AND r."STD_REFERRALSTS_ID" = 4)
  UPDATE "dbo"."REFERRAL" r SET "STD_REFERRALSTS_ID" = t.status
  FROM triage t WHERE t."REFERRAL_ID" = r."REFERRAL_ID" AND t.status = outcome;
  GET DIAGNOSTICS moved = ROW_COUNT;
  RETURN moved;
END $$;

CREATE FUNCTION "dbo"."AutoTriageReferrals_Accept"(INOUT "numAccepted" integer) LANGUAGE sql
AS $$ SELECT "dbo"."AutoTriageNew"(1) $$;

CREATE FUNCTION "dbo"."AutoTriageReferrals_Duplicates"(INOUT "numDuplicate" integer) LANGUAGE sql
AS $$ SELECT "dbo"."AutoTriageNew"(5) $$;

CREATE FUNCTION "dbo"."AutoTriageReferrals_Ineligible"(INOUT "numIneligibles" integer) LANGUAGE sql
AS $$ SELECT "dbo"."AutoTriageNew"(3) $$;

-- Simulates the biochemical lab returning its results for a case: the case's open lab order
-- activity gets a specimen analysis reported today with one analyte line per stored reference
-- range (result "Not Detected"), and the activity becomes test complete (status 6).
CREATE FUNCTION "dbo"."sp_LoadBioLabResults"("WKF_CASE_ID" integer) RETURNS integer
LANGUAGE plpgsql AS $$
DECLARE activity integer; specimen integer;
BEGIN
  SELECT a."WKF_CASE_ACTIVITY_ID" INTO activity FROM "dbo"."WKF_CASE_ACTIVITY" a
  WHERE a."WKF_CASE_ID" = "sp_LoadBioLabResults"."WKF_CASE_ID" AND a."STD_WKFACTIVITYTYPE_ID" = 3 AND NOT a."ARCHIVED_FLAG"
  ORDER BY a."WKF_CASE_ACTIVITY_ID" DESC LIMIT 1;
  IF activity IS NULL THEN RETURN 1; END IF;
  INSERT INTO "dbo"."SPECIMEN_ANALYSIS" ("WKF_CASE_ACTIVITY_ID", "LAB_REPORT_DATE")
  VALUES (activity, "dbo"."GetSystemDate"()) RETURNING "SPECIMEN_ANALYSIS_ID" INTO specimen;
  INSERT INTO "dbo"."ANALYSIS_DETAIL" ("SPECIMEN_ANALYSIS_ID", "STD_TEST_NAME_ID", "STD_ANALYTETYPE_ID", "STD_UNIT_ID",
                                       "TEST_NAME", "ANALYTE_NAME", "LAB_REFERENCE_RANGE", "RESULT_TEXT")
  SELECT specimen, r."STD_TEST_NAME_ID", r."STD_ANALYTETYPE_ID", r."STD_UNITS_ID", t."NAME", n."NAME", r."REFERENCE_RANGE", 'Not Detected'
  FROM "dbo"."STD_ANALYTE_TEST_REFERENCE_RANGE" r
  JOIN "dbo"."STD_TEST_NAME" t ON t."ID" = r."STD_TEST_NAME_ID"
  JOIN "dbo"."STD_ANALYTETYPE" n ON n."ID" = r."STD_ANALYTETYPE_ID"
  ORDER BY r."ID";
  UPDATE "dbo"."WKF_CASE_ACTIVITY" SET "STD_WKFACTIVITYSTS_ID" = 6 WHERE "WKF_CASE_ACTIVITY_ID" = activity;
  RETURN 0;
END $$;
