// Stand-in for torneTec.Common.VariableAccessLib.COMEvents (the COM event interfaces of the XDesk frame's variable
// access library): the events of the variable access manager.
using System.Runtime.InteropServices;

namespace torneTec.Common.VariableAccessLib.COMEvents
{
    /// <summary>
    /// The events of the variable access manager (sinks are advised through its connection point container).
    /// The interface id is explicit: under Mono, Type.GUID is empty for a type without GuidAttribute.
    /// </summary>
    [Guid("59D79A61-FBDB-4A03-9AD6-CF2B38F8E92C")]
    public interface IVaVariableAccessManagerEvents
    {
        /// <summary>A data transmission to the platforms is about to start.</summary>
        void OnDataTransmissionPrepare();

        /// <summary>A data transmission to the platforms finished.</summary>
        void OnDataTransmissionComplete();

        /// <summary>The application left the edit mode.</summary>
        void OnLeaveEditMode();

        /// <summary>The user is to select the instrument that shows a variable.</summary>
        void OnShowSelectTargetInstrument();
    }
}
