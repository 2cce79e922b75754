/*
 * Rebuilds a layout document from a series of COM callbacks: version checks, layout properties,
 * instrument storage, single instrument streams, nested group begin and end markers, and a
 * connection stream. Initialize must run first, because the callbacks use the stored document.
 * Initialize also registers an empty connection serializer, which OnConnectionStream replaces and
 * Dispose removes. Open groups live on a stack, and OnEndGroup merges their collected instruments
 * into one group instrument. Library element lookups are cached per GUID in a static dictionary
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Instruments.COMInterfaces;
using torneTec.Visualization.Layouter.Messages;
using torneTec.Visualization.Layouter.Properties;
using CommunityToolkit.Mvvm.Messaging;
using torneTec.Common.Configuration;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// The attribute makes the public callbacks visible to COM clients.
    /// </summary>
    [ComVisible(true)]
    public class LayoutContentMarshaler : IDisposable
    {
        private const string RegKeyMapping = @"Instrumentation\InstrumentMapping";

        /// <summary>
        /// Holds top-level instruments keyed by name, or by slash-separated path for descendants of
        /// a finished top-level group. A repeated key makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<string, InstrumentCore> createdInstruments;
        /// <summary>
        /// Creation failures for instrument types in this list are not reported as errors.
        /// </summary>
        private readonly string[] discardedGuids = new string[] { "{3F3B0210-CA5C-11D1-8B9A-0060973496AF}" };
        private readonly ILibraryManager libraryManager;
        private readonly IReadSettings readSettings;
        /// <summary>
        /// Holds the groups that are currently open, innermost on top. OnBeginGroup and OnEndGroup
        /// must be balanced, because popping an empty stack throws.
        /// </summary>
        private readonly Stack<GroupItem> groupItems = new Stack<GroupItem>();

        /// <summary>
        /// Maps the full path of a created root instrument that has children to the path of its
        /// first child.
        /// </summary>
        private readonly Dictionary<string, string> needsArrayMapping = new Dictionary<string, string>();

        /// <summary>
        /// This cache is static, so resolved elements are shared across instances and never
        /// removed. Only successful lookups are stored.
        /// </summary>
        private static Dictionary<string, LibraryElement> cachedInstrumentTypes = new Dictionary<string, LibraryElement>();
        private LayoutDocument layoutDocument;

        public LayoutContentMarshaler()
        {
            this.FinishedWithErrors = false;
            this.LayoutNotSupported = false;
            readSettings = ServiceProvider.Instance.GetService<IReadSettings>();
            libraryManager = ServiceProvider.Instance.GetService<ILibraryManager>();
            this.createdInstruments = new Dictionary<string, InstrumentCore>();
        }


        public long ConnectionsRead { get; private set; }
        internal bool FinishedWithErrors { get; set; }
        internal bool LayoutNotSupported { get; set; }

        public void Dispose()
        {
            // Removes the serializer registered by Initialize or OnConnectionStream, then drops
            // the document and clears both name maps. Initialize must have run first.
            ConnectionSerializer conSer = layoutDocument.ClientComponents.Component<ConnectionSerializer>();
            layoutDocument.ClientComponents.Remove(conSer);

            this.layoutDocument = null;

            this.createdInstruments.Clear();
            this.needsArrayMapping.Clear();
        }

        public void OnBeginGroup(string name, int left, int top, int right, int bottom)
        {
            // Converts edge coordinates to a size. Example: left 10, top 20, right 110 and bottom
            // 70 give a 100 by 50 rectangle at (10, 20).
            GroupItem groupItem = new GroupItem(name, new Rectangle(left, top, right - left, bottom - top));
            this.groupItems.Push(groupItem);
        }

        public void OnConnectionStream(object connectionStream)
        {
            IStream vIStreamConnections = connectionStream as IStream;
            if (vIStreamConnections != null)
            {
                ConnectionFile cf = ConnectionFileProvider.Instance.GetConnectionFile(LayouterExperimentAccess.Instance.ActiveExperiment);
                // With no connection file, the null-conditional leaves layoutStream null, so
                // nothing is copied or saved.
                ConnectionStream layoutStream = cf?.GetConnectionStream(this.layoutDocument.Title, true);
                if (layoutStream != null)
                {
                    layoutStream.CopyFrom(vIStreamConnections);
                    cf.Save();

                    // Drops the serializer added by Initialize, or by an earlier stream, before
                    // registering a new one bound to the saved stream.
                    this.layoutDocument.ClientComponents.Remove(this.layoutDocument.ClientComponents.Component<ConnectionSerializer>());


                    ConnectionSerializer conSer = new ConnectionSerializer(layoutStream.Stream);
                    this.layoutDocument.ClientComponents.AddComponent(conSer);
                }
            }
        }

        public void OnEndGroup()
        {
            // Takes the instruments gathered while this group was open and asks the instrument
            // manager to combine them into one group instrument.
            GroupItem gi = this.groupItems.Pop();
            InstrumentWithParent[] instrumentArray = gi.Items.ToArray();
            InstrumentCore[] instrumentCoreArray = new InstrumentCore[instrumentArray.Length];

            for (int i = 0; i < instrumentArray.Length; i++)
                instrumentCoreArray[i] = instrumentArray[i].Ic;

            IInstrumentCore instrument = ((InstrumentManager)this.layoutDocument.InstrumentContainer).GroupInstruments(instrumentCoreArray);
            if (instrument != null)
            {
                instrument.Name = gi.Name;
                ((IPosition)instrument).Position = gi.Position;
            }
            else
            {
                // If grouping fails, the members stay ungrouped, and the group itself is not
                // passed on to any enclosing group.
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentCouldNotCreate(gi.Name));
            }

            //Workaround because InstrumentList resolves GroupNames ...
            foreach (InstrumentWithParent inWithParent in instrumentArray)
            {
                // Puts back the name each member had when it was added to the group.
                inWithParent.UpdateName();
            }

            if (instrument != null)
            {
                // The group name is set again after the member names have been restored.
                instrument.Name = gi.Name;
                // At top level, the group's descendants are recorded under path names. Inside
                // another group, the new group becomes a member of the enclosing one.
                if (this.groupItems.Count == 0)
                    this.AddStoredNames(instrument.Childs);
                else
                    this.groupItems.Peek().Items.Add(new InstrumentWithParent((InstrumentCore)instrument, instrument.Name));
            }

            gi.Items.Clear();
        }

        public void OnInstrumentStream(object instrumentStream, string guid, string name, int left, int top, int right, int bottom)
        {
            // Null means that no library element matched or that creation failed. An instrument
            // whose stream could not be loaded is still returned.
            InstrumentCore ic = this.CreateSingleInstrument(instrumentStream, guid, name, left, top, right, bottom, null);
            if (ic != null)
            {
                // Climbs to the root instrument, which is the one that gets named and registered.
                while (ic.Parent != null)
                    ic = (InstrumentCore)ic.Parent;

                ic.Name = name;

                IInstrumentList childs = ic.Childs;
                if ((childs != null) && (childs.Count > 0))
                {
                    string fullName = ic.Name;
                    if ((this.groupItems != null) && (this.groupItems.Count > 0))
                    {
                        // Stack.ToArray lists the innermost group first, so prefixing in this
                        // order puts the outermost name first. Example: with groups A and then B
                        // open, instrument X becomes A/B/X.
                        foreach (GroupItem item in this.groupItems.ToArray())
                        {
                            fullName = item.Name + "/" + fullName;
                        }
                    }

                    // Only the first instrument seen for a given path is recorded.
                    if (!this.needsArrayMapping.ContainsKey(fullName))
                    {
                        this.needsArrayMapping.Add(fullName, (fullName + "/" + ic.Childs.GetItem(0).Name));
                    }
                }

                // With no group open, the root goes straight into createdInstruments under its
                // name. Otherwise it waits in the innermost group until OnEndGroup runs.
                if (this.groupItems?.Count == 0)
                    this.createdInstruments.Add(ic.Name, ic);
                else
                    this.groupItems?.Peek().Items.Add(new InstrumentWithParent(ic, name));
            }
            else
            {
                // Failures for discarded GUIDs stay silent. Other failures report the GUID as the
                // type.
                if (!IsDiscardedGuid(guid))
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentCouldNotCreate("type: " + guid));
            }
        }

        public bool OnLayoutContentVersionSupported(int version)
        {
            string layoutContentVersionString = string.Empty;
            // The configuration fills layoutContentVersionString, which is used in the warning
            // text.
            bool valid = Configuration.Instance.LayoutContentVersionSupported(version, ref layoutContentVersionString);
            if (!valid)
            {
                MessageHandlerAccess.Instance.SubmitMessage(new WarningInfoText(string.Format(global::torneTec.Visualization.Layouter.Properties.Resources.WARNING_LAYOUT_VERSION_TO_OLD, layoutContentVersionString)));
                LayoutNotSupported = true;
                // Sets the shared flag that OnLayoutStorage checks, so the version warning is
                // submitted only once.
                XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError = true;
            }

            return valid;
        }

        public void OnLayoutProperties(int backgroundColor, bool fixContentSizeEnabled, int fixContentSizeX, int fixContentSizeY, bool gridEnabled, int gridSizeX, int gridSizeY, int gridColor, int mode)
        {
            if (this.layoutDocument != null)
            {
                //Background color
                LayoutProperties lProps = this.layoutDocument.Properties as LayoutProperties;
                if (lProps != null)
                {
                    // Swaps the lowest and third bytes and forces the top byte to FF. The low byte
                    // becomes red, the second byte stays green, the third byte becomes blue, and
                    // alpha becomes opaque. Example: 0x000000FF gives 0xFFFF0000, which is opaque
                    // red.
                    lProps.BackgroundColor = System.Drawing.Color.FromArgb((int)((uint)(backgroundColor << 24) >> 8 | ((backgroundColor << 16) & 0xFF000000L) >> 16 | ((backgroundColor << 8) & 0xFF000000L) >> 24 | 0xFF000000L));
                }

                // When fixed size is disabled, the existing content size setting is left
                // untouched.
                if (fixContentSizeEnabled && this.layoutDocument.InstrumentContainerInternal != null)
                {
                    // A missing link anywhere in this chain gives null, and the size settings are
                    // skipped.
                    IContentSizeOptions options = (this.layoutDocument.InstrumentContainerInternal.ContainerWindow as IContainerWindowPosition2)?.ContentSizeManager?.ContentSizeOptions;
                    if (options != null)
                    {
                        options.ContentSizeManager.ContentSizeFixed = true;
                        options.ContentSizeManager.ContentSize = new Size(fixContentSizeX, fixContentSizeY);
                    }
                }

                if (this.layoutDocument.Grid != null)
                {
                    this.layoutDocument.Grid.Enabled = gridEnabled;
                    this.layoutDocument.Grid.Size = new Size(gridSizeX, gridSizeY);
                }

                // Mode 3 locks the document. Other mode values change nothing here.
                if (mode == 3)
                {
                    this.layoutDocument.Locked = true;
                }
            }
        }

        public void OnLayoutStorage(object layoutStorage)
        {
            if (layoutStorage is IStorage storage)
            {
                // Missing-platform recording brackets the load for this layout title. The end call
                // comes after the catch block, so it also runs after a failed load.
                if (Configuration.Instance.PlatformMappingSupported)
                    PlatformMapping.Instance.StartMissingPlatformRecording(layoutDocument.Title);

                try
                {
                    ((InstrumentManager)this.layoutDocument.InstrumentContainer).Load(storage);
                }
                catch (Exception e)
                {
                    // The version exception is recognised either directly or as the immediate
                    // inner exception. Deeper nesting falls into the generic error branch.
                    if (e.GetType() == typeof(InstrumentListVersionNotSupportedException) || (e.InnerException != null && e.InnerException.GetType() == typeof(InstrumentListVersionNotSupportedException)))
                    {
                        // Skips the warning if a version check has already submitted one, but
                        // still marks the layout as unsupported.
                        if (!XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError)
                        {
                            MessageHandlerAccess.Instance.SubmitMessage(new WarningInfoText(string.Format(Properties.Resources.WARNING_LAYOUT_VERSION_TO_OLD, "CalDesk 3.x")));
                            XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError = true;
                        }
                        LayoutNotSupported = true;
                    }
                    else
                    {
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentLoadAll());
                    }
                }
                if (Configuration.Instance.PlatformMappingSupported)
                    PlatformMapping.Instance.EndMissingPlatformRecording();
            }
        }

        public bool OnLayoutVersionSupported(int version)
        {
            string layoutVersionString = string.Empty;
            bool valid = Configuration.Instance.LayoutVersionSupported(version, ref layoutVersionString);
            if (!valid)
            {
                MessageHandlerAccess.Instance.SubmitMessage(new WarningInfoText(string.Format(Properties.Resources.WARNING_LAYOUT_VERSION_TO_OLD, layoutVersionString)));
                LayoutNotSupported = true;
                XDeskLayouterHelpers.HandleFailedLayoutCreationNotAsError = true;
            }

            return valid;
        }

        internal void Initialize(LayoutDocument layDoc)
        {
            // Resets the counter, binds the document and registers an empty serializer. This must
            // run before any callback.
            this.ConnectionsRead = 0;

            this.layoutDocument = layDoc;
            ConnectionSerializer conSer = new ConnectionSerializer();
            this.layoutDocument.ClientComponents.AddComponent(conSer);
        }

        private void AddStoredNames(IInstrumentList instrumentList)
        {
            if (instrumentList != null)
            {
                foreach (InstrumentCore ic in instrumentList)
                {
                    // Children are handled first, so descendants are added before their ancestors.
                    this.AddStoredNames(ic.Childs);

                    string newName = ic.Name;
                    IInstrumentCore parent = ic.Parent;
                    while (parent != null)
                    {
                        newName = parent.Name + "/" + newName;
                        parent = parent.Parent;
                    }
                    // Records only while no group is open, which holds for the top-level call made
                    // by OnEndGroup.
                    if (groupItems.Count == 0)
                        this.createdInstruments.Add(newName, ic);
                }
            }
        }

        private InstrumentCore CreateSingleInstrument(object instrumentStream, string guid, string name, int left, int top, int right, int bottom, object parent = null)
        {
            InstrumentCore ic = null;
            // When no library element matches, this returns null without reporting, and the caller
            // reports that case.
            LibraryElement el = this.GetLibraryElement(guid);
            if (el != null)
            {
                Rectangle pos = new Rectangle(left, top, right - left, bottom - top);
                ic = el.CreateInstrument(layoutDocument.InstrumentContainer, pos, parent) as InstrumentCore;

                if (ic != null)
                {
                    // Loading tries three interfaces in order: the instrument's own deserializer
                    // with GUID, name and file location, then IPersistStreamInit, then
                    // IPersistStream. An instrument that has none of them is kept but reported.
                    var dsInstrumentSerializable = ic as IDsInstrumentDeserialization;
                    if (dsInstrumentSerializable != null)
                    {
                        dsInstrumentSerializable.Load(new Guid(guid), name, -1, -1, -1, -1, instrumentStream as IStream, layoutDocument.FileLocation);
                    }
                    else
                    {
                        IPersistStreamInit persistStreamInit = ic as IPersistStreamInit;
                        if (persistStreamInit != null)
                        {
                            persistStreamInit.Load(instrumentStream as IStream);
                        }
                        else
                        {
                            IPersistStream vIPersistStream = ic as IPersistStream;
                            if (vIPersistStream != null)
                                vIPersistStream.Load(instrumentStream as IStream);
                            else
                                MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentLoad(name));
                        }
                    }
                }
                else
                {
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentCouldNotCreate(name));
                }
            }
            return ic;
        }

        private LibraryElement GetLibraryElement(string guid)
        {
            LibraryElement le = null;
            // A cache hit skips both the settings read and the library search.
            if (!cachedInstrumentTypes.ContainsKey(guid))
            {
                // Reads the type name mapped to the GUID, and uses the GUID itself as the default.
                string typeName = readSettings?.ReadString(RegKeyMapping, guid, guid);
                if (!string.IsNullOrEmpty(typeName))
                {
                    // intName keeps the mapped name for matching the element Name, while typeName
                    // may be swapped for an adapter type name for matching InstrumentType.
                    string intName = typeName;
                    if (typeName == "DiagnosticsInstrument")
                    {
                        intName = typeName;
                        typeName = "UniversalDiagnosticInstrumentInstrumentAdapter";
                    }

                    if (typeName == "FaultMemoryInstrument")
                    {
                        intName = typeName;
                        typeName = "DTCInstrumentInstrumentAdapter";
                    }


                    if (!cachedInstrumentTypes.ContainsKey(typeName) && libraryManager != null)
                    {
                        // The outer loop stops at the first library that gives a match, and the
                        // inner break ends the scan of that library.
                        for (int i = 0; i < libraryManager.Libraries.Length && le == null; i++)
                        {
                            foreach (ILibraryElement libraryElement in libraryManager.Libraries[i].LibraryElements)
                            {
                                if (libraryElement is LibraryElement liLibraryElement && liLibraryElement.InstrumentType.Name == typeName && liLibraryElement.Name == intName)
                                {
                                    le = liLibraryElement;
                                    // Caches under the GUID, so a GUID that found nothing is
                                    // searched again on the next call.
                                    cachedInstrumentTypes.Add(guid, le);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                cachedInstrumentTypes.TryGetValue(guid, out le);
            }
            return le;
        }

        private bool IsDiscardedGuid(string guid)
        {
            // Uses exact, case-sensitive string equality.
            return discardedGuids.Contains(guid);
        }

        /// <summary>
        /// Describes one open group: its name, its rectangle and the instruments created inside it.
        /// </summary>
        private sealed class GroupItem
        {
            public GroupItem(string name, Rectangle pos)
            {
                this.Items = new List<InstrumentWithParent>();
                this.Name = name;
                this.Position = pos;
            }

            internal List<InstrumentWithParent> Items { get; }
            internal string Name { get; }
            internal Rectangle Position { get; }
        }

        /// <summary>
        /// Pairs an instrument with the name it had when it was added to a group, so UpdateName can
        /// put that name back after grouping.
        /// </summary>
        private sealed class InstrumentWithParent
        {
            private string name;

            public InstrumentWithParent(InstrumentCore ic, string name)
            {
                this.name = name;
                this.Ic = ic;
            }

            public InstrumentCore Ic { get; }

            public void UpdateName()
            {
                this.Ic.Name = this.name;
            }
        }
    }
}
