/*
 * Looks up display names for state, country and county reference rows by id. Each call opens its
 * own data context, stores it in the inherited _db field and disposes it on return.
 */
using System;
using System.Data;
using System.Linq;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;


namespace EFR_Lib
{
    public class CityStateManager : BaseBO
    {
        public string GetStateByID(int stateId)
        {
            using (RegistriesDataAccess _ = this._db = GetDataContext())
            {
                // SingleOrDefault returns null for an unknown id, so reading POSTALNAME then
                // throws, as does a duplicate id.
                return _db.STD_STATEs.Where(s => s.ID == stateId).SingleOrDefault().POSTALNAME;
            }
        }

        public string GetCountryByID(int countryId)
        {
            // Stays empty when no country matches, so this lookup returns String.Empty where the
            // state and county lookups throw.
            string country = String.Empty;
            using (RegistriesDataAccess _ = this._db = GetDataContext())
            {
                STD_COUNTRY std_country = _db.STD_COUNTRies.Where(c => c.ID == countryId).FirstOrDefault();

                if (std_country != null)
                    country = std_country.SHORTNAME;
            }

            return country;
        }

        public string GetCountyByID(int countyId)
        {
            using (RegistriesDataAccess _ = this._db = GetDataContext())
            {
                return _db.STD_COUNTies.Where(c => c.ID == countyId).SingleOrDefault().NAME;
            }
        }
    }
}
