/*
 * Forwards everything written to System.Diagnostics.Trace into the service's NLog logger at Trace
 * level.
 */
using System.Diagnostics;

namespace cyveNex.File.Importer
{
    internal class ServiceTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            Service.Logger.Trace(message);
        }

        public override void WriteLine(string message)
        {
            Service.Logger.Trace(message);
        }

    }
}
