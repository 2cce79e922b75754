// Stand-in for the Windows assembly PresentationCore (System.Windows.Media), which Mono does not ship: the image
// types the global search hands to the host with each search result. An image keeps the encoded picture it was
// made from; nothing here draws it.
namespace System.Windows.Media
{
    /// <summary>
    /// An image.
    /// </summary>
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// When a bitmap reads its stream.
    /// </summary>
    public enum BitmapCacheOption
    {
        Default = 0,
        OnDemand = 0,
        OnLoad = 1,
        None = 2,
    }

    /// <summary>
    /// A bitmap image.
    /// </summary>
    public abstract class BitmapSource : ImageSource
    {
        /// <summary>Gets the encoded picture.</summary>
        public byte[] EncodedData { get; protected set; }
    }

    /// <summary>
    /// A bitmap read from an encoded stream.
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapCacheOption CacheOption { get; set; }

        public IO.Stream StreamSource { get; set; }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Reads the stream: the image keeps its content, so the stream may be closed afterwards.
        /// </summary>
        public void EndInit()
        {
            var data = new IO.MemoryStream();
            StreamSource?.CopyTo(data);
            EncodedData = data.ToArray();
        }
    }
}
