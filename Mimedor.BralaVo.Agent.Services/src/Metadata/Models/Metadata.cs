/*
 * Wraps persisted package, stereotype and stereotype-definition models as the metadata interfaces,
 * copying some values when built and resolving others through a loader when read. Package copies
 * its identity fields and wraps its references up front. On first read it filters the loader's
 * elements by parent id, sorts them if asked, and caches the result. Stereotype resolves its
 * definition on demand and builds typed property wrappers whose value type depends on the
 * definition's control type and options source. Element and definition lookups go through the
 * loader. StereotypeDefinition fixes its icon, parent and property definitions at construction but
 * re-resolves target types on every read. Package and StereotypeDefinition compare equal by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Exceptions;
using Mimedor.BralaVo.Agent.Persistence.Dsl;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Utils;
using Newtonsoft.Json;

namespace Mimedor.Metadata.Models
{
    public class Package : IPackage
    {
        /// <summary>
        /// Persisted source model; ChildElements reads its SortChildren setting on first access.
        /// </summary>
        private readonly PackageModelPersistable _model;
        private readonly PackageLoader _loader;
        /// <summary>
        /// Cache for ChildElements; it stays null until that property is first read.
        /// </summary>
        private IEnumerable<IElement> _childElements;

        /// <summary>
        /// Packages expose no traits; this is a shared empty array.
        /// </summary>
        public IEnumerable<IMetadataModelTrait> Traits { get; } = Array.Empty<IMetadataModelTrait>();

        public Package(PackageModelPersistable model, PackageLoader loader)
        {
            _model = model;
            _loader = loader;
            Id = model.Id;
            ApplicationId = model.ApplicationId;
            DesignerId = model.DesignerId;
            SpecializationType = model.SpecializationType;
            SpecializationTypeId = model.SpecializationTypeId;
            Name = model.Name;
            DisplayText = model.Name;
            Comment = model.Comment;
            FileLocation = model.AbsolutePath;
            // References are wrapped eagerly into a list, so model.References must be non-null
            // here or Select throws.
            PackageReferences = model.References.Select(x => new PackageReference(x)).ToList();
            // The final argument is a descriptive string naming this package, its id and the
            // loader's package model; nameof(Element) yields the literal text Element, e.g.
            // "Orders [p1] (Element) in Orders".
            Stereotypes = model.Stereotypes.Adapt(this, loader, $"{model.Name} [{model.Id}] ({nameof(Element)}) in {loader.PackageModel.Name}");
        }

        public string Id { get; }
        public string ApplicationId { get; }
        public string DesignerId { get; }
        public string SpecializationTypeId { get; }
        public string SpecializationType { get; }
        public string DisplayText { get; }
        public string Comment { get; }
        public ITypeReference? TypeReference => null;
        /// <summary>
        /// Explicit interface member: a package is its own package.
        /// </summary>
        IPackage ICanBeReferencedType.Package => this;

        public string Name { get; }
        /// <summary>
        /// Unlike the other members this is settable, and ToString reads its current value.
        /// </summary>
        public string FileLocation { get; set; }
        public IEnumerable<IPackageReference> PackageReferences { get; }

        public IEnumerable<IElement> ChildElements
        {
            get
            {
                // Once computed, the same sequence is returned on every later read, so sort
                // settings changed afterwards have no effect.
                if (_childElements != null)
                {
                    return _childElements;
                }

                // Children are the loader's elements whose ParentId equals this package's Id.
                // Without a sort option this stays a deferred query, so each enumeration re-scans
                // _loader.Elements.
                _childElements = _loader.Elements
                    .Where(x => x.ParentId == Id);
                // A null SortChildren keeps the loader's order; every sort branch below
                // materialises the result into a list.
                if (_model.SortChildren is not null)
                {
                    switch (_model.SortChildren)
                    {
                        // SortByTypeThenManually sorts in the same ascending order as Manually.
                        case SortChildrenOptions.Manually:
                        case SortChildrenOptions.SortByTypeThenManually:
                            // Sorts ascending by each element's Order value, e.g. orders 3, 1, 2
                            // come out as 1, 2, 3.
                            _childElements = _childElements.OrderBy(x => x.Order).ToList();
                            break;
                        case SortChildrenOptions.SortByTypeAndName:
                            // Sorts by SpecializationType text, then Name. E.g. (Class, "B"),
                            // (Attribute, "Z"), (Class, "A") become Attribute Z, Class A, Class B.
                            _childElements = _childElements.OrderBy(x => x.SpecializationType)
                                .ThenBy(x => x.Name)
                                .ToList();
                            break;
                        case SortChildrenOptions.SortByName:
                            // Name-only sort, ignoring specialization type.
                            _childElements = _childElements.OrderBy(x => x.Name).ToList();
                            break;
                        default:
                            // Any SortChildren value not listed above throws.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                return _childElements;
            }
        }

        public IEnumerable<IStereotype> Stereotypes { get; }

        protected bool Equals(Package other)
        {
            // Identity is the Id alone, compared ordinally; two packages with the same Id but
            // different names are equal.
            return string.Equals(Id, other.Id);
        }

        /// <summary>
        /// other must be a non-null Package: the cast throws for other IPackage implementations,
        /// and a null other fails when its Id is read.
        /// </summary>
        public bool Equals(IPackage other) => string.Equals(Id, ((Package)other).Id);

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // Package.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Package)obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, consistent with two null Ids comparing equal above.
            return Id?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            // E.g. Name "Core" and FileLocation "/pkgs/core.pkg" give "Core - /pkgs/core.pkg".
            return $"{Name} - {FileLocation}";
        }
    }

    /// <summary>
    /// Read-only view over a reference model; each property reads the model on every access rather
    /// than copying it.
    /// </summary>
    public class PackageReference : IPackageReference
    {
        private readonly PackageReferenceModel _model;

        public PackageReference(PackageReferenceModel model)
        {
            _model = model;
        }
        public string PackageId => _model.PackageId;
        public string Name => _model.Name;
        public bool IsExternal => _model.IsExternal;
        public string Module => _model.Module;
        public string FileLocation => _model.AbsolutePath;
    }

    /// <summary>
    /// Immutable integer coordinate pair.
    /// </summary>
    public class Point : IPoint
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }

    /// <summary>
    /// Immutable integer width and height pair.
    /// </summary>
    public class Size : ISize
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    /// <summary>
    /// Applied stereotype instance: holds the persisted values and resolves its definition and
    /// typed properties lazily through the loader.
    /// </summary>
    public class Stereotype : IStereotype
    {
        private readonly StereotypePersistable _model;
        /// <summary>
        /// Owner is passed into ElementException on lookup failures and to nested list stereotypes.
        /// </summary>
        private readonly ICanBeReferencedType _owner;
        private readonly ICommonPersistenceDataProvider _loader;
        /// <summary>
        /// Filled either by the Definition getter or by TryLookupStereotypeDefinition in
        /// TryGetProperty; once set it is never looked up again.
        /// </summary>
        private IStereotypeDefinition _definition;
        /// <summary>
        /// Cache for Properties; built once on first read.
        /// </summary>
        private IEnumerable<IStereotypeProperty> _properties;

        public Stereotype(StereotypePersistable model, ICanBeReferencedType owner, ICommonPersistenceDataProvider loader)
        {
            _model = model;
            _owner = owner;
            _loader = loader;
        }

        public string DefinitionId => _model.DefinitionId;

        public string Name
        {
            get
            {
                // Until the definition has been resolved, a non-blank stored name is returned
                // without a lookup. Otherwise the Definition getter runs and can throw.
                if (_definition is null && !string.IsNullOrWhiteSpace(_model.Name))
                {
                    return _model.Name;
                }

                return Definition.Name;
            }
        }

        /// <inheritdoc />
        public IStereotypeDefinition Definition
        {
            get
            {
                try
                {
                    // ??= caches a successful lookup. If the lookup throws, the failure is
                    // rethrown with the definition package name, or "Not Set" when that name is
                    // null.
                    return _definition ??= _loader.LookupStereotypeDefinition(_model.DefinitionId);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Stereotype Definition [{_model.Name}] could not be found. Check that you have a reference to package [{_model.DefinitionPackageName ?? "Not Set"}]", ex);
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<IStereotypeProperty> Properties => _properties ?? (_properties = _model.Properties
            .Where(x => x.IsActive)
            .Select(property =>
            {
                // Only active persisted properties are considered, each matched to its definition
                // property by id. SingleOrDefault throws if two definition properties share that
                // id.
                var propertyDefinition = Definition.Properties.SingleOrDefault(pd => pd.Id == property.DefinitionId);
                if (propertyDefinition is null)
                {
                    Mimedor.Utils.Logging.Log.Warning($"Failed to load property [{property} ] for stereotype [{this}]");
                    // An active property with no matching definition is logged and returned as
                    // null, which the following Where drops from the list.
                    return null;
                }
                return CreateProperty(propertyDefinition, property);
            })
            .Where(x => x is not null)
            .ToList());

        /// <inheritdoc />
        public IStereotypeProperty GetProperty(string nameOrId)
        {
            // On failure the message tells a missing definition apart from a missing property;
            // TryGetProperty may have just filled _definition.
            if (TryGetProperty(nameOrId, out var result))
            {
                return result;
            }

            // _definition is still null only when the TryLookupStereotypeDefinition call inside
            // TryGetProperty failed.
            if (_definition is null)
            {
                throw new Exception($"Could not find Definition for Stereotype: {_model}. Check that you have a reference to package [{_model.DefinitionPackageName ?? "Not Set"}]");
            }
            throw new Exception($"Failed to load property [{nameOrId}] for stereotype [{this}]");
        }

        public bool TryGetProperty(string nameOrId, out IStereotypeProperty property)
        {
            property = null;

            // Reason for modification is that there are some cases
            // where _definition cannot be looked up by the
            // _model.DefinitionId At this time, unsure if this is 
            // problem or not.
            if (_definition is null && !_loader.TryLookupStereotypeDefinition(_model.DefinitionId, out _definition))
            {
                // Fallback without a definition: find one active persisted property whose
                // definition id or name equals the key. SingleOrDefault throws if more than one
                // matches.
                var prop = _model.Properties.Where(x => x.IsActive).SingleOrDefault(x => x.DefinitionId == nameOrId || x.Name == nameOrId);
                if (prop is null)
                {
                    return false;
                }

                // With no definition the control type is unknown, so the raw stored string is
                // returned and the definition slot is null.
                property = new StereotypeProperty<string>(null, prop, prop.Value);
                return true;
            }

            // An id match wins over a name match. E.g. if one property has Id "abc" and another
            // has Name "abc", the first is chosen.
            var propertyDefinition = _definition.Properties.SingleOrDefault(p => p.Id == nameOrId) 
                ?? _definition.Properties.SingleOrDefault(p => p.Name == nameOrId);

            if (propertyDefinition is null)
            {
                return false;
            }

            // The definition may declare a property this instance has no active value for; that
            // case reports false rather than a default.
            var propertyModel = _model.Properties.Where(x => x.IsActive).SingleOrDefault(x => x.DefinitionId == propertyDefinition.Id);
            if (propertyModel is null)
            {
                return false;
            }

            property = CreateProperty(propertyDefinition, propertyModel);
            return true;
        }

        /// <summary>
        /// Reading Name can trigger a definition lookup that throws; a null Name becomes an empty
        /// string.
        /// </summary>
        public override string ToString() => Name ?? "";

        private IStereotypeProperty CreateProperty(
            IStereotypePropertyDefinition propertyDefinition,
            StereotypePropertyPersistable property)
        {
            // The persisted value is always a string; the branch below decides how it is converted
            // and what generic type wraps it.
            var value = property.Value;
            try
            {
                // Conversion by control type, e.g. NumericUpDown "42" gives 42 and "abc" gives
                // null. For CheckBox, bool.TryParse accepts "true" or "False" in any case;
                // anything else becomes null.
                return propertyDefinition.ControlType switch
                {
                    StereotypePropertyControlType.NumericUpDown =>
                        new StereotypeProperty<int?>(propertyDefinition, property, !int.TryParse(value, out var propInt) ? null : propInt),
                    StereotypePropertyControlType.CheckBox =>
                        new StereotypeProperty<bool?>(propertyDefinition, property, !bool.TryParse(value, out var propBool) ? null : propBool),
                    StereotypePropertyControlType.Text or StereotypePropertyControlType.Textarea or StereotypePropertyControlType.Code =>
                        new StereotypeProperty<string>(propertyDefinition, property, value),
                    StereotypePropertyControlType.Option => propertyDefinition.OptionsSource switch
                    {
                        StereotypePropertyOptionsSource.UserDefined => new StereotypeProperty<string>(propertyDefinition, property, value),
                        StereotypePropertyOptionsSource.Elements or StereotypePropertyOptionsSource.ElementSelector => 
                            ((Func<IStereotypeProperty>)(() =>
                            {
                                try
                                {
                                    // A blank value skips the lookup and yields a null
                                    // ICanBeReferencedType property. A found IElement gets the
                                    // narrower IElement wrapper; any other referenced type keeps
                                    // the broader one.
                                    var lookupValue = !string.IsNullOrWhiteSpace(value)
                                        ? _loader.LookupType(value)
                                        : null;
                                    if (lookupValue is IElement element)
                                    {
                                        return new StereotypeProperty<IElement>(propertyDefinition, property, element);
                                    }

                                    return new StereotypeProperty<ICanBeReferencedType>(propertyDefinition,
                                        property,
                                        lookupValue);
                                }
                                catch (Exception ex)
                                {
                                    // Lookup failures are rethrown tied to the owning element so
                                    // the error points at where the stereotype is applied.
                                    throw new ElementException(_owner,
                                        "Stereotype property lookup element value could not be found.",
                                        ex);
                                }
                            }))(),
                        StereotypePropertyOptionsSource.UserDefinedQuestionSet =>
                            ((Func<IStereotypeProperty>)(() =>
                            {
                                // A non-blank value is looked up as an element. If no element
                                // comes back, the raw string is kept as the value instead.
                                var element = !string.IsNullOrWhiteSpace(value) ? _loader.LookupElement(value) : null;
                                return element is null
                                    ? new StereotypeProperty<string>(propertyDefinition, property, value)
                                    : new StereotypeProperty<IElement>(propertyDefinition, property, element);
                            }))(),
                        StereotypePropertyOptionsSource.Stereotypes =>
                            ((Func<IStereotypeProperty>)(() =>
                            {
                                // A blank value gives a property whose definition value is null;
                                // lookup failures here are not wrapped locally but reach the outer
                                // catch.
                                var definition = !string.IsNullOrWhiteSpace(value) ? _loader.LookupStereotypeDefinition(value) : null;
                                return new StereotypeProperty<IStereotypeDefinition>(propertyDefinition, property, definition);
                            }))(),
                        _ => throw new ArgumentOutOfRangeException(),
                    },
                    StereotypePropertyControlType.MultiSelect =>
                        ((Func<IStereotypeProperty>)(() =>
                        {
                            // The value is a JSON string array, e.g. ["a","b"] gives two entries;
                            // a blank value gives an empty array.
                            var values = !string.IsNullOrWhiteSpace(value) ? JsonConvert.DeserializeObject<string[]>(value) : [];
                            return propertyDefinition.OptionsSource switch
                            {
                                StereotypePropertyOptionsSource.UserDefined => new StereotypeProperty<string[]>(propertyDefinition, property, values),
                                StereotypePropertyOptionsSource.Elements or StereotypePropertyOptionsSource.ElementSelector or StereotypePropertyOptionsSource.UserDefinedQuestionSet => new StereotypeProperty<IElement[]>(propertyDefinition, property, () =>
                                {
                                    try
                                    {
                                        // Element and definition arrays are handed over as
                                        // delegates, so these lookups and their ElementException
                                        // wrapping run when the delegate is invoked, not when the
                                        // property is built.
                                        return values.Select(x => _loader.LookupElement(x)).ToArray();
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ElementException(_owner, "Stereotype property multi-select element value could not be found.", ex);
                                    }
                                }),
                                StereotypePropertyOptionsSource.Stereotypes => new StereotypeProperty<IStereotypeDefinition[]>(propertyDefinition, property, () =>
                                {
                                    try
                                    {
                                        // Each entry is looked up as a stereotype definition id,
                                        // keeping the entry order of the JSON array.
                                        return values.Select(x => _loader.LookupStereotypeDefinition(x)).ToArray();
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ElementException(_owner, "Stereotype property multi-select Stereotype Definition lookup could not be found.", ex);
                                    }
                                }),
                                _ => throw new ArgumentOutOfRangeException()
                            };
                        }))(),
                    StereotypePropertyControlType.Icon =>
                        ((Func<IStereotypeProperty>)(() =>
                        {
                            // The icon is stored as JSON; its numeric Type is cast to IconType,
                            // and a blank value gives a null icon.
                            var prop = !string.IsNullOrWhiteSpace(value) ? JsonConvert.DeserializeObject<IconModelPersistable>(value) : null;

                            return new StereotypeProperty<IIconModel>(propertyDefinition, property, prop != null ? new IconModel((IconType)prop.Type, prop.Source) : null);
                        }))(),
                    StereotypePropertyControlType.List => new StereotypeProperty<IStereotype[]>(propertyDefinition, property, () =>
                    {
                        try
                        {
                            // Each list item becomes a nested Stereotype sharing this stereotype's
                            // owner and loader, so its own properties resolve the same way.
                            return property.ItemList
                                .Select(x => new Stereotype(x, _owner, _loader))
                                .ToArray();
                        }
                        catch (Exception ex)
                        {
                            throw new ElementException(_owner, "Stereotype property's item list could not be created.", ex);
                        }
                    }),
                    _ => throw new ArgumentOutOfRangeException(
                        $"{nameof(StereotypePropertyControlType)}.{propertyDefinition.ControlType} has not been implemented."),
                };
            }
            catch (Exception ex)
            {
                // Every conversion failure is rewrapped with the definition name, its package and
                // the raw property value. Building this message reads Definition, which can itself
                // throw.
                throw new Exception(
                    $"Stereotype property creation failed. Details: Definition [{Definition.Name}] in package [{Definition.Package.Name}] - Property [{property.Name}] with value [{property.Value}]. See inner exception for details.",
                    ex);

            }
        }
    }

    /// <summary>
    /// Stereotype definition read from the model: icon, parent, property definitions and package
    /// are fixed at construction, while target types are resolved again on each read.
    /// </summary>
    public class StereotypeDefinition : IStereotypeDefinition
    {
        private readonly StereotypeDefinitionPersistable _model;
        private readonly PackageLoader _loader;

        public StereotypeDefinition(StereotypeDefinitionPersistable model, PackageLoader loader)
        {
            _model = model;
            _loader = loader;
            Id = model.Id;
            // model.Icon must be non-null; its numeric type is cast straight to IconType.
            Icon = new IconModel((IconType)model.Icon.Type, model.Icon.Source);
            // The parent folder is resolved once here rather than on each read.
            ParentElement = loader.TryLookupElement(model.ParentFolderId);
            Properties = model.Properties.Select(x => new StereotypePropertyDefinition(x)).ToList<IStereotypePropertyDefinition>();
            // Package comes from the loader, not from the persisted model.
            Package = loader.Package;
        }

        public string Id { get; }
        public string Hint => _model.Hint;
        public string Name => _model.Name;
        public IPackage Package { get; }
        public StereotypeTargetMode TargetMode => _model.TargetMode;
        public bool IsTrait => _model.IsTrait;
        public StereotypeApplyMode ApplyMode => _model.ApplyMode;
        public IIconModel Icon { get; }
        /// <summary>
        /// A missing DisplayIcon setting is treated as false.
        /// </summary>
        public bool DisplayIcon => _model.DisplayIcon ?? false;
        public string DisplayFunction => _model.DisplayTextFunction;

        /// <summary>
        /// Returns the <see cref="ICanBeReferencedType"/>s filtered down to <see cref="IElement"/>s
        /// </summary>
        public IList<IElement> TargetElements => TargetTypes.OfType<IElement>().ToList();

        /// <summary>
        /// Gets the <see cref="ICanBeReferencedType"/>s this <see cref="IStereotypeDefinition"/> is associated to.
        /// </summary>
        public IList<ICanBeReferencedType> TargetTypes
        {
            get
            {
                try
                {
                    // Runs on each read and returns a new list. Ids that TryLookupType resolves to
                    // null are dropped, so the list can be shorter than the stored target types.
                    // TargetElements reads this too.
                    return _model.TargetTypes
                        .Select(x => _loader.TryLookupType(x.Id, true))
                        .Where(x => x != null)
                        .ToList();
                }
                catch (Exception ex)
                {
                    // Any lookup failure is rethrown with the definition name and a hint that
                    // targets must be given by id.
                    throw new Exception($"An error occurred while looking up the {nameof(TargetTypes)} of Stereotype-Definition [{Name}]. " +
                                        "Please ensure that the Stereotype-Definition is specifying the Id of the target type, " +
                                        "not just it's name.", ex);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="ICanBeReferencedType"/>s that a Type Reference can be associated to.
        /// </summary>
        public IList<ICanBeReferencedType> TargetReferenceTypes
        {
            get
            {
                try
                {
                    // Same resolution as TargetTypes, applied to the stored reference-type
                    // targets.
                    return _model.TargetReferenceTypes
                        .Select(x => _loader.TryLookupType(x.Id, true))
                        .Where(x => x != null)
                        .ToList();
                }
                catch (Exception ex)
                {
                    throw new Exception($"An error occurred while looking up the {nameof(TargetReferenceTypes)} of Stereotype-Definition [{Name}]. " +
                                        "Please ensure that the Stereotype-Definition is specifying the Id of the target type, " +
                                        "not just it's name.", ex);
                }
            }
        }
     
        /// <summary>
        /// Gets the <see cref="IElement"/> that is considered the parent <see cref="IElement"/>, if available.
        /// </summary>
        public IElement ParentElement { get; }
        public string Comment => _model.Comment;
        public IList<IStereotypePropertyDefinition> Properties { get; }
        public bool AllowMultipleApplies => _model.AllowMultipleApplies;

        protected bool Equals(StereotypeDefinition other)
        {
            // Null-safe, equal only when the Ids match ordinally.
            return !ReferenceEquals(null, other) && string.Equals(Id, other.Id);
        }

        /// <summary>
        /// Any definition that is not a StereotypeDefinition, including null, is not equal.
        /// </summary>
        public bool Equals(IStereotypeDefinition other) => Equals(other as StereotypeDefinition);

        /// <summary>
        /// Requires the exact same runtime type, then compares Ids.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((StereotypeDefinition)obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, matching the Id-based equality.
            return Id?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// E.g. Name "Entity" and Id "e1" give "[Stereotype-Definition: Entity - e1]".
        /// </summary>
        public override string ToString() => $"[Stereotype-Definition: {Name} - {Id}]";
    }
}
