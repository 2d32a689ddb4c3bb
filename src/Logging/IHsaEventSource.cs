namespace Ixvevo.Bridge.Logging
{
    /// <summary>
    /// Logger that the client writes its messages to, at three levels
    /// </summary>
    public interface IHsaEventSource
    {
        void Warn(string message);
        void Info(string message);
        void Error(string message);
    }
}
