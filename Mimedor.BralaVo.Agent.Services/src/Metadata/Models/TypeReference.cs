/*
 * Wraps a persisted type reference and resolves its target element on demand through the
 * PackageLoader. Generic type parameters are wrapped recursively at construction, each sharing the
 * parent element and loader. Element looks the type up by id; when there are generic parameters
 * and an IElement is found, it becomes a ClosedGenericElement, and otherwise it falls back to a
 * generic type from the parent element. The first non-null result is cached. Equality and hashing
 * use the element id, nullability and collection flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Exceptions;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Helpers = Mimedor.BralaVo.Agent.Persistence.Dsl.Helpers;

namespace Mimedor.Metadata.Models
{
    public class TypeReference : ITypeReference
    {
        private readonly string _typeId;
        private readonly Mimedor.BralaVo.Agent.Persistence.Model.TypeReferencePersistable _typeReference;
        private readonly IElement _parentElement;
        private readonly Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler.PackageLoader _loader;
        private ICanBeReferencedType _element;

        public TypeReference(Mimedor.BralaVo.Agent.Persistence.Model.TypeReferencePersistable typeReference, IElement parentElement, Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler.PackageLoader loader)
        {
            _typeReference = typeReference;
            _parentElement = parentElement;
            _loader = loader;

            _typeId = typeReference.TypeId;

            IsNullable = typeReference.IsNullable;
            IsCollection = typeReference.IsCollection;
            // Each nested parameter is a TypeReference with the same parent and loader, so
            // parameters of parameters are wrapped the same way.
            GenericTypeParameters = typeReference.GenericTypeParameters.Select(x => new TypeReference(x, parentElement, _loader)).ToList<ITypeReference>() ?? new List<ITypeReference>();
            Comment = typeReference.Comment;
        }

        /// <summary>
        /// Used to create a type reference that is only valid for a certain point in time within the origin's model.
        /// Scenarios:
        /// 1. After a Closed Generic Element Type has been created where the Element has a reference to another element, ensure
        /// we pass in the closed-generic going forward.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public TypeReference CreateForClosedGenericType(ClosedGenericElement element)
        {
            // Reuses the persisted data and loader but takes the closed generic element as the new
            // parent, with an empty cache, so the fallback lookup and error messages use that
            // element.
            return new TypeReference(_typeReference, element, _loader);
        }

        public bool IsNullable { get; }
        public bool IsCollection { get; }

        public string ElementId => _typeId;

        public string GenericTypeId => _typeReference.GenericTypeId;

        public ICanBeReferencedType Element
        {
            get
            {
                // A missing type id gives null even when the reference is marked required.
                if (_typeId == null)
                {
                    return null;
                }

                try
                {
                    // The lookup runs on every access, but "??=" keeps the first non-null result.
                    // If both the lookup and the fallback return null, nothing is cached and the
                    // next access tries again.
                    var type = _loader.TryLookupType(_typeId);
                    // Type could have been found, but we'll have to check if we need to create a ClosedGenericElement:
                    if (GenericTypeParameters.Any() && type is IElement element)
                    {
                        type = new ClosedGenericElement(element, GenericTypeParameters);
                    }

                    // Keep a reference to this element found because DSL may give us a different type the next time around.
                    _element ??= type ??
                                 Helpers.TryGetGenericType(_parentElement, _typeId);

                    // A required reference that cannot be resolved throws ElementException naming
                    // the parent element and the id.
                    if (_typeReference.IsRequired)
                    {
                        return _element ?? throw new ElementException(_parentElement, $"Failed to find type-reference element with Id: {_typeId}");
                    }

                    return _element;
                }
                catch (ElementException)
                {
                    // ElementException passes through unchanged; any other failure is wrapped with
                    // the parent element and the package name.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to find referenced type for {_parentElement} in package [{_typeReference.TypePackageName}]", ex);
                }
            }
        }

        public IEnumerable<ITypeReference> GenericTypeParameters { get; }
        public string Comment { get; }

        public override string ToString()
        {
            return $@"[{Element.Name} - {_typeId}] ({Element.SpecializationType})";
        }

        /// <summary>
        /// A type reference has no stereotypes of its own; it exposes those of its parent element.
        /// </summary>
        public IEnumerable<IStereotype> Stereotypes => _parentElement.Stereotypes;

        public bool Equals(ITypeReference other)
        {
            // When other is null, IsNullable is compared against a null bool?, which is false, so
            // the result is false even if ElementId is null.
            return ElementId == other?.ElementId &&
                   IsNullable == other?.IsNullable &&
                   IsCollection == other?.IsCollection;
        }

        protected bool Equals(TypeReference other)
        {
            return Equals((ITypeReference)other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Only an exact runtime type match goes on to the field comparison.
            if (obj.GetType() != GetType())
                return false;
            return Equals((TypeReference)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three values that Equals compares, so equal references hash alike.
            return HashCode.Combine(_typeId, IsNullable, IsCollection);
        }
    }
}
