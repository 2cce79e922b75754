// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the item type codes
// kept in IDSNavigatorItem.Type.
// The type codes are int constants (not an enum) because callers use them both ways: PEE:87/182 compare
// "item.Type == ItemType.ITEM_TYPE_DOCUMENT" while PNA:66/210 and LEA use "item.Type == (int)ItemType.ITM_FILE",
// switch over "case (int)ItemType.ITM_ROOT:" and pass "ItemType type" parameters. With IDSNavigatorItem.Type as int
// and ItemType as a struct of int constants (implicitly convertible to and from int) all of them compile.
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// The type of a navigator item (the value of <see cref="IDSNavigatorItem.Type"/>). Names that stand for the same
    /// kind of item share one value.
    /// </summary>
    public readonly struct ItemType : IEquatable<ItemType>
    {
        /// <summary>A project.</summary>
        public const int ITEM_TYPE_PROJECT = 1;

        /// <summary>An experiment of a project.</summary>
        public const int ITEM_TYPE_EXPERIMENT = 2;

        /// <summary>A folder.</summary>
        public const int ITEM_TYPE_FOLDER = 3;

        /// <summary>The root item of a component in an experiment (a folder).</summary>
        public const int ITM_ROOT = ITEM_TYPE_FOLDER;

        /// <summary>A plain file (opened by the shell).</summary>
        public const int ITEM_TYPE_FILE = 4;

        /// <summary>A document of a component (e.g. a layout file).</summary>
        public const int ITEM_TYPE_DOCUMENT = 5;

        /// <summary>A document of a component (e.g. a layout file); the same as <see cref="ITEM_TYPE_DOCUMENT"/>.</summary>
        public const int ITM_FILE = ITEM_TYPE_DOCUMENT;

        /// <summary>A group the user created below a component's root.</summary>
        public const int ITM_USER_GROUP = 6;

        /// <summary>A group of a vehicle (platform) below a component's root.</summary>
        public const int ITM_VEHICLE_GRP = 7;

        /// <summary>Initializes a new instance of the <see cref="ItemType"/> struct.</summary>
        /// <param name="value">The type code.</param>
        public ItemType(int value)
        {
            this.Value = value;
        }

        /// <summary>Gets the type code.</summary>
        public int Value { get; }

        /// <summary>Converts a type code.</summary>
        public static implicit operator ItemType(int value) => new ItemType(value);

        /// <summary>Gets the type code.</summary>
        public static implicit operator int(ItemType type) => type.Value;

        /// <inheritdoc/>
        public bool Equals(ItemType other) => this.Value == other.Value;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is ItemType other && this.Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => this.Value;

        /// <inheritdoc/>
        public override string ToString() => this.Value.ToString();
    }
}
