// Stand-in for torneTec.Visualization.UIAutomation (the instrument library's UI Automation support):
// the base of the UI Automation providers that expose visualization objects to test and accessibility tools.
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace torneTec.Visualization.UIAutomation
{
    /// <summary>
    /// Base of a UI Automation provider for a visualization object: answers the common properties from
    /// <see cref="Name"/>, <see cref="Description"/> and <see cref="ItemStatus"/>; derived classes give the bounds
    /// and the fragment root.
    /// </summary>
    public abstract class BaseProvider : IRawElementProviderSimple, IRawElementProviderFragment
    {
        /// <summary>
        /// Gets the bounding rectangle of the element in screen coordinates.
        /// </summary>
        public abstract Rect BoundingRectangle { get; }

        /// <summary>
        /// Gets the root of the fragment this element belongs to.
        /// </summary>
        public abstract IRawElementProviderFragmentRoot FragmentRoot { get; }

        /// <summary>
        /// Gets a description of the element (its help text).
        /// </summary>
        public virtual string Description
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the provider of the window hosting the element; none by default.
        /// </summary>
        public virtual IRawElementProviderSimple HostRawElementProvider
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a text describing the state of the element.
        /// </summary>
        public virtual string ItemStatus
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        public virtual string Name
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the kind of provider: this one runs in the process of the element.
        /// </summary>
        public virtual ProviderOptions ProviderOptions
        {
            get { return ProviderOptions.ServerSideProvider; }
        }

        /// <summary>
        /// Gets the UI Automation control type of the element.
        /// </summary>
        protected virtual ControlType ControlType
        {
            get { return ControlType.Pane; }
        }

        /// <summary>
        /// Returns the providers of embedded fragment roots; the base has none.
        /// </summary>
        public virtual IRawElementProviderSimple[] GetEmbeddedFragmentRoots()
        {
            return null;
        }

        /// <summary>
        /// Returns no control pattern provider; derived classes that support a pattern return it.
        /// </summary>
        public virtual object GetPatternProvider(int patternId)
        {
            return null;
        }

        /// <summary>
        /// Returns the value of a UI Automation property of the element.
        /// </summary>
        public virtual object GetPropertyValue(int propertyId)
        {
            if (propertyId == AutomationElementIdentifiers.NameProperty.Id)
            {
                return Name;
            }
            if (propertyId == AutomationElementIdentifiers.HelpTextProperty.Id)
            {
                return Description;
            }
            if (propertyId == AutomationElementIdentifiers.ItemStatusProperty.Id)
            {
                return ItemStatus;
            }
            if (propertyId == AutomationElementIdentifiers.ControlTypeProperty.Id)
            {
                return ControlType.Id;
            }
            if (propertyId == AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id)
            {
                return true;
            }
            return null;
        }

        /// <summary>
        /// Returns the runtime id of the element, unique while the element lives.
        /// </summary>
        public virtual int[] GetRuntimeId()
        {
            return new[] { AutomationInteropProvider.AppendRuntimeId, GetHashCode() };
        }

        /// <summary>
        /// Returns the neighbouring element in the given direction; the base has no neighbours.
        /// </summary>
        public virtual IRawElementProviderFragment Navigate(NavigateDirection direction)
        {
            return null;
        }

        /// <summary>
        /// Gives the element the keyboard focus; the base does nothing.
        /// </summary>
        public virtual void SetFocus()
        {
        }
    }
}
