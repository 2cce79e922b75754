/*
 * Shows a linked layout's source file path and lets the user switch it between relative and
 * absolute form. Every value is read from, or written to, the LayoutDocument given to the
 * constructor. Enabled follows whether the layout is linked, and RelativeEnabled decides whether
 * the relative option may be edited.
 */
using torneTec.Visualization.PropertyGrid;
using torneTec.Visualization.Layouter.Properties;
using System;
using System.ComponentModel;
using System.IO;

namespace torneTec.Visualization.Layouter
{
    internal class LayoutSourcePathProperty : ILayoutSourcePathProperty
    {
        private readonly LayoutDocument layout;

        public LayoutSourcePathProperty(LayoutDocument doc)
        {
            layout = doc;
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Layout))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_LayoutSourcePathPath))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_LayoutSourcePathPath))]
        [SortOrder(825), HelpID(503460603)]
        [DependencyInvokeBinding(nameof(Enabled), true)]
        public string LinkedSourcePath
        {
            get
            {
                return layout.LinkedLayoutFilename;
            }
        }

        [LayouterCategory(nameof(Resources.CATEGORY_Layout))]
        [LayouterDisplayName(nameof(Resources.DISPLAYNAME_LayoutSourcePathRelative))]
        [LayouterDescription(nameof(Resources.DESCRIPTION_LayoutSourcePathRelative))]
        [SortOrder(830), HelpID(503460604)]
        [DependencyInvokeBinding(nameof(RelativeEnabled), true)]
        public bool RelativeSourcePath
        {
            get
            {
                // A path counts as relative only for a linked layout whose path is not rooted.
                return Enabled && !Path.IsPathRooted(layout.LinkedLayoutFilename);
            }
            set
            {
                string path;
                if(value)
                {
                    // Relative form is computed against the layout's own file name.
                    path = XDeskLayouterHelpers.GetRelativePath(layout.FileName, layout.LinkedLayoutFilename);
                    layout.LinkedLayoutFilename =  path;
                    layout.Dirty = true;
                }
                else
                {
                    // Absolute form joins the stored path to the layout's folder and normalizes
                    // it; it is stored only if that folder exists, otherwise the path stays
                    // unchanged.
                    path = Path.Combine(layout.FileLocation, layout.LinkedLayoutFilename);
                    path = Path.GetFullPath(path);
                    if(Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        layout.LinkedLayoutFilename = path;
                        layout.Dirty = true;
                    }
                }

                // Both grid entries are refreshed after every write, even when the path was left
                // unchanged.
                layout.UpdatePGridProperty("RelativeSourcePath");
                layout.UpdatePGridProperty("LinkedSourcePath");
            }
        }

        [Browsable(false)]
        public bool RelativeEnabled
        {
            get
            {
                bool relativeEnabled = false;

                if(Enabled)
                {
                    // The text before the volume separator is compared case-insensitively:
                    // "D:\a\b.lay" and "d:\proj" both give a "D" prefix, so the option is enabled,
                    // while an "E:" path is not, since a relative path cannot cross volumes.
                    relativeEnabled = RelativeSourcePath || LinkedSourcePath.Split(Path.VolumeSeparatorChar)[0].Equals(layout.FileLocation.Split(Path.VolumeSeparatorChar)[0], StringComparison.OrdinalIgnoreCase);
                }

                return relativeEnabled;
            }
        }

        [Browsable(false)]
        public bool Enabled
        {
            get
            {
                return layout.IsLinked;
            }
        }
    }
}
