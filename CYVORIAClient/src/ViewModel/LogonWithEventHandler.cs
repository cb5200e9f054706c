/*
 * Declares delegates for targeted log-on events and plain login events.
 */
namespace CYVORIAClient.ViewModel
{
  public delegate void LogOnWithEventHandler(object sender, LogOnWithEventArgs e);

  public delegate void LoginEventHandler(object sender, LogEventArgs e);
}
