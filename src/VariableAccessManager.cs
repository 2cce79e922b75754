/*
 * Wraps a process-wide variable access manager object taken from configuration and ties its
 * lifetime to the layouter component's Connect and Disconnect calls. The single instance takes the
 * object once, when constructed. Connect initializes it with the frame application and product
 * name, looks up the COM connection point for the manager's event interface, and registers this
 * instance as the event sink. Disconnect withdraws the sink, destroys the manager and drops the
 * reference. The connection point and the advise cookie are state shared by Advise and Unadvise,
 * which must stay paired.
 */
using Dsp.Vis.CtoCSharp.Conversion;
using torneTec.Common.VariableAccessLib;
using torneTec.Common.VariableAccessLib.COMEvents;
using torneTec.Visualization.Common.Elements;
using System.Runtime.InteropServices.ComTypes;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Wrapper for the torneTec Common Variable Access.
    /// </summary>
    internal sealed class VariableAccessManager : LayouterComponentBase, IVaVariableAccessManagerEvents, IConnectionConverter
    {

        #region Properties
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static VariableAccessManager Instance { get; } = new VariableAccessManager();

        /// <summary>
        /// Provide variable access manager interface.
        /// </summary>
        public IVaVariableAccessManager AccessManagerInterface
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets whether EngineeringUipCommonConnection can be converted to a UipCommonDesktopConnection.
        /// </summary>
        public bool IsConnectionConversionPossible
        {
            get
            {
                // Asks the configuration object directly, not AccessManagerInterface; when that
                // object does not implement IConnectionConverter the answer is false.
                var vamConverter = Configuration.Instance.VariableAccessManager as IConnectionConverter;
                return (vamConverter != null) && vamConverter.IsConnectionConversionPossible;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Clears the variables.
        /// </summary>
        public void Clear()
        {
            // Does nothing when the manager was never obtained or Disconnect has already released
            // it.
            AccessManagerInterface?.Clear();
        }

        #endregion

        #region Component Interface

        /// <summary>
        /// Connects to the Common Variable Access.
        /// </summary>
        public override void Connect()
        {
            // Connect is skipped, leaving connected false, when no manager exists or no frame
            // application service is registered; Disconnect then has nothing to undo.
            if (AccessManagerInterface != null)
            {
                var application = torneTec.Visualization.ServiceProvider.Instance.GetService<torneTec.Common.FrameComponent.IApplication>();
                if (application != null)
                {
                    AccessManagerInterface.Initialize(application, XDeskFrameAccess.Instance.EnvironmentAccessor.ProductName, "Eng");
                    var connPointContainer = AccessManagerInterface as IConnectionPointContainer;
                    if (connPointContainer != null)
                    {
                        // Withdraws any sink left from an earlier Connect before the connection
                        // point is replaced, so a still-registered cookie is not lost.
                        Unadvise();
                        connectionPoint = null;
                        var guid = typeof(IVaVariableAccessManagerEvents).GUID;
                        // The lookup uses the GUID of the event interface this class implements,
                        // so the returned point delivers exactly those callbacks.
                        connPointContainer.FindConnectionPoint(ref guid, out connectionPoint);
                        Advise();
                        connected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Disconnects from the Common Variable Access.
        /// </summary>
        public override void Disconnect()
        {
            // Guarded by connected, so a second call, or a call before a successful Connect, has
            // no effect. AccessManagerInterface is set only in the constructor, so a destroyed
            // manager is not recreated and later Connect calls do nothing.
            if (connected)
            {
                Unadvise();
                connectionPoint = null;
                if (AccessManagerInterface != null)
                {
                    AccessManagerInterface.Destroy();
                    AccessManagerInterface = null;
                }
                connected = false;
            }
        }
        #endregion

        #region IVaVariableAccessManagerEvents

        /// <summary>
        /// These four callbacks arrive once Advise has registered this instance; none of them
        /// changes any state here.
        /// </summary>
        void IVaVariableAccessManagerEvents.OnDataTransmissionComplete()
        {
            // no operation
        }

        void IVaVariableAccessManagerEvents.OnDataTransmissionPrepare()
        {
            // no operation
        }

        void IVaVariableAccessManagerEvents.OnLeaveEditMode()
        {
            // no operation
        }

        void IVaVariableAccessManagerEvents.OnShowSelectTargetInstrument()
        {
            // no operation
        }
        #endregion

        #region Private Methods
        // Event forwarding.

        private void Advise()
        {
            // Calling Unadvise first keeps at most one registration on the connection point; when
            // connectionPoint is null, cookie is left as it was.
            Unadvise();
            connectionPoint?.Advise(this, out cookie);
        }

        private void Unadvise()
        {
            // A cookie of 0 means no registration is held; it is reset after unregistering, so a
            // repeated call does nothing.
            if (connectionPoint != null && cookie != 0)
            {
                connectionPoint.Unadvise(cookie);
                cookie = 0;
            }
        }
        #endregion
        #region Private Fields
        // Connection to torneTec Common variable access.
        private bool connected = false;
        // Event coupling point.        
        IConnectionPoint connectionPoint;
        // Store event coupling cookie for unadvise of incoming COM events.
        private int cookie;
        #endregion

        #region Constructors
        private VariableAccessManager()
        {
            // The cast throws if the configured object does not implement
            // IVaVariableAccessManager; a null configuration value leaves the property null, and
            // Connect then does nothing.
            AccessManagerInterface = (IVaVariableAccessManager)Configuration.Instance.VariableAccessManager;
        }

        #endregion
    }
}
