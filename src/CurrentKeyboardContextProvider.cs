/*
 * Finds the keyboard context that should handle input from a sender and makes sure that context's
 * parent chain ends at the base context given at construction. Input processors get their own
 * local context. Instrument senders get the context of the collection's input processor component.
 * Any other sender gets the base context.
 */
using torneTec.Common.Keyboard;

namespace torneTec.Visualization.Layouter
{
    public class CurrentKeyboardContextProvider : ICurrentKeyboardContextProvider
    {
        private readonly IProvideLocalKeyboardContext baseKeyboardContext;
        private readonly IClientComponentCollection2 clientComponentCollection;

        public CurrentKeyboardContextProvider(IClientComponentCollection clientComponentCollection, IProvideLocalKeyboardContext baseKeyboardContext)
        {
            // The `as` cast gives null when the collection lacks the second interface, and a null
            // collection turns off the instrument branch in GetContext.
            this.clientComponentCollection = clientComponentCollection as IClientComponentCollection2;
            this.baseKeyboardContext = baseKeyboardContext;
        }

        public IKeyboardContext GetContext(object sender)
        {
            IKeyboardContext keyboardContext = this.baseKeyboardContext.Context;
            if (sender is IUserInputProcessor)
            {
                IKeyboardContext context = null;
                if (sender is IProvideLocalKeyboardContext provideLocalKeyboardContext)
                    context = provideLocalKeyboardContext.Context;

                // This also runs when the sender offers no local context, but then
                // ConnectKeyboardContext does nothing, because its loop and its final check both
                // need a non-null child.
                this.ConnectKeyboardContext(this.baseKeyboardContext.Context, context);
                keyboardContext = context ?? keyboardContext;
            }
            else if (sender is IInstrumentCore && this.clientComponentCollection != null)
            {
                IProvideLocalKeyboardContext provideLocalKeyboardContext = this.clientComponentCollection.Component<IUserInputProcessor>() as IProvideLocalKeyboardContext;
                if (provideLocalKeyboardContext != null)
                {
                    keyboardContext = provideLocalKeyboardContext.Context;
                    var baseContext = keyboardContext;
                    var startContext = keyboardContext;
                    // This uses the same walk as ConnectKeyboardContext, started from the context
                    // of the collection's input processor.
                    while (baseContext != null && baseContext != this.baseKeyboardContext.Context)
                    {
                        baseContext.GetParent(out baseContext);
                        if (baseContext != null)
                            startContext = baseContext;
                    }

                    if (startContext != null && startContext != this.baseKeyboardContext.Context)
                        startContext.SetParent(this.baseKeyboardContext.Context);
                }
            }

            return keyboardContext;
        }

        /// <summary>
        /// Walks up from child until it reaches parent or a context with no parent, then attaches
        /// that topmost context to parent. Example: for a chain C to P where P has no parent,
        /// context ends as P, so P.SetParent(parent) runs. A chain that already reaches parent
        /// stops with context equal to parent, and nothing changes.
        /// </summary>
        private void ConnectKeyboardContext(IKeyboardContext parent, IKeyboardContext child)
        {
            IKeyboardContext context = child;
            IKeyboardContext current = child;
            while (current != null && current != parent)
            {
                current.GetParent(out current);
                if (current != null)
                    context = current;
            }
            if (context != null && context != parent)
                context.SetParent(parent);
        }
    }
}
