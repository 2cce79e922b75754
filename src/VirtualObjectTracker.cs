/*
 * Keeps a process-wide map from case-insensitive string keys to groups of bound objects, so code
 * can find, move or drop objects by key. Each key owns a VirtualObject holding a list of distinct
 * bindings. Bind creates the group on first use, RemoveBinding deletes it when its last object
 * leaves, and UpdateKey moves a whole group to another key. Lookups by type return the first
 * binding whose class is T or derives from it.
 */
using torneTec.Common;
using System;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    internal class VirtualObject
    {
        //Bindings from key to layoutobject
        internal List<object> Bindings { get; } = new List<object>();

        public void Add(object boundObject)
        {
            // Duplicates are filtered with List.Contains, that is by Equals, so binding the same
            // object twice to one key keeps a single entry.
            if(!Bindings.Contains(boundObject))
            {
                Bindings.Add(boundObject);
            }               
        }

        public void Remove(object boundObject)
        {
            Bindings.Remove(boundObject);
        }

        internal void Clear()
        {
            // Disposes every binding that implements IDisposable before emptying the list, so
            // clearing a group also ends those objects' lifetimes.
            foreach (object binding in Bindings)
            {
                (binding as IDisposable)?.Dispose();
            }
            Bindings.Clear();
        }

        internal T GetBoundObject<T>()
        {
            T boundObject = default;
            foreach (object binding in Bindings)
            {
                Type bindingType = binding.GetType();
                // Matching follows the class hierarchy only: with T = Control a Button binding
                // matches, but an object that merely implements an interface T does not. The first
                // match in binding order wins, and default(T) is returned when nothing matches.
                if (bindingType == typeof(T) || bindingType.IsSubclassOf(typeof(T)))
                {                   
                    boundObject = (T)binding;
                    break;                    
                }
            }
            return boundObject;           
        }
    }
    
    public class VirtualObjectTracker
    {
        //Bindings from key to virtualObject
        private readonly Dictionary<string, VirtualObject> keyObjectBindings;

        public readonly static VirtualObjectTracker Instance = new VirtualObjectTracker();

        private VirtualObjectTracker()
        {
            // With OrdinalIgnoreCase, "Gauge1" and "GAUGE1" address the same group.
            keyObjectBindings = new Dictionary<string, VirtualObject>(StringComparer.OrdinalIgnoreCase);
        }

        public void Bind(string key, object boundObject)
        {
            VirtualObject virtualObject;
            if (keyObjectBindings.ContainsKey(key))
            {
                if (keyObjectBindings.TryGetValue(key, out virtualObject))
                {
                    virtualObject.Add(boundObject);
                }               
            }
            else
            {
                virtualObject = new VirtualObject();
                virtualObject.Add(boundObject);
                keyObjectBindings.Add(key, virtualObject);              
            }           
        }

        public void Clear()
        {
            foreach (VirtualObject virtualObject in keyObjectBindings.Values)
            {
                virtualObject.Clear();
            }

            keyObjectBindings.Clear();
        }

        //returns the only object of type T bound to the key. 
        internal T GetBinding<T>(String key)
        {
            T binding = default;
            if(keyObjectBindings.TryGetValue(key, out VirtualObject virtObject))
            {                
                binding = virtObject.GetBoundObject<T>();
            }
            return binding;            
        }

        internal void RemoveBinding(string key, object boundObject)
        {
            if (keyObjectBindings.TryGetValue(key, out VirtualObject virtObject))
            {
                virtObject.Remove(boundObject);
                // Removing the last object also removes the key, so GetBinding then returns
                // default instead of finding an empty group.
                if (virtObject.Bindings.Count == 0)
                {
                    virtObject.Bindings.Clear();
                    keyObjectBindings.Remove(key);
                }
            }
        }

        internal void UpdateKey(string oldKey, string newKey)
        {
            if (!string.IsNullOrWhiteSpace(oldKey) && !string.IsNullOrWhiteSpace(newKey))
            {
                // Blank keys make this a no-op. The old entry is removed first and each object is
                // re-bound, merging into any existing group: if "a" holds x,y and "b" holds y, "b"
                // ends up holding y,x.
                if (keyObjectBindings.TryGetValue(oldKey, out VirtualObject virtObject))
                {
                    keyObjectBindings.Remove(oldKey);
                    virtObject.Bindings.ForEach(binding => Bind(newKey, binding));
                }
            }
        }
    }
}
