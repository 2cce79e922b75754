/*
 * Reads connection XML files in the exporter's format and applies their connections to instruments
 * of layouts that are currently bound by name. Import gets file names either directly under
 * automation or from a multi-select dialog. ReadFile checks that a file starts with an XML
 * declaration, ReadXml looks for a version 1.0 root, and ReadVersion1 walks the layout, instrument
 * and connection elements. For each instrument, connection elements are grouped into
 * ConnectionInfo objects by their quoted key string and handed to the instrument's
 * ConnectionObject in one call. Progress and problems are reported through the message handler;
 * only an unsupported extension under automation throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using torneTec.Common.Automation;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Layouter.Messages;
using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    internal class ConnectionFileImporter
    {
        /// <summary>
        /// Counts every connection element read, including those whose variable could not be
        /// resolved. It is reset for each file and reported after it.
        /// </summary>
        int connectionsRead = 0;
        
        /// <summary>
        /// True only when the setting equals 1. It selects key-based instead of identifier-based
        /// matching.
        /// </summary>
        private readonly bool importKeyBased;
        /// <summary>
        /// True only when the setting equals 1. It is passed through to ImportConnections.
        /// </summary>
        private readonly bool keepInvalidConnections;

        public ConnectionFileImporter()
        {
            try
            {
                torneTec.Common.Configuration.IReadSettings readSettings = torneTec.Common.Types.Utilities.ServiceAccess.GetService<torneTec.Common.Configuration.IReadSettings>();
                importKeyBased = readSettings != null && readSettings.ReadInt32("InstrumentationProperties", "ImportKeyBasedConnections", 0) == 1;
                keepInvalidConnections = readSettings != null && readSettings.ReadInt32("InstrumentationProperties", "KeepInvalidConnections", 0) == 1;
            }
            catch
            { }
        }

        /// <summary>
        /// Under automation, a missing file is skipped without a message, while an unknown
        /// extension throws. Interactively, each selected file is read in turn. The result is
        /// always false.
        /// </summary>
        public bool Import(string fileName)
        {
            if (AutomationFlag.IsAutomated)
            {
                if (File.Exists(fileName))
                {
                    string ext = Path.GetExtension(fileName);
                    if (ext == ConnectionFileStrings.ConnectionFileExtensionOld || ext == ConnectionFileStrings.ConnectionFileExtension)
                    {
                        this.ReadFile(fileName);
                    }
                    else
                    {
                        throw new ArgumentException("File extension '" + ext + "' is not supported for connection files.");
                    }
                }
            }
            else
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = Resources.CAPTION_ImportConnections_Dialog;
                dlg.AddExtension = false;
                dlg.AutoUpgradeEnabled = true;
                dlg.Filter = "Connection File (*" + ConnectionFileStrings.ConnectionFileExtension + "; *" + ConnectionFileStrings.ConnectionFileExtensionOld + ") | *" + ConnectionFileStrings.ConnectionFileExtension + "; *" + ConnectionFileStrings.ConnectionFileExtensionOld;
                dlg.Multiselect = true;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    foreach (string file in dlg.FileNames)
                    {
                        ReadFile(file);
                    }
                }
                dlg.Dispose();
            }


            return false;
        }

        internal bool Import()
        {
            // An empty name only matters under automation, where the file check fails and nothing
            // is read.
            return Import(String.Empty);
        }

        /// <summary>
        /// Reverses GetKeyFromList and replaces any earlier key list. For 'a'b\'c', splitting gives
        /// "", "a", "b\", "c", "". Blank pieces are dropped, "a" is added, and "c" follows a piece
        /// ending in a backslash, so it is joined back as "b'c". The result is [a, b'c].
        /// </summary>
        private void AddConnectionKey(ConnectionInfo ci, string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                ci.Key = new List<string>();
                string[] parts = key.Split('\'');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i > 0 && parts[i-1].EndsWith(@"\"))
                    {
                        string lastKeyPart = ci.Key[ci.Key.Count - 1];
                        lastKeyPart = lastKeyPart.Remove(lastKeyPart.Length - 1, 1);
                        ci.Key[ci.Key.Count - 1] = lastKeyPart + '\'' + parts[i];
                    }
                    else if (!string.IsNullOrWhiteSpace(parts[i]))
                    {
                        ci.Key.Add(parts[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The identifier is resolved through the layout's variable access manager. A blank
        /// identifier, a missing layout or an unknown variable leaves MainVariable unchanged.
        /// </summary>
        private void AddMainConnection(ConnectionInfo ci, String identifier, LayoutDocument layout)
        {
            if (!String.IsNullOrWhiteSpace(identifier))
            {
                IVaVariableInfo variableInfo = layout?.GetVariableAccessManager()?.GetVariableInfo(identifier);
                if(variableInfo != null)
                {
                    ci.MainVariable = variableInfo;
                }
            }
        }
        
        /// <summary>
        /// Creates the write list on first use. Unlike the main case, an identifier made only of
        /// whitespace is still looked up.
        /// </summary>
        private void AddWriteConnection(ConnectionInfo ci, String identifier, LayoutDocument layout)
        {
            if (!String.IsNullOrEmpty(identifier))
            {
                IVaVariableInfo variableInfo = layout?.GetVariableAccessManager()?.GetVariableInfo(identifier);
                if (variableInfo != null)
                {
                    if (ci.AdditionalWriteVariables == null)
                    {
                        ci.AdditionalWriteVariables = new List<IVaVariableInfo>();
                    }

                    ci.AdditionalWriteVariables.Add(variableInfo);
                }
            }
        }

        /// <summary>
        /// With project support, a layout the project navigator knows is reported as not open; any
        /// other layout is reported as not existing.
        /// </summary>
        private void ErrorLayoutIsOpenOrExist(String layoutName)
        {
            if (Configuration.Instance.ProjectExperimentSupported)
            {
                if (ProjectNavigatorAccess.Instance.Contains(layoutName))
                {
                    MessageHandlerAccess.Instance.SubmitMessage(new WarningConnectionLayoutNotAvailable(layoutName, Resources.WARNING_LAYOUT_NOT_OPEN));
                }
                else
                {
                    MessageHandlerAccess.Instance.SubmitMessage(new WarningConnectionLayoutNotAvailable(layoutName, Resources.WARNING_LAYOUT_NOT_EXIST));
                }
            }
            else
            {
                MessageHandlerAccess.Instance.SubmitMessage(new WarningConnectionLayoutNotAvailable(layoutName, Resources.WARNING_LAYOUT_NOT_EXIST));
            }
        }

        /// <summary>
        /// Only the first line is checked. Closing the reader also closes the stream it was given.
        /// </summary>
        private bool IsXML(Stream stream)
        {
            bool xml = false;

            StreamReader reader = new StreamReader(stream);
            String lineString = reader.ReadLine();
            if (lineString != null && lineString.StartsWith("<?xml"))
            {
                xml = true;
            }

            reader.Close();

            return xml;
        }

        /// <summary>
        /// The file is opened only for the XML check, and ReadXml opens it again by name. A file
        /// that is not XML is skipped and reports a count of 0. Any exception becomes an error
        /// message, so one bad file does not stop the other selected files.
        /// </summary>
        private void ReadFile(String fileName)
        {
            connectionsRead = 0;
            try
            {
                MessageHandlerAccess.Instance.SubmitMessage(new InfoConnectionImporting(fileName));
                FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
                if (IsXML(stream))
                {
                    ReadXml(fileName);
                }
             
                stream.Close();
                stream.Dispose();

                MessageHandlerAccess.Instance.SubmitMessage(new InfoConnectionReadCount(connectionsRead));
                MessageHandlerAccess.Instance.SubmitMessage(new InfoActionFinished());
            }
            catch (Exception e)
            {
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(e.Message));
            }
        }

        /// <summary>
        /// Continues on the reader from the root element. A layout element switches the current
        /// layout and instrument manager. Each layout found is unlocked while its connections are
        /// imported, and its earlier Locked value is restored when the next layout starts or the
        /// document ends.
        /// </summary>
        private void ReadVersion1(XmlTextReader reader)
        {
            connectionsRead = 0;
            String layoutName = null;
            String instrumentName = null;
            String instrumentType = null;
            String identifier = null;
            InstrumentManager instrumentManager = null;
            LayoutDocument layout = null;

            XmlReader instBlock = null;
            bool lastLoadedLocked = false;

            while (reader.Read())
            {
                

                reader.MoveToElement();
                if (reader.NodeType.Equals(XmlNodeType.Element))
                {
                    if (reader.Name.Equals(ConnectionFileStrings.LayoutString))
                    {
                        instrumentManager = null;
                        // If the attribute is missing, the reader stays on the element, so the
                        // name check below fails and a warning is issued.
                        reader.MoveToAttribute(ConnectionFileStrings.NameString);
                        if (reader.Name.Equals(ConnectionFileStrings.NameString))
                        {
                            layoutName = reader.Value;
                            if(layout != null)
                            {
                                layout.Locked = lastLoadedLocked;
                            }
                            layout = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(layoutName);

                            // Without a bound layout, instrumentManager stays null and every
                            // element up to the next layout is skipped.
                            if (layout == null)
                            {
                                ErrorLayoutIsOpenOrExist(layoutName);
                            }
                            else
                            {
                                lastLoadedLocked = layout.Locked;
                                layout.Locked = false;
                                instrumentManager = layout.InstrumentContainer as InstrumentManager;
                            }
                        }
                        else
                        {
                            ErrorLayoutIsOpenOrExist(layoutName);
                        }      
                        reader.MoveToElement();
                    }
                    else if(instrumentManager != null)
                    {
                        if (reader.Name.Equals(ConnectionFileStrings.InstrumentString))
                        {
                            reader.MoveToAttribute(ConnectionFileStrings.NameString);
                            if (reader.Name.Equals(ConnectionFileStrings.NameString))
                            {
                                instrumentName = reader.Value;
                            }
                            reader.MoveToAttribute(ConnectionFileStrings.TypeString);
                            if(reader.Name.Equals(ConnectionFileStrings.TypeString))
                            {
                                instrumentType = reader.Value;
                            }

                            reader.MoveToElement();
                            // The subtree reader covers only this instrument element and its
                            // connections.
                            instBlock = reader.ReadSubtree();
                        }

                        if (instBlock != null)
                        {
                            // Consecutive connection elements with the same key string fill the
                            // same ConnectionInfo. For example, Main with key 'a', then Write with
                            // 'a', then Main with 'b' gives two entries: 'a' holds a main and a
                            // write variable, and 'b' holds a main variable. Elements without a
                            // key all have the empty string and merge into one entry.
                            Dictionary<string,ConnectionInfo> connections = new Dictionary<string, ConnectionInfo>();
                            ConnectionInfo connection = null;
                            String keyString = string.Empty;
                            while (instBlock.Read())
                            {
                                if (instBlock.Name.Equals(ConnectionFileStrings.ConnectionString))
                                {
                                    connectionsRead++;
                                    identifier = null;
                                    keyString = string.Empty;
                                    instBlock.MoveToAttribute(ConnectionFileStrings.ConnectionIdentifier);
                                    if (instBlock.Name.Equals(ConnectionFileStrings.ConnectionIdentifier))
                                    {
                                        identifier = instBlock.Value;
                                    }
                                    instBlock.MoveToAttribute(ConnectionFileStrings.ConnectionKey);
                                    if (instBlock.Name.Equals(ConnectionFileStrings.ConnectionKey))
                                    {
                                        keyString = instBlock.Value;
                                    }

                                    if (connection != null)
                                    {
                                        // Re-encodes the current key the same way the file encodes
                                        // it, so it can be compared with the raw attribute text.
                                        string keyStr = ConnectionFileExporter.GetKeyFromList(connection.Key);
                                        // When the key changes, the current object is stored under
                                        // its old key, and the object for the new key is either
                                        // reused from the dictionary or created.
                                        if (!String.Equals(keyStr , keyString))
                                        {
                                            if (connections.ContainsKey(keyStr))
                                            {
                                                connections.Remove(keyStr);
                                            }
                                            connections.Add(keyStr, connection);
                                            if(!connections.TryGetValue(keyString, out var tmpConnection))
                                            {
                                                tmpConnection = new ConnectionInfo();
                                            }
                                            connection = tmpConnection;
                                        }
                                    }
                                    else
                                    {
                                        connection = new ConnectionInfo();
                                    }                            
                                    
                                    instBlock.MoveToAttribute(ConnectionFileStrings.TypeString);
                                    if (instBlock.Name.Equals(ConnectionFileStrings.TypeString))
                                    {
                                        string conType = instBlock.Value;
                                        if (conType.Equals("Main"))
                                        {
                                            this.AddMainConnection(connection, identifier, layout);
                                            this.AddConnectionKey(connection, keyString);
                                        }
                                        else if (conType.Equals("Write"))
                                        {
                                            this.AddWriteConnection(connection, identifier, layout);
                                            this.AddConnectionKey(connection, keyString);
                                        }
                                    }
                                    else
                                    {
                                        // Without a Type attribute, only the key is recorded and
                                        // no variable is added.
                                        instBlock.MoveToAttribute(ConnectionFileStrings.ConnectionKey);
                                        if (instBlock.Name.Equals(ConnectionFileStrings.ConnectionKey))
                                        {
                                            AddConnectionKey(connection, instBlock.Value);
                                        }
                                    }                                    
                                }
                            }

                            // Stores the last object, which the loop above never stored.
                            if (connection != null)
                            {
                                if (connections.ContainsKey(keyString))
                                {
                                    connections.Remove(keyString);
                                }
                                connections.Add(keyString, connection);
                            }

                            if (instrumentManager.GetInstrument(instrumentName) is IConnectableInstrument instrument)
                            {
                                List<ConnectionInfo> importList = new List<ConnectionInfo>();
                                foreach (var connectionInfo in connections.Values)
                                {
                                    importList.Add(connectionInfo);
                                }
                                // Every grouped connection goes to the instrument in one call,
                                // with the matching mode taken from the setting.
                                ConnectionImportType type = importKeyBased ? ConnectionImportType.KeyBasedConnections : ConnectionImportType.IdentifierBasedConnections;
                                instrument.ConnectionObject.ImportConnections(importList, type, keepInvalidConnections);
                            }
                            else if (!instrumentType.Equals("Static Text"))
                            {
                                MessageHandlerAccess.Instance.SubmitMessage(new WarningInstrumentCoudNotFind(instrumentName));
                            }
                        }
                    }
                }
            }

            // Restores the lock state of the last layout processed.
            if(layout != null)
            {
                layout.Locked = lastLoadedLocked;
            }
        }
    
        /// <summary>
        /// With XmlResolver set to null, no external resources such as DTDs are fetched. Roots with
        /// another version are ignored. Exceptions pass to ReadFile, and the reader is closed in
        /// finally.
        /// </summary>
        private void ReadXml(String fileName)
        {
            XmlTextReader reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    reader.MoveToElement();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == ConnectionFileStrings.XMLFileRootName)
                        {
                            // Only the root's first attribute is checked, so the version must come
                            // first.
                            reader.MoveToAttribute(0);
                            if (reader.Name == ConnectionFileStrings.Version && reader.Value == "1.0")
                            {
                                ReadVersion1(reader);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
