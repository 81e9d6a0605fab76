using System;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.Metadata.Models
{

    /// <summary>
    /// A stereotype property that keeps its raw string together with a typed value computed lazily.
    /// </summary>
    public class StereotypeProperty<T> : IStereotypeProperty, IStereotypeProperty<T>
    {
        private readonly string _stringValue;
        private readonly Func<T> _typedValueFunc;
        private readonly StereotypePropertyPersistable _persistable;
        private readonly IStereotypePropertyDefinition _definition;
        private T _typedValue;
        private bool _typeValueResolved;

        public StereotypeProperty(IStereotypePropertyDefinition definition, StereotypePropertyPersistable persistable, T typedValue)
        {
            _persistable = persistable;
            _stringValue = _persistable.Value;
            // A value given eagerly is still wrapped in a function so both constructors share the
            // same lazy path.
            _typedValueFunc = () => typedValue;
            _definition = definition;
        }

        public StereotypeProperty(IStereotypePropertyDefinition definition, StereotypePropertyPersistable persistable, Func<T> typedValueFunc)
        {
            _persistable = persistable;
            _stringValue = persistable.Value;
            _typedValueFunc = typedValueFunc;
            _definition = definition;
        }

        public string PropertyDefinitionId => _persistable.DefinitionId;
        public string Key => _persistable.Name;

        /// <summary>
        /// Value of the property as a string value. This is used in non-typed scenarios where the parsed dynamic type is not known.
        /// </summary>
        string IStereotypeProperty.Value => _stringValue;

        /// <summary>
        /// Typed value of the property. This value is evaluated lazily and using the declared <see cref="IStereotypePropertyDefinition"/>.
        /// Evaluation can be costly depending on if an element is being resolved, thus we defer evaluation to later stages, such as during execution of template.
        /// </summary>
        T IStereotypeProperty<T>.Value
        {
            get
            {
                // The flag rather than a null test marks resolution, so a null or default result
                // is cached too and not recomputed.
                if (_typeValueResolved)
                    return _typedValue;

                // The flag is set before evaluating, so if the function throws, later reads return
                // default(T) and do not retry. This is not thread-safe.
                _typeValueResolved = true;
                return _typedValue = _typedValueFunc();
            }
        }
        /// <summary>
        /// Neither property is ever assigned here, so both always read as their defaults.
        /// </summary>
        public StereotypePropertyControlType ControlType { get; }
        public StereotypePropertyOptionsSource OptionsSource { get; }

        public override string ToString()
        {
            return $@"[{Key} - {_stringValue}]";
        }
    }
}
