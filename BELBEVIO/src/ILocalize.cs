/*
 * Looks up localized text by string key, with a separate lookup for enum values.
 */
using System;

namespace BELBEVIO
{
    public interface ILocalize
    {
        string this[string key] { get; }
        string GetEnumValue(Enum value);
    }
}
