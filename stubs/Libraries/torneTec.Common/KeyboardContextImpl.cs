// Stand-in for torneTec.Common (the XDesk frame's common library): the plain keyboard context.
using torneTec.Common.Keyboard;

namespace torneTec.Common
{
    /// <summary>
    /// A keyboard context that keeps its id and its parent.
    /// </summary>
    public class KeyboardContextImpl : IKeyboardContext
    {
        private string contextId;
        private IKeyboardContext parent;

        /// <summary>
        /// Initializes a new context with the given id.
        /// </summary>
        public KeyboardContextImpl(string contextId)
        {
            this.contextId = contextId;
        }

        public void GetContextID(out string contextString)
        {
            contextString = contextId;
        }

        public void SetContextID(string contextString)
        {
            contextId = contextString;
        }

        public void GetParent(out IKeyboardContext parentContext)
        {
            parentContext = parent;
        }

        public void SetParent(IKeyboardContext parentContext)
        {
            // a context is never its own parent: the chain of parents must end
            if (!ReferenceEquals(parentContext, this))
            {
                parent = parentContext;
            }
        }

        public override string ToString() => contextId;
    }
}
