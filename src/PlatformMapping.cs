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
    internal sealed class PlatformMapping : LayouterComponentBase, IVaVariableAccessorConflictComEvents
    {
        #region Static members

        public static PlatformMapping Instance { get; } = new PlatformMapping();

        private readonly PlatformItemInfo platformInfo = new PlatformItemInfo();

        #endregion

        #region Fields

        private bool connected;
        private IConnectionPoint connectionPoint;
        private int cookie;
        private string currentLayoutString;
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

        public bool UnassignedPlatforms => missingDevices != null ? missingDevices.Count > 0 : false;

        private Dictionary<string, PlatformItem> missingDevices = new Dictionary<string, PlatformItem>();

        private bool ResolvingPlatform { get; set; } = false;

        #endregion

        #region Methods

        public void Advise()
        {
            Unadvise();
            connectionPoint?.Advise(this, out cookie);
        }

        public void ConflictRemoved(IVaVariableAccessor conflictAccessor)
        {
            if (ResolvingPlatform) return;

            var d1 = platformInfo.LayoutToMissingPlatforms;
            foreach (string lay in d1.Keys.ToArray())
            {
                foreach (string dev in d1[lay].Keys.ToArray())
                {
                    var accessors = (d1[lay])[dev].VariableAccessors;
                    accessors.Remove(conflictAccessor);
                    if (accessors.Count == 0)
                    {
                        d1[lay].Remove(dev);
                        if (d1[lay].Count == 0)
                        {
                            d1.Remove(lay);
                        }
                    }
                }
            }

            // update missing devices list
            var d2 = missingDevices;
            foreach (string dev in d2.Keys.ToArray())
            {
                var accessors = d2[dev].VariableAccessors;
                accessors.Remove(conflictAccessor);
                if (accessors.Count == 0)
                {
                    d2.Remove(dev);
                }
            }
        }

        /// <summary>
        /// Cennects to the ControlDesk native Platform replacement component.
        /// </summary>
        public override void Connect()
        {
            if (variableAccessManager is not null)
            {
                try
                {
                    if (variableAccessManager is IVaVariableAccessorConflictEvents ce)
                    {
                        // .NET event handling is used
                        ce.UnresolvedDeviceName += OnUnresolvedDeviceName;
                        ce.ConflictRemoved += OnConflictRemoved;
                        connected = true;
                    }
                    else if (variableAccessManager is IConnectionPointContainer container)
                    {
                        // COM event handling is used
                        Unadvise();
                        connectionPoint = null;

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
                if (connectionPoint is null)
                {
                    // .NET event handling is used, so we need to unregister
                    if (variableAccessManager is IVaVariableAccessorConflictEvents ce)
                    {
                        ce.UnresolvedDeviceName -= OnUnresolvedDeviceName;
                        ce.ConflictRemoved -= OnConflictRemoved;
                    }
                }
                else
                {
                    // unadvise in com event case
                    Unadvise();
                }

                // set to null
                deviceNameReplacement = null;
                variableAccessManager = null;
                connectionPoint = null;
                platformNameProvider = null;

                // clear list
                if (missingDevices != null)
                {
                    missingDevices.Clear();
                    missingDevices = null;
                }
            }
        }

        public void Initialize(object varAccessManager, object platformNameProviderTmp)
        {
            variableAccessManager = varAccessManager as IVaVariableAccessManager;
            deviceNameReplacement = variableAccessManager as IVaDeviceNameReplacement;
            platformNameProvider = platformNameProviderTmp as IPlatformNameProvider;
        }

        public void Unadvise()
        {
            if (connectionPoint is not null && cookie != 0)
            {
                connectionPoint.Unadvise(cookie);
                cookie = 0;
            }
        }

        public bool UnassignedPlatformsForLayout(LayoutDocument lay)
        {
            bool result = false;

            if (platformInfo.LayoutToMissingPlatforms.TryGetValue(lay.Title, out Dictionary<string, PlatformItem> platformItems))
            {
                result = platformItems.Count > 0;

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
            if (conflictAccessor.VariableInfo is IVaDeviceVariableInfo device)
            {
                string displayName = device.DeviceDisplayName;
                string guid = device.DeviceName; // DeviceName ist the guid

                // take device name for current device, if display name is not set
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    displayName = device.DeviceName;
                }

                if (!string.IsNullOrWhiteSpace(currentLayoutString))
                {
                    var missingItem = new PlatformItem(displayName, guid);

                    // the global list has an item of its own, which tracks the accessors of all layouts
                    if (missingDevices != null && !missingDevices.ContainsKey(guid))
                    {
                        missingDevices.Add(guid, new PlatformItem(displayName, guid));
                    }

                    missingDevices?[guid].AddVariableAccessor(conflictAccessor);

                    if (platformInfo.LayoutToMissingPlatforms.TryGetValue(currentLayoutString, out Dictionary<string, PlatformItem> l2mPlatf))
                    {
                        if (l2mPlatf.ContainsKey(guid))
                        {
                            l2mPlatf.TryGetValue(guid, out missingItem);
                            if (missingItem is not null)
                            {
                                missingItem.AddVariableAccessor(conflictAccessor);
                            }
                        }
                        else
                        {
                            l2mPlatf.Add(guid, missingItem);
                            missingItem.AddVariableAccessor(conflictAccessor);
                        }
                    }
                }
            }
        }

        internal void EndMissingPlatformRecording()
        {
            currentLayoutString = string.Empty;
        }

        internal void RemoveLayout(string title)
        {
            platformInfo.LayoutToMissingPlatforms?.Remove(title);
        }

        internal void ResolvePlatformMapping(string[] layouts)
        {
            if (platformNameProvider is not null)
            {
                using PlatformMappingDialog dlg = new PlatformMappingDialog(layouts, platformInfo, platformNameProvider, deviceNameReplacement);
                dlg.ApplyResolvePlatform += PlatformMapping_ApplyResolvePlatform;
                dlg.ShowDialog();
            }
        }

        internal void StartMissingPlatformRecording(string title)
        {
            currentLayoutString = title;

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

        private void PlatformMapping_ApplyResolvePlatform(string[] layouts)
        {
            ResolvingPlatform = true;
            if (layouts is not null)
            {
                Cursor oldCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                // communication for dialog
                Dictionary<string, List<IVaVariableAccessor>> act2File = new Dictionary<string, List<IVaVariableAccessor>>();

                // change device name in conflicting variables
                foreach (string layStr in layouts)
                {
                    LayoutDocument layout = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(layStr);

                    // Potentiall, they layouts were close in the dialog and now no longer exists
                    if (layout is not null)
                    {
                        if (layout.IsOpen)
                        {
                            bool changed = false;

                            if (platformInfo.LayoutToMissingPlatforms.TryGetValue(layout.Title, out Dictionary<string, PlatformItem> platformItems))
                            {
                                // replace device
                                foreach (var missingDeviceGuid in deviceNameReplacement.SourceDeviceNames)
                                {
                                    platformItems.TryGetValue(missingDeviceGuid, out PlatformItem accessorList);
                                    if (accessorList?.VariableAccessors != null && accessorList.VariableAccessors.Count > 0)
                                    {
                                        // add key if not exists
                                        if (!act2File.ContainsKey(missingDeviceGuid))
                                        {
                                            // add key
                                            act2File.Add(missingDeviceGuid, new List<IVaVariableAccessor>());
                                        }

                                        string physicalDevice = deviceNameReplacement.GetTargetDeviceName(missingDeviceGuid);

                                        // switch device
                                        foreach (var accessor in accessorList.VariableAccessors)
                                        {
                                            if (accessor is IVaVariableAccessorModification mod)
                                            {
                                                LayoutConnectionModificationNotifier notifier = new LayoutConnectionModificationNotifier(torneTec.Common.ConnectionModificationType.ConnectionChanged);
                                                mod.SwitchDevice(physicalDevice);     // Switch device
                                                changed = true;
                                                act2File[missingDeviceGuid].Add(mod as IVaVariableAccessor);       // map changed accessor to original guid
                                                notifier.End();
                                            }
                                        }

                                        // no longer used, release sources
                                        accessorList.Dispose();
                                    }

                                    platformItems.Remove(missingDeviceGuid);
                                    missingDevices.Remove(missingDeviceGuid);
                                }
                            }

                            if (changed)
                            {
                                layout.Dirty = true;
                            }
                        }
                    }
                }

                // updates dialog table
                if (act2File.Count > 0)
                {
                    var guids = act2File.Keys;
                    foreach (var kvp in platformInfo.LayoutToMissingPlatforms.Where(l => !layouts.Contains(l.Key)))
                    {
                        Dictionary<string, PlatformItem> innerDict = kvp.Value;
                        LayoutDocument lay = VirtualObjectTracker.Instance.GetBinding<LayoutDocument>(kvp.Key);
                        bool changed = false;
                        if (lay is not null && lay.IsOpen)
                        {
                            foreach (string guid in guids)
                            {
                                if (innerDict.TryGetValue(guid, out PlatformItem item))
                                {
                                    foreach (IVaVariableAccessor acc in act2File[guid])
                                    {
                                        if (item.VariableAccessors.Remove(acc) == true)
                                        {
                                            changed = true;
                                            if (item.VariableAccessors.Count == 0)
                                            {
                                                item.Dispose();
                                                innerDict.Remove(guid);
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
