/*
 * Specialises the base Simbox connection: constructor arguments pass straight to the base, and
 * CreateClient supplies a Unity client built on the connection's transmitter and reporter.
 */
namespace Assets.Code
{
    class SimboxConnection : global::Nano.Client.SimboxConnectionBase
    {
        public SimboxConnection(global::Nano.Client.SimboxConnectionInfo info, PridaNix.IReporter reporter, string recordingPath = null)
            : base(info, reporter, recordingPath)
        {
        }

        protected override global::Nano.Client.ClientBase CreateClient()
        {
            return new PridaNix.Core.Unity.Client(ConnectionImplementation.Transmitter, Reporter);
        }
    }
}
