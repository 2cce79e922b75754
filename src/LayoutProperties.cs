/*
 * Exposes a layout document's settings to a property grid, and the values live in the owning
 * LayoutDocument rather than in this object. Most properties forward straight to that document,
 * its Grid, its container window's content size manager or its process control.
 * LayoutPropertiesTypeConverter decides which properties are shown. PropertyChanged is raised by
 * SelectionHelperEnabled and by outside calls to OnPropertyChanged.
 */
using torneTec.Visualization.PropertyGrid;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System;
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Visualization.Layouter.Messages;
using torneTec.Visualization.Layouter.Properties;
using torneTec.Common.Automation;

namespace torneTec.Visualization.Layouter
{
    [TypeConverter(typeof(LayoutPropertiesTypeConverter))]
    internal class LayoutProperties : ILayoutProperties, INotifyPropertyChanged
    {
        public LayoutProperties(LayoutDocument doc)
        {
            Owner = doc;
            // The source path sub-object is created once per document and exposed read-only
            // through LinkedSourcePath.
            LinkedSourcePath = new LayoutSourcePathProperty(doc);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region ILayoutProperties members
        [LayouterCategory(nameof(Resources.CATEGORY_Layout), int.MaxValue)]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_Name))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_Name))]
        [SortOrder(1000), HelpID(503349248)]
        public string Name
        {
            get
            {
                return Owner.Title;
            }
            set
            {
                // A blank name, or one containing invalid characters, is ignored silently and no
                // message is sent.
                if (!string.IsNullOrWhiteSpace(value) && !XDeskLayouterHelpers.ContainsInvalidCharacters(value))
                {
                    // The new file path is the document folder for this extension, a separator,
                    // the trimmed name, and the extension; for a name "Plot" and extension ".lay"
                    // it ends in "\Plot.lay".
                    string fileName = LayouterExperimentAccess.Instance.GetDocumentPath(Configuration.Instance.DocumentExtension) + Path.DirectorySeparatorChar + value.Trim() + Configuration.Instance.DocumentExtension;
                    // If the resulting path is longer than 259 characters, an error message is
                    // submitted and nothing is renamed.
                    if (fileName.Length > 259)
                    {
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorException("Could not rename the layout with the new path '" + fileName + "' because the path would be longer than 259 characters."));
                        return;
                    }

                    var okToRename = true;
                    value = value.Trim();

                    // The uniqueness and shared-item checks run only when project experiments are
                    // supported and connection files are external; otherwise the rename goes ahead
                    // directly.
                    if(Configuration.Instance.ProjectExperimentSupported && (Configuration.Instance.ConnectionFileLocation == Visualization.ItemLocation.External))
                    {
                        // The uniqueness test is skipped only for a change of letter case:
                        // renaming "Plot" to "plot" passes, while "Plot" to "Plot" or "Plot" to
                        // "Plot2" must be a unique title.
                        if(((string.Compare(Owner.Title, value) == 0) || (string.Compare(Owner.Title, value, true) != 0)) &&
                            !(LayouterExperimentAccess.Instance.Owner.DocumentManager as LayoutDocumentManager).IsTitleUnique(value))
                        {
                            okToRename = false;
                        }

                        if(okToRename)
                        {
                            var layoutItem = VirtualObjectTracker.Instance.GetBinding<ProjectNavigatorLayoutItem>(Owner.Title);
                            if (layoutItem != null)
                            {
                                // A shared layout is not renamed; interactively the request is
                                // ignored, but under automation an exception is thrown so the
                                // caller notices.
                                okToRename = !layoutItem.IsShared;

                                if(!okToRename && AutomationFlag.IsAutomated)
                                {
                                    throw new InvalidOperationException();
                                }
                            }
                        }
                    }

                    if(okToRename)
                    {
                        Owner.Dirty = true;
                        Owner.FileName = fileName;
                        // The search index entry is removed while the old title is still set and
                        // added again after the change, so the index is keyed by the new title.
                        GlobalSearchAdapter.Instance.RemoveFromIndex(Owner);
                        Owner.Title = value;
                        GlobalSearchAdapter.Instance.AddToIndex(Owner);
                    }
                }
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Layout), int.MaxValue)]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_BackgroundColor))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_BackgroundColor))]
        [SortOrder(900), HelpID(503349253)]
        public Color BackgroundColor
        {
            get
            {
                return Owner.BackgroundColor;
            }
            set
            {
                // The owner is written only when the color differs.
                if (Owner.BackgroundColor != value)
                {
                    Owner.BackgroundColor = value;
                }
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Layout), int.MaxValue)]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_Description))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_Description))]
        [SortOrder(849), HelpID(503316481)]
        [Editor(typeof(MultiLineStringUITypeEditorWithWordWrap), typeof(UITypeEditor))]
        public string Description
        {
            get
            {
                return Owner.Description;
            }
            set
            {
                Owner.Description = value;
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_ContentSize))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_FixContentSize))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_FixContentSize))]
        [SortOrder(500), HelpID(503349252)]
        public ContentSizeOptions ContentSize
        {
            get
            {
                // Null is returned when the document doesn't support content size, is closed, or
                // has no container window with a content size manager.
                ContentSizeOptions csoptions = null;
                ILayoutDocumentContentSize lay = Owner as ILayoutDocumentContentSize;
                if ((lay != null) && lay.IsOpen)
                {
                    IContainerWindowPosition2 pos = Owner.InstrumentContainerInternal?.ContainerWindow as IContainerWindowPosition2;
                    if (pos?.ContentSizeManager != null)
                    {
                        csoptions = pos.ContentSizeManager.ContentSizeOptions;
                    }
                }
                return csoptions;
            }
            set
            {
                ILayoutDocumentContentSize lay = Owner as ILayoutDocumentContentSize;
                if (lay != null)
                {
                    // A null value or a value without a manager is ignored; otherwise the fixed
                    // flag and the size are copied to the document.
                    if (value?.ContentSizeManager != null)
                    {
                        lay.Fixed = value.ContentSizeManager.ContentSizeFixed;
                        lay.Size = value.ContentSizeManager.ContentSize;
                    }
                }
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Grid))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_GridEnabled))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_GridEnabled))]
        [SortOrder(800), HelpID(503349249)]
        public bool GridEnabled
        {
            get
            {
                var gridEnabled = false;

                // Reports false when grids are not supported or the document has no grid.
                if (Configuration.Instance.GridSupported && Owner.Grid != null)
                {
                    gridEnabled = Owner.Grid.Enabled;
                }
                return gridEnabled;
            }
            set
            {
                if (Configuration.Instance.GridSupported)
                {
                    // LayoutGrid itself raises EnabledStateChanged only on a change, so this
                    // comparison only avoids a redundant call.
                    if (Owner.Grid.Enabled != value)
                    {
                        Owner.Grid.Enabled = value;
                    }
                }
            }
        }

        public Size GridSize
        {
            get
            {
                // A default of 2x2, the grid's smallest allowed size, is returned when grids are
                // unsupported, the document is closed, or it has no grid.
                var size = new Size(2, 2);

                if (Configuration.Instance.GridSupported)
                {
                    LayoutDocument lay = Owner;
                    if ((lay != null) && lay.IsOpen && lay.Grid != null)
                    {
                        size = Owner.Grid.Size;
                    }
                }
                return size;
            }
            set
            {
                if (Configuration.Instance.GridSupported)
                {
                    // LayoutGrid clamps the size to the range 2 to 1000, so reading it back can
                    // return a different value.
                    Owner.Grid.Size = new Size(value.Width, value.Height);
                }
            }
        }


        [LayouterCategory(nameof(Resources.CATEGORY_Grid))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_GridSize))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_GridSize))]
        [SortOrder(700), HelpID(503349250)]
        [DependencyInvokeBinding("GridEnabled", true)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public LocalizableSize GridSizeWrapper
        {
            get
            {
                // A new wrapper is built on each read, and writes go through GridSize, so the
                // grid's clamping applies here too.
                return new LocalizableSize(GridSize);
            }
            set
            {
                GridSize = value.WrappedSize;
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Layout))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_LinkedSourcePath))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_LinkedSourcePath))]
        [SortOrder(825), HelpID(503460605)]
        public ILayoutSourcePathProperty LinkedSourcePath { get; }

        [LayouterCategory(nameof(Resources.CATEGORY_Layout))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_Locked))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_Locked))]
        [SortOrder(850), HelpID(503460494)]
        public bool Locked
        {
            get
            {
                bool locked = false;
                // A null owner reads as unlocked, and writing then does nothing.
                if (Owner != null)
                {
                    locked = Owner.Locked;
                }
                return locked;
            }
            set
            {
                if (Owner != null)
                {
                    Owner.Locked = value;
                }
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Instruments))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_SelectionHelper))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_SelectionHelper))]
        [SortOrder(500), HelpID(503455744)]
        public bool SelectionHelperEnabled
        {
            get
            {
                // Without a process control the helper reads as enabled and writes are ignored.
                var enabled = true;
                IContainerProcessControl processControl = Owner.Uip;
                if (processControl != null)
                {
                    enabled = processControl.GrabberEnabled;
                }
                return enabled;
            }
            set
            {
                IContainerProcessControl processControl = Owner.Uip;
                if (processControl != null)
                {
                    if (processControl.GrabberEnabled != value)
                    {
                        processControl.GrabberEnabled = value;
                        // A real change marks the document dirty and notifies PropertyChanged
                        // listeners so the grid refreshes this entry.
                        Owner.Dirty = true;

                        OnPropertyChanged(nameof(SelectionHelperEnabled));
                    }
                }
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Layout))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_Script))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_Script))]
        [SortOrder(875), HelpID(503460606)]
        [Editor(typeof(LayoutScriptUITypeEditor), typeof(UITypeEditor))]
        [Browsable(true)]
        public LayoutScript Script
        {
            get
            {
                return Owner.LayoutScript;
            }
            // Only code in this assembly can replace the script; the grid edits it through
            // LayoutScriptUITypeEditor.
            internal set
            {
                Owner.LayoutScript = value;
            }
        }
        #endregion

        internal LayoutDocument Owner { get; }

        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
