// Stand-in for the client framework's logger interface (Torritix.Client.Framework.Common), which
// can't be had here: only the members this library calls.
namespace Torritix.Client.Framework.Common
{
    public interface ILog
    {
        void Trace(string message);
        void Info(string message);
        void Error(string message);
    }
}
