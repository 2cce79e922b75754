namespace torneTec.Visualization.Layouter
{
    using System;

    /// <summary>
    /// Provides methods that allow convert streams between managed and unmanaged representations
    /// </summary>
    internal static class StreamConverter
    {
        /// <summary>
        /// Copies data from an unmanaged IStream to a managed Stream
        /// </summary>
        /// <param name="unmanagedStream">IStream to copy from</param>
        /// <param name="managedStream">Stream object to copy to</param>
        public static unsafe void CopyUnmanagedToManaged(System.Runtime.InteropServices.ComTypes.IStream unmanagedStream, System.IO.Stream managedStream)
        {
            // With a null source, nothing is copied and managedStream is not touched or rewound.
            if (unmanagedStream != null)
            {
                // Each Read asks for at most the buffer length, so the buffer is never overfilled.
                int bytesToCopy = 1024;
                int bytesCopied = 0;
                int bytesTotal = bytesToCopy;
                byte[] buffer = new byte[bytesToCopy];    // Get a buffer to be used for data transfer
                // Passing a null pointer tells IStream.Seek not to return the new position.
                IntPtr numBytes = IntPtr.Zero;  // should never use this, but apparently it's necessary
                // Origin 0 seeks from the start, so copying begins at offset 0 whatever the
                // current position is.
                unmanagedStream.Seek(0, 0, numBytes);                       // Set up the unmanaged stream to be at the beginning
                // Points at a local variable, so the pointer is valid only inside this method.
                // Read stores its byte count there.
                IntPtr ptrBytesCopied = new IntPtr(&bytesCopied);           // Create a managed pointer to look at the result of an IStream::Read.  Do here to avoid creating another pointer in loop

                do
                {
                    // Dump it into the managed stream
                    unmanagedStream.Read(buffer, bytesTotal, ptrBytesCopied);
                    // Only bytesCopied bytes are written, because the last read may fill the
                    // buffer only partly.
                    managedStream.Write(buffer, 0, bytesCopied);
                }
                while (bytesCopied != 0);

                // Reset unmanaged stream to initial position (not strictly neccessary, but a good idea, since we're not positive where else it's used)
                managedStream.Seek(0, System.IO.SeekOrigin.Begin);
                // managedStream must support seeking, otherwise the Seek above throws
                // NotSupportedException.
                unmanagedStream.Seek(0, 0, IntPtr.Zero);
            }
        }
    }
}
