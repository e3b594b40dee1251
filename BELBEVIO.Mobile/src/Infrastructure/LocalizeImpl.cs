using System;
using System.Globalization;
using System.Resources;

namespace BELBEVIO.Infrastructure
{
    /// <summary>
    /// Texts from the Strings resources shipped in this assembly (src/Resources/Strings.resx).
    /// A key with no text gives the key itself.
    /// </summary>
    public class LocalizeImpl : ILocalize
    {
        readonly ResourceManager resources = new ResourceManager("BELBEVIO.Resources.Strings", typeof(LocalizeImpl).Assembly);

        public string this[string key]
            => string.IsNullOrEmpty(key) ? key : this.resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;

        /// <summary>
        /// Looks up "EnumType_Value", e.g. "UpdatePasswordResult_Success".
        /// </summary>
        public string GetEnumValue(Enum value)
            => this[$"{value.GetType().Name}_{value}"];
    }
}
