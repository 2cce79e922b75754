using torneTec.Common.Automation.Events;
using torneTec.Visualization.Layouter.Properties;
using System;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Provides automation information of this layout object. Other
    /// layout objects can use this object to create their own information
    /// provider. This is just a help class.
    /// </summary>
    class LayoutAutomationInfoProvider : IAutomationInfoProvider, IEventSourceInformationDynamic, IDisposable
    {
        // public methods

        /// <summary>
        /// The object providing the automation info. This may
        /// be the same as this object or an internal object.
        /// </summary>
        public object AutomationParent
        {
            get
            {
                // Created on first use and then cached. After Dispose this is not recreated, and
                // the getter returns null, as it also does when automation is not supported.
                if (!disposed && Configuration.Instance.AutomationSupported && automationObject == null)
                {
                    automationObject = Configuration.Instance.GetAutomationInterfaceImpl
                      (DocumentKind.LayoutDocument, layoutDocument);
                }
                return automationObject;
            }
        }

        /// <summary>
        /// The object providing the Event Source Information.
        /// This may be the same as this object or an internal object.
        /// </summary>
        public IEventSourceInformation EventParent
        {
            get
            {
                IEventSourceInformation retVal = null;
                // Asked of the configuration on every call, without caching. Null when automation
                // is unsupported or the implementation is not an IEventSourceInformation.
                if (Configuration.Instance.AutomationSupported)
                {
                    retVal = Configuration.Instance.GetAutomationInterfaceImpl
                      (DocumentKind.LayoutDocument, layoutDocument) as IEventSourceInformation;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            // Calling this twice does nothing the second time; the finalizer also calls it. It
            // only drops references, so the ?. calls on callbacks become no-ops afterwards.
            if (!disposed)
            {
                layoutDocument = null;
                automationObject = null;
                callbacks = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Gets the reference string for the passed object.
        /// </summary>
        /// <param name="referenceObject">The object to be referenced. If this
        /// is null, returns a reference to the layout object. If this is an instrument 
        /// or layout variable, returns a reference to this.</param>
        /// <returns>The reference string</returns>
        public string GetPythonReference(object referenceObject)
        {
            // Stays empty for a non-null object that is not an instrument.
            var result = string.Empty;

            if (referenceObject != null)
            {
                if (referenceObject is IInstrumentCore instrument)
                {
                    // The layout title plus the slash-joined path from the top-level instrument,
                    // as built by GetInstrumentPath.
                    result = string.Format(Resources.AUTOMATION_REF_STRING_PYTHON_REF_INSTRUMENT, layoutDocument.Title, GetInstrumentPath(instrument));
                }
            }
            else
            {
                result = string.Format(Resources.AUTOMATION_REF_STRING_PYTHON_REF_LAYOUT, layoutDocument.Title);
            }
            return result;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="currentDoc">The layout document</param>
        public LayoutAutomationInfoProvider(LayoutDocument currentDoc)
        {
            layoutDocument = currentDoc;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~LayoutAutomationInfoProvider()
        {
            this.Dispose();
        }

        /// <inheritdoc />
        void IEventSourceInformationDynamic.OnAncestorChanged()
        {
        }

        /// <inheritdoc />
        void IEventSourceInformationDynamic.OnParentDeleting()
        {
        }

        /// <inheritdoc />
        void IEventSourceInformationDynamic.SetCallbacks(IEventSourceCallbacks eventSourceCallbacks)
        {
            // Stays null until the event source sets it, which is why every use goes through ?.
            callbacks = eventSourceCallbacks;
        }

        // private methods
        private string GetInstrumentPath(IInstrumentCore instrument)
        {
            string result = string.Empty;

            if (instrument != null)
            {
                result = instrument.Name;

                // Prepends ancestors up to the top. For "Gauge" in "Inner" in "Outer" the result
                // is "Outer/Inner/Gauge". A null instrument gives an empty string.
                for (IInstrumentCore parent = instrument.Parent; parent != null; parent = parent.Parent)
                {
                    result = parent.Name + "/" + result;
                }
            }

            return result;
        }

        /// <summary>
        /// Group instruments are walked recursively. Any other item with children notifies only its
        /// direct children. Each item is notified after its children. The hard cast throws if a
        /// child does not implement IEventSourceInformationDynamic; the ?. guards only null.
        /// </summary>
        private void OnAncestorChanged(IEventSourceInformation group)
        {
            foreach (IEventSourceInformation item in group.Children)
            {
                if (item is GroupInstrumentCore)
                {
                    OnAncestorChanged(item);
                }
                else if (item.Children?.Count > 0)
                {
                    foreach (object child in item.Children)
                    {
                        ((IEventSourceInformationDynamic)child)?.OnAncestorChanged();
                    }
                }
                (item as IEventSourceInformationDynamic)?.OnAncestorChanged();
            }
        }

        internal void CloseEventSource()
        {
            callbacks?.EventSourceClosing();
        }

        /// <summary>
        /// This object's callbacks hear of the rename before any instrument is told its ancestor
        /// changed. The cast throws if the container is not an InstrumentManager.
        /// </summary>
        internal void OnEventSourceNameChanged()
        {
            callbacks?.NameChanged();
            var instrumentManager = (InstrumentManager)layoutDocument.InstrumentContainer;
            foreach (IEventSourceInformation toplevelInstrument in instrumentManager.ToplevelInstruments)
            {
                if (toplevelInstrument is GroupInstrumentCore)
                {
                    this.OnAncestorChanged(toplevelInstrument);
                }
                else if (toplevelInstrument.Children?.Count > 0)
                {
                    // Same walk as the private OnAncestorChanged, applied to the top-level
                    // instruments. Children must implement IEventSourceInformationDynamic.
                    foreach (object instrument in toplevelInstrument.Children)
                    {
                        ((IEventSourceInformationDynamic)instrument)?.OnAncestorChanged();
                    }
                }
                (toplevelInstrument as IEventSourceInformationDynamic)?.OnAncestorChanged();
            }
        }

        internal void Register()
        {
            // Does nothing without the notification service. It passes null when AutomationParent
            // is not an IEventSourceInformation.
            ServiceProvider.Instance.GetService<IEventSourceAddedNotification>()?.EventSourceAdded(AutomationParent as IEventSourceInformation);
        }

        internal void RemoveEventSource()
        {
            var eventSourceInformation = AutomationParent as IEventSourceInformation;
            if (eventSourceInformation != null)
            {
                // Every child is told its parent is deleting before the callbacks report the
                // deletion. Each child must implement IEventSourceInformationDynamic or the cast
                // throws.
                foreach (var instrument in eventSourceInformation.Children)
                {
                    ((IEventSourceInformationDynamic)instrument).OnParentDeleting();
                }
            }
            callbacks?.EventSourceDeleting();
        }

        // members
        object automationObject = null;
        LayoutDocument layoutDocument = null;
        IEventSourceCallbacks callbacks;
        bool disposed = false;
    }
}
