/*
 * Tracks device variables whose platform could not be resolved while layouts are recorded, and
 * lets the user map them to existing platforms. Initialize stores the variable access manager and
 * the name provider, and Connect subscribes to the manager's unresolved-device and
 * conflict-removed notifications through .NET events or a COM connection point. Between
 * StartMissingPlatformRecording and EndMissingPlatformRecording, UnresolvedDeviceName files each
 * accessor under the current layout title and also in a global list keyed by device guid.
 * ConflictRemoved prunes both records. ResolvePlatformMapping shows a dialog whose apply event
 * switches the recorded accessors to their target devices and clears the resolved entries.
 */
using torneTec.Common.PlatformServices;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Layouter.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Singleton that also implements the COM conflict event interface, so a connection point can
    /// call UnresolvedDeviceName and ConflictRemoved on it directly.
    /// </summary>
    internal sealed class PlatformMapping : LayouterComponentBase, IVaVariableAccessorConflictComEvents
    {
        #region Static members

        /// <summary>
        /// The constructor is private, so every caller shares this one set of recorded missing
        /// platforms.
        /// </summary>
        public static PlatformMapping Instance { get; } = new PlatformMapping();

        /// <summary>
        /// Per-layout record: layout title mapped to a dictionary of device guid to PlatformItem.
        /// The same object is handed to the mapping dialog, so both work on the same entries.
        /// </summary>
        private readonly PlatformItemInfo platformInfo = new PlatformItemInfo();

        #endregion

        #region Fields

        /// <summary>
        /// Set only after a subscription was made; Disconnect does nothing unless it is true.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Non-null only in the COM case; Disconnect uses it to tell which kind of subscription to
        /// undo.
        /// </summary>
        private IConnectionPoint connectionPoint;
        /// <summary>
        /// Advise cookie; zero means no active COM subscription.
        /// </summary>
        private int cookie;
        /// <summary>
        /// Title of the layout being recorded; while it is blank, UnresolvedDeviceName records
        /// nothing.
        /// </summary>
        private string currentLayoutString;
        /// <summary>
        /// The access manager seen through its replacement interface; holds the source-to-target
        /// device mappings that the apply handler reads and finally clears.
        /// </summary>
        private IVaDeviceNameReplacement deviceNameReplacement;
        private IPlatformNameProvider platformNameProvider;
        private IVaVariableAccessManager variableAccessManager;

        #endregion

        #region Constructor

        private PlatformMapping()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reports false once Disconnect has set missingDevices to null.
        /// </summary>
        public bool UnassignedPlatforms => missingDevices != null ? missingDevices.Count > 0 : false;

        /// <summary>
        /// Global list keyed by device guid across all layouts. Its PlatformItem objects are
        /// separate from those in platformInfo, so pruning one list does not change the other.
        /// </summary>
        private Dictionary<string, PlatformItem> missingDevices = new Dictionary<string, PlatformItem>();

        /// <summary>
        /// True while the apply handler runs, so ConflictRemoved leaves the dictionaries alone
        /// while the handler walks and prunes them itself.
        /// </summary>
        private bool ResolvingPlatform { get; set; } = false;

        #endregion

        #region Methods

        public void Advise()
        {
            // Drops any earlier cookie first, so repeated calls keep at most one COM subscription;
            // nothing is advised while connectionPoint is null.
            Unadvise();
            connectionPoint?.Advise(this, out cookie);
        }

        public void ConflictRemoved(IVaVariableAccessor conflictAccessor)
        {
            // Skipped during the apply handler, which removes switched accessors itself.
            if (ResolvingPlatform) return;

            var layoutToMissingPlatforms = platformInfo.LayoutToMissingPlatforms;
            // Keys are copied with ToArray because entries are removed inside the loops, which
            // would otherwise invalidate the dictionary enumerators.
            foreach (string lay in layoutToMissingPlatforms.Keys.ToArray())
            {
                foreach (string dev in layoutToMissingPlatforms[lay].Keys.ToArray())
                {
                    var accessors = layoutToMissingPlatforms[lay][dev].VariableAccessors;
                    accessors.Remove(conflictAccessor);
                    // An item left with no accessors is dropped, and a layout left with no items
                    // loses its entry. Example: if layout A holds only guid G with one accessor,
                    // removing that accessor's conflict leaves no entry for A; a later
                    // StartMissingPlatformRecording recreates it.
                    if (accessors.Count == 0)
                    {
                        layoutToMissingPlatforms[lay].Remove(dev);
                        if (layoutToMissingPlatforms[lay].Count == 0)
                        {
                            layoutToMissingPlatforms.Remove(lay);
                        }
                    }
                }
            }

            // update missing devices list
            foreach (string dev in missingDevices.Keys.ToArray())
            {
                // Same pruning for the global list, which holds its own item per guid.
                var accessors = missingDevices[dev].VariableAccessors;
                accessors.Remove(conflictAccessor);
                if (accessors.Count == 0)
                {
                    missingDevices.Remove(dev);
                }
            }
        }

        /// <summary>
        /// Cennects to the ControlDesk native Platform replacement component.
        /// </summary>
        public override void Connect()
        {
            // Nothing happens until Initialize has supplied a manager of the expected type.
            if (variableAccessManager is not null)
            {
                // Any exception during subscription is swallowed, and connected is then not set by
                // this call.
                try
                {
                    // The .NET event interface is preferred; the COM connection point is tried
                    // only when the manager does not implement it.
                    if (variableAccessManager is IVaVariableAccessorConflictEvents conflictEvents)
                    {
                        // .NET event handling is used
                        conflictEvents.UnresolvedDeviceName += OnUnresolvedDeviceName;
                        conflictEvents.ConflictRemoved += OnConflictRemoved;
                        connected = true;
                    }
                    else if (variableAccessManager is IConnectionPointContainer container)
                    {
                        // COM event handling is used
                        Unadvise();
                        connectionPoint = null;

                        // The connection point is looked up by the GUID of the COM event interface
                        // this class implements, so the source calls UnresolvedDeviceName and
                        // ConflictRemoved on this object.
                        Guid guid = typeof(IVaVariableAccessorConflictComEvents).GUID;
                        container.FindConnectionPoint(ref guid, out connectionPoint);

                        if (connectionPoint is not null)
                        {
                            Advise();
                            connected = true;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disconnects from the ControlDesk native Platform replacement component.
        /// </summary>
        public override void Disconnect()
        {
            if (connected)
            {
                // A null connection point means Connect took the .NET event path.
                if (connectionPoint is null)
                {
                    // .NET event handling is used, so we need to unregister
                    if (variableAccessManager is IVaVariableAccessorConflictEvents conflictEvents)
                    {
                        conflictEvents.UnresolvedDeviceName -= OnUnresolvedDeviceName;
                        conflictEvents.ConflictRemoved -= OnConflictRemoved;
                    }
                }
                else
                {
                    // unadvise in com event case
                    Unadvise();
                }

                // set to null
                deviceNameReplacement = null;
                // References are dropped, so Initialize must run again before a later Connect can
                // subscribe.
                variableAccessManager = null;
                connectionPoint = null;
                platformNameProvider = null;

                // clear list
                if (missingDevices != null)
                {
                    missingDevices.Clear();
                    // The list is set to null, not only cleared: UnassignedPlatforms then reports
                    // false, and UnresolvedDeviceName skips the global list through its null
                    // checks.
                    missingDevices = null;
                }
            }
        }

        public void Initialize(object varAccessManager, object platformNameProviderTmp)
        {
            // The as casts leave a field null when the object lacks the interface; the replacement
            // interface is taken from the access manager itself.
            variableAccessManager = varAccessManager as IVaVariableAccessManager;
            deviceNameReplacement = variableAccessManager as IVaDeviceNameReplacement;
            platformNameProvider = platformNameProviderTmp as IPlatformNameProvider;
        }

        public void Unadvise()
        {
            // A zero cookie means nothing is advised, so the call then has no effect.
            if (connectionPoint is not null && cookie != 0)
            {
                connectionPoint.Unadvise(cookie);
                cookie = 0;
            }
        }

        public bool UnassignedPlatformsForLayout(LayoutDocument lay)
        {
            bool result = false;

            // Looked up by layout title, the same key StartMissingPlatformRecording uses.
            if (platformInfo.LayoutToMissingPlatforms.TryGetValue(lay.Title, out Dictionary<string, PlatformItem> platformItems))
            {
                result = platformItems.Count > 0;

                // Missing items count only when the name provider offers at least one platform
                // display name; with none, the result stays false.
                if (result)
                {
                    // check if any IVaPlatformNameProvider exists, if not must reset
                    result = platformNameProvider.PlatformDisplayNames.Count > 0;
                }
            }

            return result;
        }

        public void UnresolvedDeviceName(IVaVariableAccessor conflictAccessor)
        {
            // Only accessors whose variable info describes a device are recorded; all others are
            // ignored.
            if (conflictAccessor.VariableInfo is IVaDeviceVariableInfo device)
            {
                string displayName = device.DeviceDisplayName;
                string guid = device.DeviceName; // DeviceName ist the guid

                // take device name for current device, if display name is not set
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    displayName = device.DeviceName;
                }

                // Notifications outside a recording are not kept at all, not even in the global
                // list.
                if (!string.IsNullOrWhiteSpace(currentLayoutString))
                {
                    // Created up front for the per-layout case and unused when the layout already
                    // has an item for this guid.
                    var missingItem = new PlatformItem(displayName, guid);

                    // the global list has an item of its own, which tracks the accessors of all layouts
                    if (missingDevices != null && !missingDevices.ContainsKey(guid))
                    {
                        missingDevices.Add(guid, new PlatformItem(displayName, guid));
                    }

                    // When the global list exists, the accessor is added to its item whether that
                    // item was just created or already present.
                    missingDevices?[guid].AddVariableAccessor(conflictAccessor);

                    // If the layout entry was removed during recording, for example by
                    // ConflictRemoved or RemoveLayout, the accessor is kept only in the global
                    // list. Example: for two accessors with guid G in layout A, the first creates
                    // A's item G and the second is appended to it.
                    if (platformInfo.LayoutToMissingPlatforms.TryGetValue(currentLayoutString, out Dictionary<string, PlatformItem> missingPlatforms))
                    {
                        if (missingPlatforms.ContainsKey(guid))
                        {
                            missingPlatforms.TryGetValue(guid, out missingItem);
                            if (missingItem is not null)
                            {
                                missingItem.AddVariableAccessor(conflictAccessor);
                            }
                        }
                        else
                        {
                            missingPlatforms.Add(guid, missingItem);
                            missingItem.AddVariableAccessor(conflictAccessor);
                        }
                    }
                }
            }
        }

        internal void EndMissingPlatformRecording()
        {
            // Blanks the title so later notifications are no longer recorded.
            currentLayoutString = string.Empty;
        }

        internal void RemoveLayout(string title)
        {
            // Only the per-layout entry is dropped; its guids stay in the global list.
            platformInfo.LayoutToMissingPlatforms?.Remove(title);
        }

        internal void ResolvePlatformMapping(string[] layouts)
        {
            // No dialog is shown unless Initialize supplied a name provider.
            if (platformNameProvider is not null)
            {
                using PlatformMappingDialog dlg = new PlatformMappingDialog(layouts, platformInfo, platformNameProvider, deviceNameReplacement);
                // The dialog raises ApplyResolvePlatform with the layout titles to apply, and the
                // using statement disposes it after ShowDialog returns.
                dlg.ApplyResolvePlatform += PlatformMapping_ApplyResolvePlatform;
                dlg.ShowDialog();
            }
        }

        internal void StartMissingPlatformRecording(string title)
        {
            currentLayoutString = title;

            // Creates an empty entry so that UnresolvedDeviceName's lookup for this title
            // succeeds; an existing entry is kept and extended.
            if (!platformInfo.LayoutToMissingPlatforms.ContainsKey(currentLayoutString))
            {
                platformInfo.LayoutToMissingPlatforms.Add(currentLayoutString, new Dictionary<string, PlatformItem>());
            }
        }

        #endregion

        #region Private Methods

        private void OnConflictRemoved(IVaVariableAccessor conflictAccessor)
        {
            ConflictRemoved(conflictAccessor);
        }

        private void OnUnresolvedDeviceName(IVaVariableAccessor conflictAccessor)
        {
            UnresolvedDeviceName(conflictAccessor);
        }

        /// <summary>
        /// Applies the device replacements chosen in the dialog to the given layouts, then removes
        /// the switched accessors from every other open layout's record.
        /// </summary>
        private void PlatformMapping_ApplyResolvePlatform(string[] layouts)
        {
            // Set first so ConflictRemoved ignores notifications until the handler finishes; it is
            // reset at the end even when layouts is null.
            ResolvingPlatform = true;
            if (layouts is not null)
            {
                Cursor oldCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                // communication for dialog
                Dictionary<string, List<IVaVariableAccessor>> switchedAccessors = new Dictionary<string, List<IVaVariableAccessor>>();

                // change device name in conflicting variables
                foreach (string layStr in layouts)
                {
                    // Layouts are looked up by title, and closed or no longer existing layouts are
                    // skipped.
                    LayoutDocument layout = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(layStr);

                    // Potentiall, they layouts were close in the dialog and now no longer exists
                    if (layout is not null)
                    {
                        if (layout.IsOpen)
                        {
                            bool changed = false;

                            // For each source guid that has a replacement, the target device name
                            // comes from deviceNameReplacement, and every modifiable accessor
                            // recorded for that guid in this layout is switched to it.
                            if (platformInfo.LayoutToMissingPlatforms.TryGetValue(layout.Title, out Dictionary<string, PlatformItem> platformItems))
                            {
                                // replace device
                                foreach (var missingDeviceGuid in deviceNameReplacement.SourceDeviceNames)
                                {
                                    platformItems.TryGetValue(missingDeviceGuid, out PlatformItem accessorList);
                                    if (accessorList?.VariableAccessors != null && accessorList.VariableAccessors.Count > 0)
                                    {
                                        // add key if not exists
                                        if (!switchedAccessors.ContainsKey(missingDeviceGuid))
                                        {
                                            // add key
                                            switchedAccessors.Add(missingDeviceGuid, new List<IVaVariableAccessor>());
                                        }

                                        string physicalDevice = deviceNameReplacement.GetTargetDeviceName(missingDeviceGuid);

                                        // switch device
                                        foreach (var accessor in accessorList.VariableAccessors)
                                        {
                                            // Accessors without the modification interface are not
                                            // switched, but they are still dropped from the record
                                            // below.
                                            if (accessor is IVaVariableAccessorModification mod)
                                            {
                                                // Each switch is wrapped in a ConnectionChanged
                                                // notifier that is ended right after it.
                                                LayoutConnectionModificationNotifier notifier = new LayoutConnectionModificationNotifier(torneTec.Common.ConnectionModificationType.ConnectionChanged);
                                                mod.SwitchDevice(physicalDevice);     // Switch device
                                                changed = true;
                                                // Switched accessors are collected under their
                                                // original guid so that the second pass can remove
                                                // them from other layouts.
                                                switchedAccessors[missingDeviceGuid].Add(mod as IVaVariableAccessor);       // map changed accessor to original guid
                                                notifier.End();
                                            }
                                        }

                                        // no longer used, release sources
                                        accessorList.Dispose();
                                    }

                                    // The guid is removed from this layout and from the global
                                    // list even when it had no accessors here.
                                    platformItems.Remove(missingDeviceGuid);
                                    missingDevices.Remove(missingDeviceGuid);
                                }
                            }

                            if (changed)
                            {
                                // The layout is marked changed only when at least one accessor was
                                // switched.
                                layout.Dirty = true;
                            }
                        }
                    }
                }

                // updates dialog table
                if (switchedAccessors.Count > 0)
                {
                    // The same accessor can be recorded under several layouts, so switched ones
                    // are removed from every open layout that is not in the applied list. Emptied
                    // items are disposed and removed, and affected layouts are marked dirty.
                    // Example: applying [A] when A and B both list accessor X under guid G
                    // switches X, drops G from A, and removes X from B's item G, deleting that
                    // item if X was its last accessor.
                    var guids = switchedAccessors.Keys;
                    foreach (var kvp in platformInfo.LayoutToMissingPlatforms.Where(l => !layouts.Contains(l.Key)))
                    {
                        Dictionary<string, PlatformItem> missingPlatforms = kvp.Value;
                        LayoutDocument lay = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(kvp.Key);
                        bool changed = false;
                        if (lay is not null && lay.IsOpen)
                        {
                            foreach (string guid in guids)
                            {
                                if (missingPlatforms.TryGetValue(guid, out PlatformItem item))
                                {
                                    foreach (IVaVariableAccessor acc in switchedAccessors[guid])
                                    {
                                        if (item.VariableAccessors.Remove(acc) == true)
                                        {
                                            changed = true;
                                            if (item.VariableAccessors.Count == 0)
                                            {
                                                item.Dispose();
                                                missingPlatforms.Remove(guid);
                                            }
                                        }
                                    }
                                }
                            }
                            if (changed)
                            {
                                lay.Dirty = true;
                            }
                        }
                    }
                }

                // reset dictionary
                deviceNameReplacement.RemoveAll();

                Cursor.Current = oldCursor;
            }
            ResolvingPlatform = false;
        }

        #endregion
    }
}
