/*
 * Keeps a layout as an ordered list of in-memory streams and stores them together in one file.
 * OpenFile reads the file into the list, and SaveToStream writes the list back in the same format:
 * a BinaryFormatter-serialized int version, a 4-byte stream count, then for each stream an 8-byte
 * length followed by its bytes. Slot 0 holds the layout itself, slot 1 the connection data and
 * slot 2 the events data. The getters create missing slots where needed and rewind existing ones
 * to position 0 before handing them out. Save refills slot 0 from a LayoutDocument and then writes
 * every slot to FileName, or to a temporary name in the same directory if the document could not
 * be saved.
 */
namespace torneTec.Visualization.Layouter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using torneTec.Common;
    using MessageHandler = torneTec.Common.MessageHandler;
    using torneTec.Visualization.Layouter.Messages;

    /// <summary>
    /// Representation of the XDL stored in the Controldesk Experiment.
    /// </summary>
    internal class LayoutDocumentStore : IDisposable
    {
        /// <summary>
        /// Streams are copied in chunks of at most this many bytes. For example, a 10,000,000-byte
        /// stream goes as two 4,194,304-byte chunks followed by a 1,611,392-byte remainder.
        /// </summary>
        private const int MaxBuffer = 4194304;
        /// <summary>
        /// Written first by SaveToStream. OpenFile loads streams only when the stored value equals
        /// this; otherwise it reports the file as too old and leaves the list empty.
        /// </summary>
        private const int Version = 5;
        /// <summary>
        /// Indexed by role: 0 is the layout, 1 the connection data and 2 the events data.
        /// </summary>
        private List<Stream> layoutStreams;

        /// <summary>
        /// Opening happens here, so constructing a store for a path that does not exist creates an
        /// empty file there.
        /// </summary>
        public LayoutDocumentStore(string filename)
        {
            this.OpenFile(filename);
        }

        public string FileName
        {
            get;
            internal set;
        }

        public void Dispose()
        {
            if (this.layoutStreams != null)
            {
                // Walks from the last stream to the first, disposing each one and removing it so
                // the list shrinks as it goes.
                for (int i = this.layoutStreams.Count - 1; i >= 0; i--)
                {
                    this.layoutStreams[i].Dispose();
                    this.layoutStreams.RemoveAt(i);
                }

                this.layoutStreams = null;
            }
        }

        /// <summary>
        /// Writes the current slots to FileName without refreshing slot 0 from a document. On
        /// failure it logs the error, shows a message box unless running automated, and returns
        /// false.
        /// </summary>
        public bool Export()
        {
            FileStream fileStream = null;
            bool result = false;
            try
            {
                // File.Create truncates an existing file, so a failed export would leave a broken
                // file behind without the delete below.
                fileStream = File.Create(this.FileName);
                this.SaveToStream(fileStream);
                result = true;
            }
            catch (Exception e)
            {
                var msg = MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutExport(this.FileName));
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(e.Message), msg);

                if (!AutomationFlag.IsAutomated)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                // Removes the partly written file after a failure; any error from the delete is
                // swallowed so the finally block cannot throw.
                if (result == false)
                {
                    try
                    {
                        File.Delete(this.FileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns slot 1 rewound to the start, or null when it does not exist. Unlike the write
        /// variant it never creates the slot.
        /// </summary>
        public Stream GetLayoutConnectionStreamRead()
        {
            Stream layoutConnectionStream = null;
            if (this.layoutStreams.Count > 1)
            {
                layoutConnectionStream = this.layoutStreams[1];
                layoutConnectionStream.Position = 0;
            }

            return layoutConnectionStream;
        }

        /// <summary>
        /// Creates slot 1 when only slot 0 exists. With an empty list it returns null, because an
        /// added stream would land at index 0.
        /// </summary>
        public Stream GetLayoutConnectionStreamWrite()
        {
            Stream layoutConnectionStream = null;
            if (this.layoutStreams.Count > 1)
            {
                layoutConnectionStream = this.layoutStreams[1];
                layoutConnectionStream.Position = 0;
            }
            else if (this.layoutStreams.Count == 1)
            {
                this.layoutStreams.Add(new MemoryStream());
                layoutConnectionStream = this.layoutStreams[1];
            }

            return layoutConnectionStream;
        }

        /// <summary>
        /// Guarantees that slot 2 exists. With two slots it adds one; with one slot it adds two,
        /// giving an empty connection slot as well; with none it adds all three. Only an existing
        /// third slot is rewound.
        /// </summary>
        public Stream GetLayoutEventsStream()
        {
            Stream layoutEventsStream;
            if (this.layoutStreams.Count != 3)
            {
                if (this.layoutStreams.Count > 1)
                {
                    this.layoutStreams.Add(new MemoryStream());
                    layoutEventsStream = this.layoutStreams[2];
                }
                else
                {
                    if (this.layoutStreams.Count == 0)
                    {
                        this.layoutStreams.Add(new MemoryStream());
                    }

                    this.layoutStreams.Add(new MemoryStream());
                    this.layoutStreams.Add(new MemoryStream());
                    layoutEventsStream = this.layoutStreams[2];
                }
            }
            else
            {
                layoutEventsStream = this.layoutStreams[2];
                layoutEventsStream.Position = 0L;
            }

            return layoutEventsStream;
        }

        /// <summary>
        /// With reload, the streams are dropped from the list and the file at FileName is read
        /// again. Returns slot 0 rewound, or null when nothing was loaded.
        /// </summary>
        public Stream GetReadStream(bool reload = false)
        {
            Stream layoutStream = null;

            if (reload == true)
            {
                this.layoutStreams.Clear();
                this.layoutStreams = null;
                this.OpenFile(this.FileName);
            }

            if (this.layoutStreams != null &&
                this.layoutStreams.Count > 0)
            {
                layoutStream = this.layoutStreams[0];
                layoutStream.Position = 0;
            }

            return layoutStream;
        }

        /// <summary>
        /// Returns slot 0 emptied, creating it if the list is empty. The cast relies on slot 0
        /// being a MemoryStream, as every stream this class creates is.
        /// </summary>
        public Stream GetWriteStream()
        {
            if (this.layoutStreams.Count == 0)
            {
                this.layoutStreams.Add(new MemoryStream());
            }

            MemoryStream layoutStream = (MemoryStream)this.layoutStreams[0];
            layoutStream.SetLength(0);
            // After SetLength(0) makes the length zero, setting Capacity to 0 releases the old
            // buffer; Capacity cannot be set below Length.
            layoutStream.Capacity = 0;

            return layoutStream;
        }

        public bool Save(LayoutDocument lay)
        {
            bool result = true;

            // Points the store and the document's OldFileName at the document's current name
            // first, so a later reload or Export uses the new path.
            this.FileName = lay.OldFileName = lay.FileName; // remember, so we can reload
            Stream stream = this.GetWriteStream();
            try
            {
                if (stream != null)
                {
                    // The document writes itself into slot 0. A false return or an exception marks
                    // the whole save as failed; an exception is logged as a finish message.
                    result = lay.Save(stream, null, true);
                }
            }
            catch (Exception e)
            {
                result = false;
                MessageHandlerAccess.Instance.AddFinishMessage(new ErrorException(e.Message));
            }

            // store everything
            if (result == true)
            {
                FileStream fileStream = null;
                try
                {
                    // FileMode.Create truncates any existing file, and FileShare.Read still lets
                    // other readers open it while it is being written.
                    fileStream = File.Open(this.FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    this.SaveToStream(fileStream);
                }
                catch (Exception e)
                {
                    result = false;
                    MessageHandler.IMessage msg = MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutSave(this.FileName));
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(e.Message), msg);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }
            else
            {
                // Even when the document save failed, the current slots are written, but to a new
                // file in the layout's directory. GetTempFileName only supplies a unique base
                // name: the temp file it creates is deleted, and the name gets the configured
                // document extension. The result stays false.
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutSave(this.FileName));
                string tempFilename = Path.GetTempFileName();

                // change the extension
                string layoutDirectory = Path.GetDirectoryName(this.FileName);
                string tempName = Path.GetFileNameWithoutExtension(tempFilename);
                File.Delete(tempFilename);
                tempFilename = Path.Combine(layoutDirectory, tempName);
                tempFilename = Path.ChangeExtension(tempFilename, Configuration.Instance.DocumentExtension);

                System.IO.FileStream fileStream = null;
                try
                {
                    // A failure here is only logged; it does not change the already false result.
                    fileStream = File.OpenWrite(tempFilename);
                    this.SaveToStream(fileStream);
                }
                catch (Exception e)
                {
                    MessageHandler.IMessage msg = MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutSave(tempFilename));
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(e.Message), msg);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Empties slot 1 but keeps the slot itself, so the events stream stays at index 2.
        /// </summary>
        internal void RemoveConnectionStream()
        {
            if (this.layoutStreams.Count > 1)
            {
                this.layoutStreams[1].SetLength(0);
            }
        }

        private void OpenFile(string filename)
        {
            // Starts from an empty list each time. FileName is set even if reading fails later.
            this.layoutStreams = new List<Stream>();
            this.FileName = filename;

            // are we loading a file?
            if (File.Exists(filename) == true)
            {
                try
                {
                    FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    try
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new VersionOnlyBinder();
                        // The binder lets the header bind only to int, so a header of any other
                        // type raises a SerializationException. That exception is swallowed,
                        // leaving the list empty.
                        if ((int)formatter.Deserialize(fileStream) == Version)
                        {
                            byte[] bytes = new byte[4];

                            // read the number of stored Arrays to create
                            fileStream.Read(bytes, 0, 4);
                            // BitConverter uses the machine's byte order, the same order
                            // SaveToStream writes in.
                            int size = BitConverter.ToInt32(bytes, 0);

                            for (int i = 0; i < size; i++)
                            {
                                MemoryStream memoryStream = new MemoryStream();
                                bytes = new byte[8];
                                fileStream.Read(bytes, 0, 8);
                                // Each stream is preceded by its length as an 8-byte integer.
                                long remainingBytes = BitConverter.ToInt64(bytes, 0);

                                // the buffer size is limited to MaxBuffer by the memory stream
                                while (remainingBytes > MaxBuffer)
                                {
                                    bytes = new byte[MaxBuffer];
                                    fileStream.Read(bytes, 0, MaxBuffer);
                                    memoryStream.Write(bytes, 0, MaxBuffer);
                                    remainingBytes -= MaxBuffer;
                                }

                                if (remainingBytes > 0)
                                {
                                    // At this point the remainder is at most MaxBuffer, so the int
                                    // casts cannot overflow.
                                    bytes = new byte[remainingBytes];
                                    fileStream.Read(bytes, 0, (int)remainingBytes);
                                    memoryStream.Write(bytes, 0, (int)remainingBytes);
                                }

                                // Streams are added in file order with their position at the end;
                                // the getters rewind them before use.
                                this.layoutStreams.Add(memoryStream);
                            }
                        }
                        else
                        {
                            MessageHandlerAccess.Instance.SubmitMessage(new ErrorLayoutTooOld(filename));
                        }
                    }
                    catch (SerializationException)
                    {
                    }
                    finally
                    {
                        fileStream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // A missing file is created empty on disk, and the list stays empty.
                FileStream fileStream = File.Create(filename);
                fileStream.Close();
            }
        }

        private void SaveToStream(Stream stream)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // The version header comes first, so OpenFile can reject other formats before reading
            // any counts or lengths.
            binaryFormatter.Serialize(stream, Version);

            // serialize the number of strams to store
            byte[] bytes = BitConverter.GetBytes(this.layoutStreams.Count);
            // The count is written as a 4-byte integer.
            stream.Write(bytes, 0, bytes.Length);

            foreach (Stream s in this.layoutStreams)
            {
                // store only if all was stored in memory stream
                if (s is MemoryStream memoryStream)
                {
                    // The length is written as 8 bytes, then the content from position 0 in
                    // MaxBuffer chunks. An empty stream gets only its zero length.
                    long length = memoryStream.Length;
                    bytes = BitConverter.GetBytes(length);
                    stream.Write(bytes, 0, bytes.Length);

                    if (memoryStream.Length > 0)
                    {
                        memoryStream.Position = 0;

                        while (length > MaxBuffer)
                        {
                            bytes = new byte[MaxBuffer];
                            memoryStream.Read(bytes, 0, MaxBuffer);
                            stream.Write(bytes, 0, MaxBuffer);
                            length -= MaxBuffer;
                        }

                        if (length > 0)
                        {
                            bytes = new byte[length];
                            memoryStream.Read(bytes, 0, (int)length);
                            stream.Write(bytes, 0, (int)length);
                        }
                    }
                }
            }

            // Only flushes; closing the target stream is left to the caller.
            stream.Flush();
        }

        /// <summary>
        /// Restricts the deserialization of the file header to the version number.
        /// </summary>
        private sealed class VersionOnlyBinder : SerializationBinder
        {
            /// <summary>
            /// Accepts only the type whose full name matches System.Int32; any other name is
            /// rejected with its name in the exception message.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(int).FullName)
                {
                    return typeof(int);
                }

                throw new SerializationException(typeName);
            }
        }
    }
}
