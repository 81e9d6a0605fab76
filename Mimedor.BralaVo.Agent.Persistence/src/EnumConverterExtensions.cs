/*
 * Converts five enums between the persistence model and the Mimedor.Persistence SDK, in both
 * directions, by plain numeric casts.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Persistence;

public static class EnumConverterExtensions
{
    /// <summary>
    /// Each cast keeps the underlying number, not the member name, so both enums must give matching
    /// members the same values. A value with no match in the target still converts and becomes an
    /// unnamed enum value, with no error. Adding or reordering members on only one side silently
    /// changes the mapping.
    /// </summary>
    internal static Mimedor.Persistence.IconType ToSdk(this IconType internalValue) => (Mimedor.Persistence.IconType)internalValue;
    internal static Mimedor.Persistence.ModuleSettingControlType ToSdk(this ModuleSettingControlType internalValue) => (Mimedor.Persistence.ModuleSettingControlType)internalValue;
    internal static Mimedor.Persistence.MetadataNamingConvention ToSdk(this MetadataNamingConvention internalValue) => (Mimedor.Persistence.MetadataNamingConvention)internalValue;
    internal static Mimedor.Persistence.SortChildrenOptions ToSdk(this SortChildrenOptions internalValue) => (Mimedor.Persistence.SortChildrenOptions)internalValue;
    internal static Mimedor.Persistence.ElementType ToSdk(this ElementType internalValue) => (Mimedor.Persistence.ElementType)internalValue;

    internal static IconType ToInternal(this Mimedor.Persistence.IconType sdkValue) => (IconType)sdkValue;
    internal static ModuleSettingControlType ToInternal(this Mimedor.Persistence.ModuleSettingControlType sdkValue) => (ModuleSettingControlType)sdkValue;
    internal static MetadataNamingConvention ToInternal(this Mimedor.Persistence.MetadataNamingConvention sdkValue) => (MetadataNamingConvention)sdkValue;
    internal static SortChildrenOptions ToInternal(this Mimedor.Persistence.SortChildrenOptions sdkValue) => (SortChildrenOptions)sdkValue;
    internal static ElementType ToInternal(this Mimedor.Persistence.ElementType sdkValue) => (ElementType)sdkValue;
}
