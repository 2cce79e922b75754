// Stand-in for torneTec.Common.Keyboard (the XDesk frame's keyboard library): keyboard contexts as a chain of
// context ids, and the provider of the current context.
namespace torneTec.Common.Keyboard
{
    /// <summary>
    /// A keyboard context: an id and a parent context.
    /// </summary>
    public interface IKeyboardContext
    {
        void GetContextID(out string contextString);

        void SetContextID(string contextString);

        void GetParent(out IKeyboardContext parentContext);

        void SetParent(IKeyboardContext parentContext);
    }

    /// <summary>
    /// Provides the keyboard context that applies to the given sender.
    /// </summary>
    public interface ICurrentKeyboardContextProvider
    {
        /// <summary>Gets the keyboard context for the given sender.</summary>
        IKeyboardContext GetContext(object sender);
    }
}
