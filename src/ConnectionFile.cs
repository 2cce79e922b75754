/*
 * Keeps a set of named ConnectionStream entries and stores them as one BinaryFormatter-serialized
 * list, either in a file on disk or only in memory, depending on ItemLocation. Open copies the
 * whole file into a MemoryStream and deserializes the list from it. Callers then fetch, add,
 * replace or remove entries by name. Save serializes the list back into the same buffer, and
 * SaveToDisk copies that buffer over the file. The buffer and the isOpen flag are shared by every
 * method, so Open must run before any member that touches the list. A file that cannot be
 * deserialized gives an empty list and a one-time "_old" backup copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace torneTec.Visualization.Layouter
{
    sealed internal class ConnectionFile
    {
        /// <summary>
        /// Entries are matched by Name with a linear search, and the first match wins. The list is
        /// null until Open runs.
        /// </summary>
        private List<ConnectionStream> connectionStreams;
        /// <summary>
        /// Becomes true once file content has been loaded into the buffer or a new file was
        /// requested. While it is true, Open and AssignNewPath skip their loading work.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// A MemoryStream holding the whole serialized file. Save writes into it and SaveToDisk
        /// copies it out.
        /// </summary>
        private Stream stream;

        /// <summary>
        /// For "C:\data\plant.abc", FileName becomes "plant" plus the configured extension and Path
        /// becomes "C:\data". A Memory location keeps only "plant" and leaves Path null. A null or
        /// whitespace path leaves both null.
        /// </summary>
        public ConnectionFile(String fullPath, ItemLocation location)
        {
            if (!String.IsNullOrWhiteSpace(fullPath)) {
                FileName = System.IO.Path.GetFileNameWithoutExtension(fullPath);
                if (location != ItemLocation.Memory)
                {
                    Path = System.IO.Path.GetDirectoryName(fullPath);
                    FileName = FileName + Configuration.Instance.ConnectionFileExtension;
                }
            }
        }

        public string FileName { get; }
        public String Path { get; private set; }

        /// <summary>
        /// The entry list is left untouched. Only the buffer is released, so the next Open builds a
        /// fresh buffer and reloads.
        /// </summary>
        public void Close()
        {

            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
                stream = null;
            }

            isOpen = false;
        }

        /// <summary>
        /// A matching entry is rewound to position 0 so the caller reads it from the start. When
        /// nothing matches, a new empty entry is appended only if createNew is true; otherwise the
        /// result is null.
        /// </summary>
        public ConnectionStream GetConnectionStream(String key, bool createNew = true)
        {
            ConnectionStream connectionStream = null;

            foreach (ConnectionStream cs in connectionStreams)
            {
                if (cs.Name == key)
                {
                    connectionStream = cs;
                    connectionStream.Stream.Position = 0;
                    break;
                }
            }

            if (createNew && connectionStream == null)
            {
                connectionStream = new ConnectionStream(key);
                connectionStreams.Add(connectionStream);
            }

            return connectionStream;
        }

        /// <summary>
        /// The entry is created if missing and then truncated, so the caller always writes into an
        /// empty stream.
        /// </summary>
        public ConnectionStream GetConnectionStreamWrite(String key)
        {
            ConnectionStream connectionStream = GetConnectionStream(key);
            connectionStream.Truncate();
            return connectionStream;
        }

        /// <summary>
        /// Legacy means that the configured location applies; any other value overrides it. The
        /// buffer is built only when none exists. After that, isNew either clears the list or the
        /// list is deserialized from the buffer.
        /// </summary>
        public void Open(bool isNew, ItemLocation location = ItemLocation.Legacy)
        {
            if (!isOpen)
            {
                ItemLocation currentLocation = Configuration.Instance.ConnectionFileLocation;
                if (location != ItemLocation.Legacy)
                {
                    currentLocation = location;
                }

                if (stream == null)
                {

                    // The directory is created even for a new file, so that SaveToDisk can later
                    // create the file inside it.
                    if (currentLocation != ItemLocation.Memory && !Directory.Exists(Path))
                    {
                        Directory.CreateDirectory(Path);
                    }

                    stream = new MemoryStream();

                    if (!isNew)
                    {
                        if (currentLocation != ItemLocation.Memory)
                        {
                            // When the file is missing, isOpen stays false and the buffer stays
                            // empty, so the length check further down yields an empty list.
                            if (FileExists())
                            {
                                try
                                {
                                    using (FileStream fs = new FileStream(System.IO.Path.Combine(Path, FileName), FileMode.Open, FileAccess.Read))
                                    {
                                        fs.CopyTo(stream);
                                    }
                                    stream.Position = 0;
                                    isOpen = true;
                                }
                                catch (Exception e)
                                {
                                    // Dropping the half-filled buffer lets a later Open retry from
                                    // scratch. The exception is rethrown with its original stack
                                    // trace.
                                    stream = null;
                                    ExceptionDispatchInfo.Capture(e).Throw();
                                }
                            } else if (!LayouterExperimentAccess.Instance.IsLoading)
                            {
                            }
                        }
                    }
                    else
                    {
                        isOpen = true;
                    }
                }

                if (isNew)
                {
                    if (connectionStreams == null)
                    {
                        connectionStreams = new List<ConnectionStream>();
                    }
                    connectionStreams.Clear();

                    // A memory-only file starts with one empty entry named after FileName.
                    if (currentLocation == ItemLocation.Memory)
                    {
                        GetConnectionStreamWrite(FileName);
                    }
                }
                else
                {

                    // An empty buffer, as for a memory location or a missing file, gives an empty
                    // list without calling the formatter.
                    if (stream.Length == 0)
                    {
                        connectionStreams = new List<ConnectionStream>();
                        return;
                    }

                    long position = stream.Position;

                    try
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        // The binder decides which type each serialized type name is resolved to.
                        formatter.Binder = KnownTypesBinder.ConnectionFile;
                        connectionStreams = (List<ConnectionStream>)formatter.Deserialize(stream);
                    }
                    catch (Exception e)
                    {
                        // The buffer is cut back to where reading started, which is 0 after a
                        // load, so unreadable bytes are discarded before the next Save.
                        stream.Position = position;
                        stream.SetLength(position);
                        connectionStreams = new List<ConnectionStream>();
                        if (FileName != null)
                        {
                            // The backup name puts "_old" before the extension: "a.ext" becomes
                            // "a_old.ext". The copy is made only if no backup exists yet, so the
                            // first backup is kept.
                            String backupFileName = System.IO.Path.Combine(Path, System.IO.Path.GetFileNameWithoutExtension(FileName)) + "_old" + System.IO.Path.GetExtension(FileName);
                            if (!File.Exists(backupFileName))
                            {
                                File.Copy(System.IO.Path.Combine(Path, FileName), backupFileName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole list into the buffer starting at position 0. Each entry's stream is
        /// rewound first.
        /// </summary>
        public void Save()
        {
            if (stream != null)
            {
                stream.Position = 0;
                BinaryFormatter formatter = new BinaryFormatter();

                foreach (ConnectionStream cs in connectionStreams)
                {
                    cs.Stream.Position = 0;
                }

                formatter.Serialize(stream, connectionStreams);
            }
        }

        public void SaveToDisk()
        {

            if (stream != null)
            {
                FileStream fs = null;
                try
                {
                    // The file is opened before Save runs, so a failure to open it stops the save
                    // before the buffer changes. The file is then truncated and gets the full
                    // buffer, and Flush(true) forces the data to disk. The handle is closed in
                    // finally.
                    fs = new FileStream(System.IO.Path.Combine(Path, FileName), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    Save();
                    fs.Position = 0;
                    fs.SetLength(0);
                    if (stream != null)
                    {
                        stream.Position = 0;
                        stream.CopyTo(fs);
                    }
                    fs.Flush(true);
                }
                catch (Exception e)
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Null entries are ignored. An entry whose name already exists is not added, so the
        /// existing one stays.
        /// </summary>
        internal void Add(ConnectionStream cs)
        {
            if (cs != null && GetConnectionStream(cs.Name, false) == null)
            {
                connectionStreams.Add(cs);
            }
        }

        /// <summary>
        /// Works only while the file is not open. If the file exists in the new directory and the
        /// location is not Memory, a one-time "_old" backup is made and the file bytes are loaded
        /// into the buffer.
        /// </summary>
        internal void AssignNewPath(String newPath, ItemLocation loc)
        {
            if (!isOpen)
            {

                Path = newPath;

                if (FileExists() && loc != ItemLocation.Memory)
                {
                    try
                    {
                        String currentPath = System.IO.Path.Combine(Path, FileName);
                        String backupFileName = System.IO.Path.Combine(Path, System.IO.Path.GetFileNameWithoutExtension(FileName) + "_old" + System.IO.Path.GetExtension(FileName));
                        if (!File.Exists(backupFileName))
                        {
                            File.Copy(currentPath, backupFileName);
                        }

                        FileStream fs = new FileStream(System.IO.Path.Combine(Path, FileName), FileMode.Open, FileAccess.Read);
                        fs.CopyTo(stream);
                        fs.Close();
                        stream.Position = 0;
                        isOpen = true;
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Opening the file for writing and closing it at once shows whether it is writable. The
        /// resulting exception is rethrown. A missing file or a Memory location passes without a
        /// check.
        /// </summary>
        internal void CheckWritable()
        {
            if (Configuration.Instance.ConnectionFileLocation != ItemLocation.Memory)
            {
                String currentPath = System.IO.Path.Combine(Path, FileName);
                if (File.Exists(currentPath))
                {
                    try
                    {
                        File.OpenWrite(currentPath).Close();
                    }
                    catch (Exception e)
                    {
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the truncated entry with the empty name.
        /// </summary>
        internal ConnectionStream GetEmptyConnectionStream()
        {
            return GetConnectionStreamWrite(String.Empty);
        }

        internal void RemoveConnectionStream(String key)
        {
            // Entries are removed only when the configured location is Experiment or the key is
            // empty; otherwise the call does nothing.
            if (Configuration.Instance.ConnectionFileLocation == ItemLocation.Experiment || key == String.Empty)
            {
                ConnectionStream cs = GetConnectionStream(key, false);
                if (cs != null)
                {
                    connectionStreams.Remove(cs);
                }
            }
        }

        /// <summary>
        /// If the stored entry is shorter than the incoming one, it is replaced by a fresh entry;
        /// otherwise it is truncated and overwritten in place. For example, a stored 10-byte entry
        /// and an incoming 40-byte one lead to a new entry, while stored 40 and incoming 10 reuse
        /// the old one. Copying starts at the source's position 0.
        /// </summary>
        internal void ReplaceConnectionStream(ConnectionStream cs, String key)
        {
            ConnectionStream oldCS = GetConnectionStream(key);
            if (oldCS.Stream.Length < cs.Stream.Length)
            {
                connectionStreams.Remove(oldCS);
                ConnectionStream newCS = new ConnectionStream(key);
                // Add accepts newCS because the old entry with this key was already removed.
                Add(newCS);
                cs.Stream.Position = 0;
                cs.Stream.CopyTo(newCS.Stream);
            }
            else
            {
                oldCS.Truncate();
                cs.Stream.Position = 0;
                cs.Stream.CopyTo(oldCS.Stream);
            }
        }

        /// <summary>
        /// In a Memory location, the entry named by the layout title is copied into the layout
        /// store's stream, which is then rewound for reading. GetConnectionStream rewinds the
        /// entry, so the copy takes its whole content. Any other location writes the whole file to
        /// disk instead.
        /// </summary>
        internal void Save(String streamName, LayoutDocumentStore layoutStore)
        {
            if (Configuration.Instance.ConnectionFileLocation == ItemLocation.Memory)
            {
                ConnectionStream cs = GetConnectionStream(XDeskLayouterHelpers.ExtractLayoutTitle(streamName), true);
                if (cs != null)
                {
                    Stream layoutStream = layoutStore.GetLayoutConnectionStreamWrite();
                    if (layoutStream != null)
                    {
                        cs.Stream.CopyTo(layoutStream);
                        layoutStream.Position = 0;
                    }
                }
            }
            else
            {
                SaveToDisk();
            }
        }

        private bool FileExists()
        {
            return File.Exists(System.IO.Path.Combine(Path, FileName));
        }
    }
}
