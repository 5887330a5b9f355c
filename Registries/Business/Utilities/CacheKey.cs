using System.Collections.Generic;

namespace VeteransAffairs.Registries.Business.Utilities
{
    /// <summary>Builds a cache key from a namespace, a class, a method and any further parts.</summary>
    public class CacheKey
    {
        readonly List<string> _parts = new List<string>();

        public CacheKey(string keyNamespace, string keyClass, string keyMethod)
        {
            _parts.Add(keyNamespace);
            _parts.Add(keyClass);
            _parts.Add(keyMethod);
        }

        public CacheKey AddPart(string part)
        {
            _parts.Add(part ?? string.Empty);
            return this;
        }

        public string Build()
        {
            return string.Join("|", _parts);
        }
    }
}
