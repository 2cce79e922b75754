// Stand-in for torneTec.Visualization (the instrument library): typed access to SerializationInfo.
using System.Runtime.Serialization;

namespace torneTec.Visualization
{
    /// <summary>
    /// Typed reading of serialized values.
    /// </summary>
    public static class SerializationInfoExtensions
    {
        public static T GetValue<T>(this SerializationInfo info, string name)
        {
            return (T)info.GetValue(name, typeof(T));
        }
    }
}
