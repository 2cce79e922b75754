/*
 * Writes the connections of layout instruments as an indented XML document with nested root,
 * project and experiment elements. Initialize creates the writer and leaves those three elements
 * open. Each Export call appends one layout element, and Dispose closes the three elements and the
 * file, so the calls must come in that order. Each connection's key list is turned by
 * GetKeyFromList into one quoted string, which the importer splits again. A settings value decides
 * whether connections without a main variable still produce empty placeholder entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTec.Common.VariableAccessLib;
using torneTec.ControlDesk.VariableAccessManager;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Layouter.Messages;

namespace torneTec.Visualization.Layouter
{

    internal partial class ConnectionFileExporter
    {

        /// <summary>
        /// Null before Initialize and again after Dispose. Export writes nothing while it is null.
        /// </summary>
        private XmlTextWriter writer;
        /// <summary>
        /// Stays false when the setting is missing or reading it throws; only the value 1 turns it
        /// on.
        /// </summary>
        private readonly bool writeUnconnectedInstruments = false;

        public ConnectionFileExporter()
        {
            try
            {
                torneTec.Common.Configuration.IReadSettings readSettings = torneTec.Common.Types.Utilities.ServiceAccess.GetService<torneTec.Common.Configuration.IReadSettings>();
                writeUnconnectedInstruments = readSettings != null && readSettings.ReadInt32("InstrumentationProperties", "ExportEmptyConnections", 0) == 1;
            }
            catch
            { }
        }

        internal String FileName { get; private set; }

        /// <summary>
        /// The three end-element calls match the three elements that Initialize left open. Because
        /// the writer is set to null afterwards, a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (writer != null)
            {
                writer.WriteEndElement(); //closes experiment
                writer.WriteEndElement(); //closes project
                writer.WriteEndElement(); //closes root
                writer.WriteEndDocument();
                writer.Close();
                writer = null;
            }
        }

        /// <summary>
        /// Returns true only when the layout element was filled without an exception. On failure an
        /// error message names the layout, and finally still closes the element so the nesting
        /// stays balanced. A layout whose container is not an InstrumentManager yields an empty
        /// layout element and still returns true.
        /// </summary>
        public bool Export(LayoutDocument lay)
        {
            bool result = false;
            if (writer != null && lay != null)
            {
                writer.WriteStartElement(ConnectionFileStrings.LayoutString);
                try
                {
                    AddAttribute(ConnectionFileStrings.NameString, lay.Title);
                    InstrumentManager instrumentManager = lay.InstrumentContainer as InstrumentManager;
                    if (instrumentManager != null)
                    {
                        AddInstruments(instrumentManager.ToplevelInstruments, null);
                    }
                    result = true;
                }
                catch (Exception e)
                {
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorConnectionExportLayout(lay.Name));
                }
                finally
                {
                    writer.WriteEndElement();
                }
            }
            return result;
        }

        /// <summary>
        /// An existing file at exportPath is overwritten; the null encoding makes XmlTextWriter
        /// write UTF-8. Project and experiment names are written without their extensions and are
        /// taken from the active experiment, which must be set. The version attribute is written
        /// first because the importer checks only the root's first attribute.
        /// </summary>
        public void Initialize(string exportPath)
        {
            FileName = exportPath;

            writer = new XmlTextWriter(FileName, null);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement(ConnectionFileStrings.XMLFileRootName);
            AddAttribute(ConnectionFileStrings.Version, "1.0");
            writer.WriteStartElement(ConnectionFileStrings.ProjectString);
            AddAttribute(ConnectionFileStrings.NameString, Path.GetFileNameWithoutExtension(LayouterExperimentAccess.Instance.ActiveExperiment.Project.Name));
            writer.WriteStartElement(ConnectionFileStrings.ExperimentString);
            AddAttribute(ConnectionFileStrings.NameString, Path.GetFileNameWithoutExtension(LayouterExperimentAccess.Instance.ActiveExperiment.Name));
        }

        /// <summary>
        /// Escapes each apostrophe with a backslash, changing the caller's list in place, then
        /// joins and wraps the items in apostrophes. For example, ["a", "b'c"] becomes 'a'b\'c'. A
        /// null list gives an empty string, and an empty list gives ''.
        /// </summary>
        internal static string GetKeyFromList(List<String> keyList)
        {
            String result = String.Empty;

            if (keyList != null)
            {
                for (int i = 0; i < keyList.Count; i++)
                {
                    keyList[i] = keyList[i].Replace("'", "\\'");
                }

                result = "'" + String.Join("'", keyList.ToArray()) + "'";
            }

            return result;
        }

        private void AddAttribute(String name, String value)
        {
            writer.WriteStartAttribute(name);
            writer.WriteString(value);
            writer.WriteEndAttribute();
        }

        /// <summary>
        /// Each connection yields one Main element when it has a main variable, and one Write
        /// element per additional write variable with a non-empty path. When
        /// writeUnconnectedInstruments is on, a connection without a main variable instead gets an
        /// empty Main placeholder plus empty Write placeholders. An exception in one connection is
        /// reported and the loop moves on to the next.
        /// </summary>
        private void AddConnections(IConnectableInstrument instrument)
        {

            // A null instrument gives null here, so nothing is written.
            var connections = instrument?.ConnectionObject.ExportConnections(writeUnconnectedInstruments);
            if (connections != null && connections.Count > 0)
            {
                foreach (var connection in connections)
                {
                    try
                    {
                        if (connection != null)
                        {

                            // Computed once per connection and reused for every element written
                            // for it.
                            string keyString = GetKeyFromList(connection.Key);

                            if (connection.MainVariable != null)
                            {
                                writer.WriteStartElement(ConnectionFileStrings.ConnectionString);

                                // A main variable without serialization support leaves the
                                // Connection element without attributes.
                                if (connection.MainVariable is IVariablePathSerialization vnp)
                                {
                                    AddAttribute(ConnectionFileStrings.TypeString, "Main");
                                    AddAttribute(ConnectionFileStrings.ConnectionIdentifier, vnp.CurrentVariableSerializationPath);
                                    // The Key attribute is written only when the key list has
                                    // entries.
                                    if (connection.Key?.Count > 0)
                                    {
                                        AddAttribute(ConnectionFileStrings.ConnectionKey, keyString);
                                    }
                                }

                                writer.WriteEndElement();
                            }
                            var addVariables = connection.AdditionalWriteVariables;
                            if (addVariables != null && addVariables.Count > 0)
                            {
                                foreach (var write in addVariables)
                                {

                                    string vnpStr = string.Empty;
                                    if (write is IVariablePathSerialization vnp && !String.IsNullOrEmpty(vnp.CurrentVariableSerializationPath))
                                    {
                                        vnpStr = vnp.CurrentVariableSerializationPath;
                                    }

                                    if (!String.IsNullOrWhiteSpace(vnpStr))
                                    {
                                        writer.WriteStartElement(ConnectionFileStrings.ConnectionString);
                                        AddAttribute(ConnectionFileStrings.TypeString, "Write");
                                        AddAttribute(ConnectionFileStrings.ConnectionIdentifier, vnpStr);
                                        if (connection.Key?.Count > 0)
                                        {
                                            AddAttribute(ConnectionFileStrings.ConnectionKey, keyString);
                                        }

                                        writer.WriteEndElement();
                                    }
                                }
                            }

                            if (writeUnconnectedInstruments && connection.MainVariable == null)
                            {
                                writer.WriteStartElement(ConnectionFileStrings.ConnectionString);
                                AddAttribute(ConnectionFileStrings.TypeString, "Main");
                                AddAttribute(ConnectionFileStrings.ConnectionIdentifier, String.Empty);
                                if (connection.Key?.Count > 0)
                                {
                                    AddAttribute(ConnectionFileStrings.ConnectionKey, keyString);
                                }

                                writer.WriteEndElement();

                                if (addVariables != null && addVariables.Count > 0)
                                {
                                    foreach (var write in addVariables)
                                    {
                                        // Only write variables whose device path is blank get a
                                        // placeholder.
                                        if (String.IsNullOrWhiteSpace((write as IVaDeviceVariableInfo).Path))
                                        {
                                            writer.WriteStartElement(ConnectionFileStrings.ConnectionString);
                                            AddAttribute(ConnectionFileStrings.TypeString, "Write");
                                            AddAttribute(ConnectionFileStrings.ConnectionIdentifier, String.Empty);
                                            if (connection.Key?.Count > 0)
                                            {
                                                AddAttribute(ConnectionFileStrings.ConnectionKey, keyString);
                                            }

                                            writer.WriteEndElement();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The message names the instrument; the remaining connections are still
                        // exported.
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorConnectionExportInstrument(((IInstrumentCore)instrument).Name));
                    }
                }

            }
        }
    }
}
