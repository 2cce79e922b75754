/*
 * Keeps an ordered list of arbitrary component objects that callers add, fetch and remove by
 * position or by type. FireInitialized lets the owner raise the parameterless Initialized event,
 * and it does nothing when no handler is attached.
 */
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    sealed class ClientComponentCollection : IClientComponentCollection2
    {
        public ClientComponentCollection()
        {
            components = new List<object>();
        }

        readonly List<object> components;

        internal void Clear()
        {
            components.Clear();
        }

        internal void FireInitialized()
        {
            if (Initialized != null) Initialized();
        }

        #region IClientComponentCollection2 Members

        public event ClientInitializedEventHandler Initialized;

        public int Count
        {
            get { return components.Count; }
        }

        public void AddComponent(object comp)
        {
            components.Add(comp);
        }

        public T Component<T>()
        {
            return Find<T>();
        }

        public object Component(int index)
        {
            return components[index];
        }

        public void RemoveComponent(int index)
        {
            components.RemoveAt(index);
        }

        #endregion

        #region Internal Members

        internal void Remove(object component)
        {
            components.Remove(component);
        }

        #endregion

        private T Find<T>()
        {
            T result = default(T);
            // Scans from index 0 and stops once a match has been assigned, so for reference types
            // the earliest added instance wins; with no match the result stays default(T), for
            // example null.
            for (int i = 0; i < components.Count && result == null; i++)
            {
                if (components[i] is T)
                {
                    result = (T)components[i];
                }
            }
            return result;
        }
    }
}
