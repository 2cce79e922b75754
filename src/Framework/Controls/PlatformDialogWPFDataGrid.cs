using System.Collections.ObjectModel;
using torneTec.Common.PlatformServices;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization.Layouter.Framework.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using torneTec.Visualization.Layouter.Dialogs;
    using DialogResult = System.Windows.Forms.DialogResult;

    /// <summary>
    /// The WPF content of the platform mapping dialog: a grid with one row per missing platform of the involved layouts,
    /// in which the user picks the existing platform that replaces it.
    /// </summary>
    internal class PlatformDialogWPFDataGrid : UserControl
    {
        private readonly PlatformItemInfo platformInfo;
        private readonly IPlatformNameProvider platformNameProvider;
        private readonly IVaDeviceNameReplacement deviceNameReplacement;
        private readonly ObservableCollection<PlatformMappingItem> rows = new ObservableCollection<PlatformMappingItem>();
        private readonly DataGrid dataGrid;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformDialogWPFDataGrid"/> class.
        /// </summary>
        /// <param name="layouts">The titles of the involved layouts; <c>null</c> or empty for all layouts with missing platforms.</param>
        /// <param name="platformInfo">The missing platforms per layout.</param>
        /// <param name="existing">Provides the names of the existing platforms.</param>
        /// <param name="deviceNameReplacement">Takes the replacements the user chose.</param>
        public PlatformDialogWPFDataGrid(string[] layouts, PlatformItemInfo platformInfo, IPlatformNameProvider existing, IVaDeviceNameReplacement deviceNameReplacement)
        {
            this.platformInfo = platformInfo;
            this.platformNameProvider = existing;
            this.deviceNameReplacement = deviceNameReplacement;

            // Blank titles are dropped. If none are left, every layout with missing platforms is
            // used, so a null, empty or all-blank array means all of them.
            var involved = layouts?.Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
            if ((involved == null || involved.Length == 0) && platformInfo != null)
            {
                involved = platformInfo.LayoutToMissingPlatforms.Keys.ToArray();
            }

            // InvolvedLayouts is never null, so FillRows and the Apply event can use it without
            // checks.
            this.InvolvedLayouts = involved ?? new string[0];

            this.dataGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                SelectionMode = DataGridSelectionMode.Single,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                ItemsSource = this.rows,
            };
            this.dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Missing Platform",
                Binding = new Binding(nameof(PlatformMappingItem.MissingItem)),
                IsReadOnly = true,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            });
            // SelectedIndex is bound two-way with PropertyChanged, so a pick in the combo box
            // reaches the row as soon as it is made.
            this.dataGrid.Columns.Add(new DataGridTemplateColumn
            {
                Header = "Assigned Platform",
                CellTemplate = CreateAssignmentTemplate(),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            });

            var okButton = CreateButton("OK");
            okButton.IsDefault = true;
            okButton.Click += (sender, e) => this.OnClose(DialogResult.OK);

            var applyButton = CreateButton("Apply");
            applyButton.Click += (sender, e) => this.OnApply();

            var cancelButton = CreateButton("Cancel");
            cancelButton.IsCancel = true;
            cancelButton.Click += (sender, e) => this.OnClose(DialogResult.Cancel);

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 6, 0, 0),
            };
            buttons.Children.Add(okButton);
            buttons.Children.Add(applyButton);
            buttons.Children.Add(cancelButton);

            var root = new Grid { Margin = new Thickness(6) };
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(this.dataGrid, 0);
            Grid.SetRow(buttons, 1);
            root.Children.Add(this.dataGrid);
            root.Children.Add(buttons);
            this.Content = root;

            this.FillRows();
        }

        /// <summary>
        /// Raised when the chosen replacements are to be applied to the given layouts.
        /// </summary>
        public event StringArrayEventHandler ApplyResolvePlatform;

        /// <summary>
        /// Raised when the user closes the dialog (OK or Cancel).
        /// </summary>
        public event DialogClosedEventHandler CloseRequested;

        /// <summary>
        /// Gets whether replacements were chosen that are not applied yet.
        /// </summary>
        public bool Dirty { get; private set; }

        /// <summary>
        /// Gets the titles of the layouts the dialog works on.
        /// </summary>
        public string[] InvolvedLayouts { get; }

        /// <summary>
        /// Gets the rows of the grid: one per missing platform.
        /// </summary>
        internal ObservableCollection<PlatformMappingItem> Rows => this.rows;

        /// <summary>
        /// Passes the chosen replacements to the device name replacement.
        /// </summary>
        /// <returns><c>true</c> if at least one replacement was chosen.</returns>
        internal bool TakeAssignments()
        {
            bool assigned = false;
            // Without a device name replacement nothing is passed on and false is returned, so
            // Apply then raises no event.
            if (this.deviceNameReplacement != null)
            {
                foreach (PlatformMappingItem row in this.rows)
                {
                    PlatformItem target = row.Target;
                    // Only rows with a chosen target are passed on. No call is made for an empty
                    // row, so a replacement set earlier is not cleared here.
                    if (target != null)
                    {
                        this.deviceNameReplacement.SetTargetDeviceName(row.Source.Guid, target.Guid);
                        assigned = true;
                    }
                }
            }

            // Dirty is only ever set here, never cleared; OnApply resets it after raising its
            // event.
            this.Dirty |= assigned;
            return assigned;
        }

        private static Button CreateButton(string text)
        {
            return new Button
            {
                Content = text,
                MinWidth = 75,
                Margin = new Thickness(6, 0, 0, 0),
                Padding = new Thickness(6, 2, 6, 2),
            };
        }

        private static DataTemplate CreateAssignmentTemplate()
        {
            var comboBox = new FrameworkElementFactory(typeof(ComboBox));
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(PlatformMappingItem.ExistingItemsList)));
            comboBox.SetBinding(
                System.Windows.Controls.Primitives.Selector.SelectedIndexProperty,
                new Binding(nameof(PlatformMappingItem.SelectedIndex)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return new DataTemplate { VisualTree = comboBox };
        }

        /// <summary>
        /// Fills the grid with the missing platforms of the involved layouts (each platform once) and the existing
        /// platforms to choose from; a platform that already has a replacement shows it.
        /// </summary>
        private void FillRows()
        {
            // FillRows runs again after each Apply, so the rows are rebuilt rather than appended.
            this.rows.Clear();

            List<PlatformItem> existingItems = new List<PlatformItem>();
            // All rows share this one list. Its order sets the combo box indexes, so SelectedIndex
            // follows the provider's order of names.
            IList<string> names = this.platformNameProvider?.PlatformDisplayNames;
            if (names != null)
            {
                foreach (string name in names)
                {
                    // the display name of a platform is its device name as well
                    existingItems.Add(new PlatformItem(name, name));
                }
            }

            if (this.platformInfo == null)
            {
                return;
            }

            // A platform missing in several layouts gets one row, keyed by its Guid, so one choice
            // covers every involved layout.
            HashSet<string> seen = new HashSet<string>();
            foreach (string layout in this.InvolvedLayouts)
            {
                // Titles that are not in the map have no missing platforms and add no rows.
                if (this.platformInfo.LayoutToMissingPlatforms.TryGetValue(layout, out Dictionary<string, PlatformItem> missingPlatforms))
                {
                    foreach (PlatformItem missing in missingPlatforms.Values)
                    {
                        if (missing != null && seen.Add(missing.Guid))
                        {
                            var row = new PlatformMappingItem(missing, existingItems);
                            string target = this.deviceNameReplacement?.GetTargetDeviceName(missing.Guid);
                            if (target != null)
                            {
                                // FindIndex gives -1 when the stored replacement is not among the
                                // existing names, which leaves the combo box with no selection.
                                row.SelectedIndex = existingItems.FindIndex(item => item.Guid == target);
                            }

                            this.rows.Add(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the chosen replacements to the involved layouts at once and shows the platforms still missing.
        /// </summary>
        private void OnApply()
        {
            // A pick still being edited is committed first, so TakeAssignments reads the current
            // Target of each row.
            this.dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // Nothing is applied and nothing is rebuilt when no replacement was chosen.
            if (this.TakeAssignments())
            {
                this.ApplyResolvePlatform?.Invoke(this.InvolvedLayouts);
                this.Dirty = false;
                // The rows are rebuilt after the handlers ran, so they show the platform info as
                // it stands then.
                this.FillRows();
            }
        }

        private void OnClose(DialogResult result)
        {
            if (result == DialogResult.OK)
            {
                // OK commits and takes the assignments but raises no ApplyResolvePlatform; Dirty
                // stays set for whoever handles CloseRequested. Cancel takes nothing.
                this.dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                this.TakeAssignments();
            }

            this.CloseRequested?.Invoke(this, result);
        }
    }
}
