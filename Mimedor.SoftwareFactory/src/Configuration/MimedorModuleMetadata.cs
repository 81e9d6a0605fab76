/*
 * Presents a stored module configuration as module plugin info and module config, optionally
 * adjusted by per-item overrides. Id, version and the file list come straight from the stored
 * configuration. The decorator, factory extension and template properties build a new list on
 * every read. For each stored item they find the override entry with the same Id, merge the item's
 * default values with that entry's values, decide the enabled flag, and pass the merged values to
 * a factory method. Factory extensions and templates then take named settings out of the merged
 * values, so those keys are absent from the values passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.Configuration;

public class MimedorModuleMetadata : IModulePluginInfo, IMimedorModuleConfig
{
    /// <summary>
    /// Supplies the stored items and their default values, and is read again on every property
    /// access.
    /// </summary>
    private readonly ModuleConfigurationPersistable _config;
    /// <summary>
    /// May be null, in which case every item keeps its stored defaults and its stored enabled flag.
    /// </summary>
    private readonly ModuleConfigurationOverrides _overrides;

    public MimedorModuleMetadata(ModuleConfigurationPersistable config, ModuleConfigurationOverrides overrides)
    {
        _config = config;
        _overrides = overrides;
        if (_overrides is not null)
        {
            Log.Debug($"Template : {config.Id} configured with package overrides.");
        }
    }

    /// <summary>
    /// Projects each stored file into a new ModuleFile and materializes the list, so callers get a
    /// fresh list on each read.
    /// </summary>
    public IEnumerable<IModuleFile> Files => _config.Files.Select(f => new ModuleFile(f.Inspect, f.Src, f.TypeFilters)).ToList();

    public string Id => _config.Id;

    public string Version => _config.Version;

    public string SupportedClientVersions => _config.SupportedClientVersions;

    public IEnumerable<IDecoratorConfig> Decorators
    {
        get
        {
            var result = new List<IDecoratorConfig>();

            // A null list of stored decorators yields an empty list rather than null.
            if (_config.Decorators == null)
            {
                return result;
            }

            foreach (var decorator in _config.Decorators)
            {
                var defaults = decorator.GetConfigurableValues();
                // Only the first override entry whose Id matches is used. With no overrides or no
                // match this is null, and the defaults stand.
                var overrides = _overrides?.Decorators?.FirstOrDefault(d => d.Id == decorator.Id);
                var combinedValues = Combine(defaults, overrides?.Overrides);
                var instanceIsEnabled = GetIsEnabled(decorator.Enabled, overrides);
                result.Add(CreateDecoratorConfig(decorator.Id, instanceIsEnabled, combinedValues.ToList()));
            }

            return result;
        }
    }

    public IEnumerable<IFactoryExtensionConfig> FactoryExtensions
    {
        get
        {
            var result = new List<IFactoryExtensionConfig>();
            if (_config.FactoryExtensions == null)
            {
                return result;
            }

            foreach (var fe in _config.FactoryExtensions)
            {
                var defaults = fe.GetConfigurableValues();
                var overrides = _overrides?.FactoryExtensions?.FirstOrDefault(d => d.Id == fe.Id);
                var combinedValues = Combine(defaults, overrides?.Overrides);
                var instanceIsEnabled = GetIsEnabled(fe.Enabled, overrides);
                result.Add(CreateFactoryExtensionConfig(fe.Id, instanceIsEnabled, combinedValues.ToList()));
            }

            return result;
        }
    }

    /// <summary>
    /// Builds a key-to-value map in which later entries win: defaults go in first, then overrides
    /// replace or add keys. For example, defaults A=1, B=2 with overrides B=5, C=9 yield A=1, B=5,
    /// C=9. A null override list leaves only the defaults, and duplicate default keys keep the last
    /// value.
    /// </summary>
    private IEnumerable<IConfigValue> Combine(
        List<ConfigurableValue> decoratorValues, List<OverrideValue> overrides
    )
    {
        var list = new Dictionary<string, string>();
        foreach (var item in decoratorValues)
        {
            list[item.Key] = item.DefaultValue;
        }

        if (overrides is not null)
        {
            foreach (var item in overrides)
            {
                list[item.Key] = item.Value;
            }
        }

        var final = new List<IConfigValue>();

        foreach (var item in list)
        {
            final.Add(new ConfigValue(item.Key, item.Value));
        }

        return final;
    }

    private IDecoratorConfig CreateDecoratorConfig(string decoratorId,
        bool enabled,
        IList<IConfigValue> values)
    {
        return new DecoratorConfig(decoratorId,
            enabled,
            values);
    }

    private IFactoryExtensionConfig CreateFactoryExtensionConfig(string factoryExtensionId,
        bool enabled,
        IList<IConfigValue> values)
    {
        // Order is parsed with int.Parse. A missing or blank Order gives 0, and text that is not
        // an integer makes int.Parse throw.
        var order = GetValue("Order",
            values,
            int.Parse);


        return new FactoryExtensionConfig(factoryExtensionId,
            enabled,
            order,
            values);
    }

    /// <summary>
    /// Takes the first value with the given key and removes it from the list the caller keeps. It
    /// parses the value only if it is non-blank and otherwise returns defaultValue.
    /// </summary>
    private T GetValue<T>(string settingName,
        IList<IConfigValue> values,
        Func<string, T> parse,
        T defaultValue = default)
    {
        var result = values.Where(x => x.Key == settingName).FirstOrDefault();
        values.Remove(result);

        if (result != null && !string.IsNullOrWhiteSpace(result.Value))
        {
            return parse(result.Value);
        }

        return defaultValue;
    }

    /// <summary>
    /// String form of the lookup above: the matched entry is removed from the list, and a missing
    /// or blank value yields null.
    /// </summary>
    private string GetValue(string settingName,
        IList<IConfigValue> values)
    {
        var result = values.Where(x => x.Key == settingName).FirstOrDefault();
        values.Remove(result);

        if (result != null && !string.IsNullOrWhiteSpace(result.Value))
        {
            return result.Value;
        }

        return default;
    }

    public IEnumerable<ITemplateConfig> Templates
    {
        get
        {
            var result = new List<ITemplateConfig>();

            if (_config.Templates == null)
            {
                return result;
            }

            foreach (var template in _config.Templates)
            {
                var defaults = template.GetConfigurableValues();
                var overrides = _overrides?.Templates?.FirstOrDefault(t => t.Id == template.Id);
                var combinedValues = Combine(defaults, overrides?.Overrides);
                var instanceIsEnabled = GetIsEnabled(template.Enabled, overrides);
                result.Add(
                    CreateTemplateConfig(
                        template.Id,
                        instanceIsEnabled,
                        template.TargetFrameworks,
                        combinedValues.ToList()
                    ));
            }

            return result;
        }
    }

    /// <summary>
    /// An IsEnabled override key replaces the stored flag. bool.Parse accepts only true or false
    /// text, in any case, and throws on anything else. The key also stays in the combined values,
    /// because Combine copies every override.
    /// </summary>
    private bool GetIsEnabled(bool defaultEnabled, ModuleItemOverrides overrides)
    {
        var propertyOverride = overrides?.Overrides?.FirstOrDefault(x => x.Key == "IsEnabled");
        return propertyOverride == null ? defaultEnabled : bool.Parse(propertyOverride.Value);
    }

    private ITemplateConfig CreateTemplateConfig(string templateId,
        bool enabled,
        string targetFramework,
        IList<IConfigValue> values)
    {
        // Arguments are evaluated left to right, so Target Role, Location and Filename are removed
        // from values before the remaining list is passed as the last argument.
        return new TemplateConfig(templateId,
            enabled,
            targetFramework,
            GetValue("Target Role",
                values),
            GetValue("Location",
                values),
            GetValue("Filename",
                values),
            values);
    }
}
