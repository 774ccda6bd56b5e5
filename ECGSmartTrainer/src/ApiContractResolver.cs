/*
 * Json.NET contract resolver that leaves out properties a given API version should not see.
 * CreateProperties takes the default property list and keeps only the properties that pass
 * ShouldSerialize. ShouldSerialize reads the property's APIUsageAttribute and checks its
 * IntroducedAt and DeprecatedAt bounds against the version given at construction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;

namespace ECGSmartTrainer
{
    public class ApiContractResolver : DefaultContractResolver
    {
        int version;

        public ApiContractResolver(int version)
        {
            this.version = version;
        }

        /// <summary>
        /// A negative bound means the bound is unset. The range includes IntroducedAt and excludes
        /// DeprecatedAt. Example: with IntroducedAt 9 and no DeprecatedAt, version 8 gives false
        /// and version 9 gives true.
        /// </summary>
        public static bool ShouldSerializeWithVersion(APIUsageAttribute attribute, int version)
        {
            bool result = true;
            if (attribute.IntroducedAt < 0 & attribute.DeprecatedAt < 0)
            {
                result = true;
            }
            else
            if (attribute.DeprecatedAt < 0)
            {
                result = (version >= attribute.IntroducedAt);
            }
            else
            if (attribute.IntroducedAt < 0)
            {
                result = (version < attribute.DeprecatedAt);
            }
            else
                result = (version >= attribute.IntroducedAt && version < attribute.DeprecatedAt);
            return result;
        }

        private bool ShouldSerialize(JsonProperty p, Type type)
        {
            if (p.Ignored)
            {
                return false;
            }
            var propInfo = type.GetProperty(p.UnderlyingName);
            // Only the first APIUsageAttribute found is used, and a property without one is always
            // kept.
            var attr = propInfo.GetCustomAttributes(typeof(APIUsageAttribute), false);

            bool result = true;
            if (attr.Length > 0)
            {
                result = ShouldSerializeWithVersion(attr[0] as APIUsageAttribute, version);
            }

            return result;
        }

        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
                .Where(p => ShouldSerialize(p, type))
                .ToList();
        }
    }
}
