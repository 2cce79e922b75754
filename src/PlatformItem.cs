using torneTec.Common.Messages;
using torneTec.Common.VariableAccessLib;
using System;
using System.Linq;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Class to store info about the platform stored in current layout
    /// </summary>
    internal class PlatformItem : IDisposable, IEquatable<PlatformItem>
    {
        public PlatformItem(string name, string guid)
        {
            this.Name = name;
            this.Guid = guid;

            // Starts empty so accessors can be added until Dispose.
            VariableAccessors = [];
        }

        /// <summary>
        /// Read only access to project guid
        /// </summary>
        public string Guid
        {
            get;
        }

        /// <summary>
        /// Access the project name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// readonly access to List of all affected variable accessor
        /// </summary>
        internal List<IVaVariableAccessor> VariableAccessors
        {
            get;
            private set;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// operator function
        /// </summary>
        public bool Equals(PlatformItem? p)
        {
            // Both guid and name must match; a null item never matches.
            return p != null && (p.Guid == this.Guid && p.Name == this.Name);
        }

        /// <summary>
        /// operator function
        /// </summary>
        public bool Equals(PlatformMappingItem p)
        {
            // A mapping matches when its source guid equals this guid and its missing item equals
            // this name.
            return p.Source.Guid == this.Guid && p.MissingItem == Name;
        }

        internal void AddVariableAccessor(IVaVariableAccessor varAccessor)
        {
            // Adds are silently ignored once Dispose has set the list to null, and an accessor
            // already in the list is not added again.
            if (VariableAccessors != null && !VariableAccessors.Contains(varAccessor))
            {
                VariableAccessors.Add(varAccessor);
            }
        }

        protected void Dispose(bool disposing)
        {
            // Dispose clears the list and then nulls it, so a second Dispose does nothing.
            if (VariableAccessors != null)
            {
                VariableAccessors.Clear();
                VariableAccessors = null;
            }
        }
    }

    internal class PlatformItemInfo
    {
        /// <summary>
        /// Platform info for one layout. keys: full qualified file name of layout; values: dict with missing platforms platform guid, platform name
        /// </summary>
        public Dictionary<string, Dictionary<string, PlatformItem>> LayoutToMissingPlatforms { get; } = new Dictionary<string, Dictionary<string, PlatformItem>>();
     }
}
