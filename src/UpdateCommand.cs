/*
 * Declares delegate types for running and updating commands with an object parameter list, reading
 * a checked state and creating frame commands by id.
 */
using torneTec.Common.FrameComponent;

namespace torneTec.Visualization.Layouter
{
    internal delegate bool CommandDelegate(List<object> paramList);
    internal delegate bool UpdateCommandDelegate(List<object> paramList);
    internal delegate bool GetCheckedDelegate();
    internal delegate IFrameCommand CommandCreateDelegate(string id);
}
