/*
 * Wraps a list of module settings owned elsewhere and edits it in place, finding items by Id. Get,
 * Update and Remove by id all go through TryGet, which takes the first setting whose Id matches,
 * so they throw KeyNotFoundException when none does.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    internal class ModuleSettingPersistableCollection : IModuleSettingPersistableCollection
    {
        private readonly List<ModuleSettingPersistable> _list;
        private readonly ApplicationModuleSettingsPersistable _parent;

        public ModuleSettingPersistableCollection(ApplicationModuleSettingsPersistable parent, List<ModuleSettingPersistable> list)
        {
            _list = list;
            _parent = parent;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerator<IModuleSettingPersistable> GetEnumerator() => _list.GetEnumerator();

        public bool Exists(string id)
        {
            return TryGet(id, out _);
        }

        public bool TryGet(string id, out IModuleSettingPersistable value)
        {
            value = _list.FirstOrDefault(p => p.Id == id);
            return value != null;
        }

        public IModuleSettingPersistable Get(string id)
        {

            if (!TryGet(id, out var value))
            {
                throw new KeyNotFoundException($"No Module Setting found with id ({id}).");
            }

            return value;
        }

        /// <summary>
        /// No check for an existing id is made; if an id is added twice, lookups keep returning the
        /// earlier entry. configure runs before the item is appended, so an exception there leaves
        /// the list unchanged.
        /// </summary>
        public IModuleSettingPersistable Add(string id, Mimedor.Persistence.ModuleSettingControlType controlType, string title, string module, string value, System.Action<IModuleSettingPersistable> configure = null)
        {
            var item = new ModuleSettingPersistable
            {
                Id = id,
                ControlType = controlType.ToInternal(),
                Title = title,
                Module = module,
                Value = value
            };

            configure?.Invoke(item);

            _list.Add(item);
            return item;
        }

        /// <summary>
        /// Value is set before configure runs, so configure sees the new value and may overwrite
        /// it.
        /// </summary>
        public IModuleSettingPersistable Update(string id, string value, System.Action<IModuleSettingPersistable> configure = null)
        {
            var setting = Get(id);
            setting.Value = value;
            configure?.Invoke(setting);
            return setting;
        }

        public void Remove(string id)
        {
            Remove(Get(id));
        }

        /// <summary>
        /// An object that is not a ModuleSettingPersistable casts to null, which the list does not
        /// find, so the call does nothing.
        /// </summary>
        public void Remove(IModuleSettingPersistable property)
        {
            _list.Remove(property as ModuleSettingPersistable);
        }
    }
}
