/*
 * Copies outside files into a layout's folder and lists the resulting files as read-only shortcut
 * items in the active experiment's navigator. CopyAndRegister builds a target below the layout's
 * FileLocation, defaulting to the "Files" subfolder. It skips the copy when an existing target has
 * identical content, or otherwise picks a free " (n)" name, then passes the path to Register.
 * Register resolves relative paths against the project root, falling back to the layout folder and
 * copying from there. It then creates navigator folder items for each segment of the file's folder
 * and adds the file item under the last one. The overlay icon handle and index are static and
 * shared by every instance: AddShortcutOverlayIcon must run first for Register and
 * SetLinkOverlayIcons to apply an overlay, and DestroyShortcutOverlayIcon releases the handle.
 */
using torneTec.ProjectExperimentInternalLib5;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Layouter.Messages;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    ///   This class is a implementation of the IInstrumentRelatedFileManager.
    /// </summary>
    internal class InstrumentRelatedFileManager : IInstrumentRelatedFileManager
    {
        /// <summary>
        /// Used three ways: as the relative target folder when CopyAndRegister gets none, as the
        /// navigator folder for files outside the layout folder, and as the folder name
        /// SetLinkOverlayIcons looks up.
        /// </summary>
        private const string DefaultSubfolder = "Files";

        /// <summary>
        ///   The layout corresponding to this file manager.
        /// </summary>
        private LayoutDocument layout;

        /// <summary>
        ///   The overlay icon for displaying the 'link hint' in the ControlDesk navigator.
        /// </summary>
        private static nint LinkOverlayIcon { get; set; } = IntPtr.Zero;

        /// <summary>
        ///   The index of the overlay icon for displaying the 'link hint' in the ControlDesk navigator.
        /// </summary>
        private static int LinkOverlayIconIndex { get; set; } = -1;

        /// <summary>
        ///   Destroys the user icons.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Initializes a new instance of <see cref="InstrumentRelatedFileManager"/>.
        /// </summary>
        /// <param name="layout">The <see cref="LayoutDocument"/> to be assigned to this instance.</param>
        public InstrumentRelatedFileManager(LayoutDocument layout)
        {
            // Both CopyAndRegister and Register read layout.FileLocation, so they must not be
            // called after Dispose has set this field to null.
            this.layout = layout;
        }

        /// <inheritdoc />
        public string CopyAndRegister(string sourcePath, string relativeTargetPath)
        {
            // The empty string is the failure result. It is returned when the source is null,
            // empty or missing, or when any step in the try block throws.
            string resultPath = string.Empty;

            if (!string.IsNullOrEmpty(sourcePath) && File.Exists(sourcePath))
            {
                if (string.IsNullOrEmpty(relativeTargetPath))
                {
                    // Example: source C:\in\a.png with no target gives Files\a.png, which is
                    // resolved below layout.FileLocation on the next lines.
                    relativeTargetPath = Path.Combine(DefaultSubfolder, Path.GetFileName(sourcePath));
                }
                string actualDirectory = layout.FileLocation;
                // Path.Combine returns relativeTargetPath unchanged when it is rooted, so a rooted
                // target ignores the layout folder.
                resultPath = Path.Combine(actualDirectory, relativeTargetPath);
                // Taken before any renaming below. Indexed names keep the same directory, so this
                // value stays correct for directory creation.
                string targetDirectory = Path.GetDirectoryName(resultPath);

                bool performCopy = true;
                try
                {
                    // if the target file exists:
                    // - If the source and the target have the same path, skip the copy and proceed.
                    // - If the source and the target have different paths, copy the file with an index, except the content is the same.
                    if (File.Exists(resultPath))
                    {
                        // Identical content means the existing file is reused as is, and it is
                        // still registered below.
                        if (FilesEqual(sourcePath, resultPath))
                        {
                            // skip copy if the content of the source and the target is the same
                            performCopy = false;
                        }
                        else
                        {
                            string targetFilename = Path.GetFileNameWithoutExtension(resultPath);
                            string extension = Path.GetExtension(resultPath);
                            string path = Path.GetDirectoryName(resultPath);
                            // Example: when Files\a.png exists with other content, Files\a (2).png
                            // is tried, then a (3).png and so on, until a name that does not exist
                            // yet.
                            resultPath = Path.Combine(path, $"{targetFilename} (2)" + extension);
                            int i = 3;
                            while (File.Exists(resultPath))
                            {
                                resultPath = Path.Combine(path, $"{targetFilename} ({i++})" + extension);
                            }
                        }
                    }

                    // Skipped when the target sits directly in the layout folder;
                    // Directory.CreateDirectory does nothing for folders that already exist.
                    if (targetDirectory != null && targetDirectory != actualDirectory)
                    {
                        Directory.CreateDirectory(targetDirectory);
                    }

                    if (performCopy)
                    {
                        // Copy runs without overwrite, because resultPath was either absent or
                        // replaced by an unused indexed name above.
                        File.Copy(sourcePath, resultPath);
                        MessageHandlerAccess.Instance.SubmitMessage(new InfoFileCopied(sourcePath, resultPath));
                    }

                    // Register's return value is ignored here; the caller gets the path computed
                    // above.
                    Register(resultPath);
                }
                catch (Exception)
                {
                    // Any exception from comparing, creating directories, copying or registering
                    // lands here. The result is reset to empty, so callers can detect the failure.
                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorFileCopy(sourcePath, resultPath));
                    resultPath = string.Empty;
                }
            }
            else
            {
                MessageHandlerAccess.Instance.SubmitMessage(new WarningFileOriginalMissing(sourcePath));
            }
            return resultPath;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            layout = null;
        }

        /// <inheritdoc />
        public string Register(string path)
        {
            // Returns empty for a null or empty path; otherwise returns the resolved path, even
            // when it does not exist.
            string resultPath = string.Empty;

            if (!string.IsNullOrEmpty(path))
            {
                resultPath = path;
                // Null when no experiment is active. It is only used further down when an
                // experiment is active.
                string projectRoot = LayouterExperimentAccess.Instance.ActiveExperiment?.Project.ProjectRoot;
                // Without project support or an active experiment, a relative path is returned
                // unchanged, so File.Exists below tests it against the process working directory.
                if (!Path.IsPathRooted(path))
                {
                    // if the experiment API is available:
                    // assume the path is relative to project root. if the file does not exit in the project, then extend the path by the layout path.
                    if (Configuration.Instance.ProjectExperimentSupported && LayouterExperimentAccess.Instance.ActiveExperiment != null)
                    {
                        // Example: Files\a.png with project root R becomes R\Files\a.png. If that
                        // file is missing but L\Files\a.png exists under layout folder L, it is
                        // copied to R\Files\a.png.
                        resultPath = Path.Combine(projectRoot, path);
                        resultPath = Path.GetFullPath(resultPath);
                        if (!File.Exists(resultPath))
                        {
                            path = Path.Combine(layout.FileLocation, path);
                            string pathFromLayout = Path.GetFullPath(path);
                            if (File.Exists(pathFromLayout))
                            {
                                // if copying is necessary: log an error if it fails and abort the registering
                                try
                                {
                                    string targetDirectory = Path.GetDirectoryName(resultPath);
                                    if (targetDirectory != null && !Directory.Exists(targetDirectory))
                                    {
                                        Directory.CreateDirectory(targetDirectory);
                                    }
                                    // If the copy fails, resultPath still names the missing
                                    // project file, so the File.Exists check below skips navigator
                                    // registration.
                                    File.Copy(pathFromLayout, resultPath);
                                    MessageHandlerAccess.Instance.SubmitMessage(new InfoFileCopied(pathFromLayout, resultPath));
                                }
                                catch (Exception)
                                {
                                    MessageHandlerAccess.Instance.SubmitMessage(new ErrorFileCopy(pathFromLayout, resultPath));
                                }
                            }
                            else
                            {
                                MessageHandlerAccess.Instance.SubmitMessage(new WarningFileOriginalMissing(pathFromLayout));
                            }
                        }
                    }
                }
                else
                {
                    resultPath = path;
                }

                // add it as a shortcut to the navigator
                if (Configuration.Instance.NavigatorSupported && File.Exists(resultPath) && LayouterExperimentAccess.Instance.ActiveExperiment != null)
                {
                    // Null when the file is not below the layout folder or sits directly in it;
                    // the "Files" folder is then used. Example: L\Files\sub\a.png gives
                    // Files\sub\a.png, so the parts are Files and sub.
                    string relativeCopyPath = GetRelativeFilePath(resultPath, layout.FileLocation);
                    string relativeCopyPathSource = relativeCopyPath == null ? DefaultSubfolder : Path.GetDirectoryName(relativeCopyPath);
                    string[] parts = relativeCopyPathSource.Split(Path.DirectorySeparatorChar);
                    string folderPath = layout.FileLocation;
                    string componentName = XDeskLayouterHelpers.ComponentName;
                    var activeExperiment = LayouterExperimentAccess.Instance.ActiveExperiment;
                    // Starts at the component's root item for the document extension; each loop
                    // pass descends one folder level.
                    var rootItem = activeExperiment.GetRootItem(componentName, Configuration.Instance.DocumentExtension);
                    foreach (string part in parts)
                    {
                        var createItem = ProjectNavigatorAccess.Instance.CreateItem();
                        createItem.DisplayName = part;
                        createItem.Name = part;
                        createItem.StoragePath = folderPath;
                        createItem.Type = (int)ItemType.ITEM_TYPE_FOLDER;
                        createItem.Icon = (int)ItemIcon.ITEM_ICON_FOLDER;
                        createItem.ComponentName = componentName;
                        createItem.DependencyOrderPosition = 0;
                        // An existing folder item is reused as the next parent; otherwise the new
                        // item is added under the current parent and becomes the parent.
                        var folderItem = activeExperiment.GetItem(createItem, 0x45, 0);
                        if (folderItem == null)
                        {
                            activeExperiment.AddItem(createItem, rootItem);
                            rootItem = createItem;
                        }
                        else
                        {
                            rootItem = folderItem;
                        }
                        // Tracks the storage path for the next level. Example: L, then L\Files,
                        // then L\Files\sub.
                        folderPath += Path.DirectorySeparatorChar + part;
                    }

                    // The file item is added only when the navigator has no item for it yet, so
                    // registering twice does not duplicate it.
                    if (ProjectNavigatorAccess.Instance.GetItem(resultPath, ItemFlags.ITEM_FLAG_READONLY | ItemFlags.ITEM_FLAG_SHELL, ItemType.ITEM_TYPE_FILE) == null)
                    {
                        int icon = (int)ItemIcon.INSTRUMENT_ICON_SHORTCUT;
                        int overlayIconIndex = -1;
                        // An overlay is set only for files outside the project root. It stays -1
                        // if AddShortcutOverlayIcon did not register an icon.
                        if (GetRelativeFilePath(resultPath, projectRoot) == null)
                        {
                            overlayIconIndex = LinkOverlayIconIndex;
                        }
                        ProjectNavigatorAccess.Instance.AddFile(resultPath, ItemFlags.ITEM_FLAG_CREATIONINFO | ItemFlags.ITEM_FLAG_READONLY | ItemFlags.ITEM_FLAG_SHELL, ItemType.ITEM_TYPE_FILE, icon, overlayIconIndex, rootItem);
                    }
                }
            }
            return resultPath;
        }

        /// <summary>
        ///   Adds the overlay icon for displaying the 'link hint' in the ControlDesk navigator.
        /// </summary>
        internal static void AddShortcutOverlayIcon()
        {
            // add the overlay icon to be used for showing the link hint in the navigator (if supported by ControlDesk)
            if (Configuration.Instance.NavigatorSupported)
            {
                // The icon is only registered when the project manager service also implements
                // IDSProjectManager6; otherwise the index stays -1.
                var projManager = ServiceProvider.Instance.GetService<torneTec.ProjectExperimentInternalLib5.IDSProjectManager>() as torneTec.ProjectExperimentInternalLib5.IDSProjectManager6;
                if (projManager != null)
                {
                    // GetHicon creates an unmanaged icon handle, which DestroyShortcutOverlayIcon
                    // releases through DestroyIcon.
                    LinkOverlayIcon = Properties.Resources.LinkOverlayIcon.GetHicon();
                    LinkOverlayIconIndex = projManager.AddOverlayIcon(LinkOverlayIcon);
                }
            }
        }

        /// <summary>
        ///   Destroys the overlay icon for displaying the 'link hint' in the ControlDesk navigator.
        /// </summary>
        internal static void DestroyShortcutOverlayIcon()
        {
            // The guard makes repeated calls harmless. Resetting the index makes Register and
            // SetLinkOverlayIcons stop applying the overlay.
            if (LinkOverlayIcon != IntPtr.Zero)
            {
                DestroyIcon(LinkOverlayIcon);
                LinkOverlayIcon = IntPtr.Zero;
                LinkOverlayIconIndex = -1;
            }
        }

        /// <summary>
        /// Marks children of the "Files" folder under the layout storage path with the link overlay
        /// when GetRelativeFilePath gives null for their file, meaning the file's directory is not
        /// strictly below that storage path.
        /// </summary>
        internal static void SetLinkOverlayIcons()
        {
            // Does nothing until AddShortcutOverlayIcon has registered an icon.
            if (LinkOverlayIconIndex < 0)
            {
                return;
            }
            var experiment = LayouterExperimentAccess.Instance.ActiveExperiment;
            string folderPath = LayouterExperimentAccess.Instance.LayoutStoragePath;
            var createItem = ProjectNavigatorAccess.Instance.CreateItem();
            if (createItem == null)
            {
                return;
            }
            createItem.StoragePath = folderPath;
            createItem.Name = DefaultSubfolder;
            createItem.Type = (int)ItemType.ITEM_TYPE_FOLDER;
            createItem.ComponentName = XDeskLayouterHelpers.ComponentName;
            // With no active experiment, folderItem is null and no item changes. The cast to
            // IDSNavigatorItem6 is what makes GetChildren available.
            var folderItem = experiment?.GetItem(createItem, 0x45, 0) as torneTec.ProjectExperimentInternalLib5.IDSNavigatorItem6;
            if (folderItem != null)
            {
                var children = folderItem.GetChildren();
                if (children != null)
                {
                    // The typed foreach casts each child to IDSNavigatorItem7, so a child without
                    // that interface raises InvalidCastException.
                    foreach (torneTec.ProjectExperimentInternalLib5.IDSNavigatorItem7 item in children)
                    {
                        string file = Path.Combine(item.StoragePath, item.Name);
                        if (GetRelativeFilePath(file, folderPath) == null)
                        {
                            item.OverlayImage = LinkOverlayIconIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false if either file is missing or their lengths differ. Otherwise it reads both
        /// files fully and compares eight bytes at a time, then the remaining tail. Example: 19
        /// bytes gives max 2, so words at offsets 0 and 8 are compared, then bytes 16 to 18 one by
        /// one.
        /// </summary>
        private static bool FilesEqual(string file1Path, string file2Path)
        {
            var file1Info = new FileInfo(file1Path);
            var file2Info = new FileInfo(file2Path);

            if (!file1Info.Exists || !file2Info.Exists || file1Info.Length != file2Info.Length)
            {
                return false;
            }

            byte[] bytes1 = File.ReadAllBytes(file1Path);
            byte[] bytes2 = File.ReadAllBytes(file2Path);
            int max = bytes1.Length / 8;
            for (int i = 0; i < max; i++)
            {
                if (BitConverter.ToInt64(bytes1, i * 8) != BitConverter.ToInt64(bytes2, i * 8))
                {
                    return false;
                }
            }
            for (long i = max * 8; i < bytes1.Length; i++)
            {
                if (bytes1[i] != bytes2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the path relative to root only when the file's directory is strictly below root,
        /// otherwise null. Example: root C:\L and path C:\L\Files\a.png give Files\a.png. A file
        /// directly in C:\L gives null.
        /// </summary>
        private static string GetRelativeFilePath(string path, string root)
        {
            string relativePath = null;
            string directory = Path.GetDirectoryName(path);
            // The prefix match ignores case. The separator check stops C:\L from matching C:\Lib,
            // unless root itself ends with a separator.
            if (directory != null && directory.Length > root.Length && directory.ToLower().StartsWith(root.ToLower()) && (directory[root.Length] == Path.DirectorySeparatorChar || root.EndsWith(Path.DirectorySeparatorChar.ToString())))
            {
                relativePath = path[root.Length..];
                // Strips the leading separator left when root has no trailing one; with root
                // C:\L\, the slice already starts at Files.
                if (relativePath[0] == Path.DirectorySeparatorChar)
                {
                    relativePath = relativePath[1..];
                }
            }
            return relativePath;
        }
    }
}
