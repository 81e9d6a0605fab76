/*
 * Exposes a setting's option list through the interface and changes that same list in place, so
 * additions and removals show up when the owning setting is serialized.
 */
using System.Collections;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    internal class SettingFieldOptionPersistableCollection : ISettingFieldOptionPersistableCollection
    {
        private readonly List<SettingFieldOptionPersistable> _list;
        private readonly ModuleSettingPersistable _parent;

        public SettingFieldOptionPersistableCollection(ModuleSettingPersistable parent, List<SettingFieldOptionPersistable> properties)
        {
            _list = properties;
            _parent = parent;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerator<ISettingFieldOptionPersistable> GetEnumerator() => _list.GetEnumerator();

        /// <summary>
        /// Appends without checking for an existing value or description, so equal options can
        /// appear more than once.
        /// </summary>
        public ISettingFieldOptionPersistable Add(string description, string value)
        {
            var option = new SettingFieldOptionPersistable()
            {
                Description = description,
                Value = value
            };
            _list.Add(option);
            return option;
        }

        /// <summary>
        /// Removes only that same object; an option of another type is cast to null and nothing is
        /// removed.
        /// </summary>
        public void Remove(ISettingFieldOptionPersistable option)
        {
            _list.Remove(option as SettingFieldOptionPersistable);
        }
    }
}
