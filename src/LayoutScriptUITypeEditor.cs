namespace torneTec.Visualization.Layouter
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using torneTec.Visualization.Layouter.Properties;

    /// <summary>
    /// Provides a custom editor environment for the layout script of a layout document.
    /// </summary>
    public class LayoutScriptUITypeEditor : System.Drawing.Design.UITypeEditor
    {
        private static readonly Image PythonImage = Resources.LayoutScriptImage;

        /// <summary>
        /// Edits the value of the specified object using the specified service provider and context.
        /// </summary>
        /// <param name="context">An <see cref="System.ComponentModel.ITypeDescriptorContext"></see> that can be used to gain additional context information.</param>
        /// <param name="provider">A service provider object through which editing services may be obtained.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>
        /// The new value of the object. If the value of the object has not changed, this should return the same object it was passed.
        /// </returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The script is created on first edit, so a layout without a script still opens the
            // editor.
            var lay = GetLayoutFromContext(context);
            if (lay != null)
            {
                if (lay.LayoutScript == null)
                {
                    lay.InitializeLayoutScript(true, false);
                }

                // The null check covers a script that is still missing after initialization.
                lay.LayoutScript?.ShowEditor();
            }

            // Returns the document's script so the grid holds the current object. Without a
            // document, the passed value comes back unchanged.
            return lay?.LayoutScript ?? value;
        }
        
        /// <summary>
        /// Gets the editor style.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The modal edit style.</returns>
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Determines whether painting a value is supported by the UITypeEditor.
        /// </summary>
        /// <param name="context">An <see cref="System.ComponentModel.ITypeDescriptorContext"/> that indicates the context in which the <see cref="System.Drawing.Design.UITypeEditor"/> is invoked.</param>
        /// <returns>
        /// true if a layout document can be taken from the context, false otherwise.
        /// </returns>
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            // Painting is offered only when the edited object resolves to a single layout
            // document.
            return GetLayoutFromContext(context) != null;
        }

        /// <summary>
        /// Paints a representative value of the given object to a graphics canvas.
        /// </summary>
        /// <param name="e">A <see cref="System.Drawing.Design.PaintValueEventArgs"/> that indicates what to paint and where to paint it.</param>
        public override void PaintValue(System.Drawing.Design.PaintValueEventArgs e)
        {
            LayoutScript script = e.Value as LayoutScript;

            // The icon is drawn only for a script that has code.
            if (script != null && !string.IsNullOrEmpty(script.Code))
            {
                // The icon is a square on the shorter side, one pixel down. For example, bounds of
                // 20 x 16 give a 16 x 16 icon.
                int minSize = Math.Min(e.Bounds.Width, e.Bounds.Height);
                e.Graphics.DrawImage(PythonImage, new Rectangle(e.Bounds.X, e.Bounds.Y + 1, minSize, minSize));
            }
        }

        private static LayoutDocument GetLayoutFromContext(ITypeDescriptorContext context)
        {
            LayoutDocument layDoc = null;

            if (context != null)
            {
                LayoutProperties layProp = context.Instance as LayoutProperties;
                if (layProp == null)
                {
                    // With a multi-selection the grid passes an object array. Only a one-element
                    // array is resolved, so several selected layouts give null: no editing and no
                    // icon.
                    object[] instances = context.Instance as object[];
                    if (instances != null && instances.Length == 1)
                    {
                        layProp = instances[0] as LayoutProperties;
                    }
                }

                if (layProp != null)
                {
                    layDoc = layProp.Owner;
                }
            }

            return layDoc;
        }
    }
}
