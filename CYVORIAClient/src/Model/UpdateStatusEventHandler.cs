/*
 * Declares the delegate for events carrying a service status update.
 */
using CYVORIA.Contract.Data;

namespace CYVORIAClient.Model
{
  public delegate void UpdateStatusEventHandler(object sender, StatusArg arg);
}
