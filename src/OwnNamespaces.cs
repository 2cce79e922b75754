// The plug-in's own namespaces that files import but that hold no type of their own yet; each needs one type to exist.

namespace torneTec.Visualization.Layouter.ExperimentAccess
{
    /// <summary>Access to experiments (namespace of the Layouter).</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace torneTec.Visualization.Layouter.Util
{
    /// <summary>Utilities (namespace of the Layouter).</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace torneTec.Visualization.Layouter.VisualStudio.Navigator
{
    /// <summary>Navigator parts (namespace of the Layouter).</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace torneTec.Visualization.Layouter.VisualStudio.Navigator.Items
{
    /// <summary>Navigator items (namespace of the Layouter).</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace torneTec.Visualization.Layouter.InstrumentLibraries
{
    /// <summary>Instrument libraries (namespace of the Layouter).</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace torneTec.Visualization.Layouter.Framework
{
    /// <summary>Framework parts (namespace of the Layouter).</summary>
    internal static class NamespaceDoc
    {
    }
}
