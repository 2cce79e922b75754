/*
 * Represents one row of the platform mapping: a missing source platform and an optional choice
 * among the existing platforms. The list of existing platforms is static, so every row shares it,
 * and Target resolves SelectedIndex against it. Equality compares the source's guid and name.
 */
using System;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    internal class PlatformMappingItem : IEquatable<PlatformMappingItem>
    {
        /// <summary>
        /// Static and replaced by the second constructor, so creating a row that way changes the
        /// list seen by all rows.
        /// </summary>
        public static List<PlatformItem> ExistingPlatformItems { get; private set; } = new List<PlatformItem>();

        /// <summary>
        /// -1 means nothing is selected and makes Target return null; any other value must be a
        /// valid index into the shared list.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;

        public PlatformMappingItem(string name, string guid)
        {
            Source = new PlatformItem(name, guid);
        }

        public PlatformMappingItem(PlatformItem missingItem, List<PlatformItem> existingItems)
        {
            Source = missingItem;
            ExistingPlatformItems = existingItems;
        }

        public List<string> ExistingItemsList { get => XDeskLayouterHelpers.ToStringList(ExistingPlatformItems); }

        public string MissingItem
        {
            get
            {
                return Source.Name;
            }
        }

        public PlatformItem Source { get; }

        public PlatformItem Target
        {
            get
            {
                PlatformItem item = null;

                if (SelectedIndex != -1)
                {
                    item = ExistingPlatformItems[SelectedIndex];
                }

                return item;
            }
        }

        public bool Equals(PlatformMappingItem platformItem)
        {
            return platformItem == null ? false : platformItem.Source.Guid == Source.Guid && platformItem.Source.Name == Source.Name;
        }

        public bool Equals(PlatformItem platformItem)
        {
            return platformItem.Guid == Source.Guid && platformItem.Name == Source.Name;
        }
    }
}
