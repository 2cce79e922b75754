// Stand-in for torneTec.Test.ControlDesk.Instrumentation (the test interfaces of the XDesk application): the
// interface through which tests drive the generation of layouts.
namespace torneTec.Test.ControlDesk.Instrumentation
{
    /// <summary>
    /// The test interface of the layout generation (the Layouter hands it out as a service; no test member is used).
    /// </summary>
    public interface ILayoutGenerationTestApi
    {
    }
}
