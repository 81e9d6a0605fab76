/*
 * Lookup, set and remove helpers over an item's Overrides list, each matching entries by exact key
 * comparison and acting only on the first match found.
 */
using System.Linq;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public static class IModuleItemOverrideExtensions
{
    public static void RemoveOverride(this IModuleItemOverride item, string key)
    {
        var property = item.Overrides.FirstOrDefault(x => x.Key == key);
        if (property != null)
        {
            item.Overrides.Remove(property);
        }
    }

    public static void SetOverride(this IModuleItemOverride item, string key, string value)
    {
        var property = item.Overrides.FirstOrDefault(x => x.Key == key);
        if (property == null)
        {
            // A missing key appends a new entry; an existing one is updated in place, so repeated
            // calls never add a second entry for that key.
            item.Overrides.Add(new OverrideValue(key, value));
        }
        else
        {
            property.Value = value;
        }
    }

    public static string GetOverride(this IModuleItemOverride settings, string key)
    {
        // Only GetOverride tolerates a null item; it returns null both for a null item and for an
        // unknown key.
        if (settings == null)
        {
            return null;
        }

        return settings.Overrides.FirstOrDefault(o => o.Key == key)?.Value;
    }
}
