// Stand-in for torneTec.ControlDesk.Infrastructure.ApplicationMessaging.Commands (the host's application messaging):
// commands that components send to the host's services; the frame stand-in implements the dispatcher.
namespace torneTec.ControlDesk.Infrastructure.ApplicationMessaging.Commands
{
    /// <summary>
    /// A command sent through the <see cref="IApplicationCommandDispatcher"/>.
    /// </summary>
    public interface IApplicationCommand
    {
    }

    /// <summary>
    /// Hands commands to the host service that handles them.
    /// </summary>
    public interface IApplicationCommandDispatcher
    {
        /// <summary>Hands the command to the service that handles it.</summary>
        void Dispatch(IApplicationCommand command);
    }
}
