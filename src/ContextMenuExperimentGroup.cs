using torneTec.Visualization.Layouter.Properties;

namespace torneTec.Visualization.Layouter
{
    /// <summary>  
    /// Represents the context menu for an experiment group header in the explorer,  
    /// providing menu items relevant to experiment groups.  
    /// </summary>  
    public class ContextMenuExperimentGroup : ContextMenuLayoutBaseFolder
    {
        /// <summary>  
        /// Initializes a new instance of the ContextMenuExperimentGroup class.  
        /// </summary>  
        /// <param name="commandTarget">The target for executing commands associated with this menu.</param>  
        public ContextMenuExperimentGroup(ICommandTarget commandTarget) : base(commandTarget)
        {
            // Runs after the base constructor, so the size set here replaces any size the base
            // set.
            this.InitializeComponent();
        }

        /// <summary>  
        /// Initializes the UI components of the context menu.  
        /// </summary>  
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Size = new System.Drawing.Size(150, 48);
            this.ResumeLayout(false);
        }
    }
}
