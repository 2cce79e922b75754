/*
 * Acts as the layouter's keyboard context under both the older and the newer keyboard context
 * interfaces. Each older-interface call is passed unchanged to one inner context created with the
 * id "LayouterBase", and the newer interface's CreateChild returns null, so no child contexts are
 * created.
 */
using torneTec.Common;
using torneTec.Common.FrameComponent;
using IKeyboardContextOld = torneTec.Common.Keyboard.IKeyboardContext;
using IKeyboardContextNew = torneTec.Common.FrameComponent.IKeyboardContext;

namespace torneTec.Visualization.Layouter
{
    internal class LayouterKeyboardContext : IKeyboardContextNew, IKeyboardContextOld, IProvideLocalKeyboardContext
    {
        #region IKeyboardContextOld
        void IKeyboardContextOld.GetContextID(out string contextString)
        {
            Context.GetContextID(out contextString);
        }

        void IKeyboardContextOld.GetParent(out IKeyboardContextOld parentContext)
        {
            Context.GetParent(out parentContext);
        }

        void IKeyboardContextOld.SetContextID(string contextString)
        {
            Context.SetContextID(contextString);
        }

        void IKeyboardContextOld.SetParent(IKeyboardContextOld parentContext)
        {
            Context.SetParent(parentContext);
        }
        #endregion

        IKeyboardContextNew IKeyboardContextNew.CreateChild(string name)
        {
            return null;
        }

        /// <summary>
        /// The inner context is created once per instance and exposed so it can be used directly.
        /// </summary>
        public IKeyboardContextOld Context { get; } = new KeyboardContextImpl("LayouterBase");
    }
}
