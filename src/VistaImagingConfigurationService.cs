/*
 * Returns configuration through a shared cache: GetConfiguration asks CacheHelper for one fixed
 * key and, on a miss, loads from the lazily created repository with a lifetime argument of 60. The
 * static constructor clears that key once before the type is first used, dropping any entry
 * already stored under it.
 */
using VeteransAffairs.Registries.Business.Utilities;

namespace EFR_Lib
{
    public class VistaImagingConfigurationService
    {
        const string CACHE_KEY_NAMESPACE = "VeteransAffairs.Registries.BusinessManager";
        const string CACHE_KEY_CLASS = "VistaImagingConfigurationService";

        VistaImagingConfigurationRepository _vistaImagingConfigurationRepository;
        VistaImagingConfigurationRepository ConfigurationRepository
        {
            get
            {
                if (_vistaImagingConfigurationRepository == null)
                {
                    _vistaImagingConfigurationRepository = new VistaImagingConfigurationRepository();
                }
                return _vistaImagingConfigurationRepository;
            }
        }

        static VistaImagingConfigurationService()
        {
            CacheHelper.Clear(GetCacheKey());
        }

        public VistaImagingConfiguration GetConfiguration()
        {
            return CacheHelper.GetAdd(GetCacheKey(),
                                () => ConfigurationRepository.GetConfiguration(), 60);
        }

        /// <summary>
        /// Both the clear and the lookup build the key here, so they always target the same cache
        /// entry.
        /// </summary>
        static string GetCacheKey()
        {
            return new CacheKey(CACHE_KEY_NAMESPACE, CACHE_KEY_CLASS, "GetConfiguration").Build();
        }
    }
}
