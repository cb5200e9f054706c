/*
 * Declares the event-handler signature, which receives a sender and LogMessageEventArgs.
 */
namespace Cyvelix.Core.Diagnostic
{
    public delegate void DelegateNewLogMessageHandler(object sender, LogMessageEventArgs e);
}
