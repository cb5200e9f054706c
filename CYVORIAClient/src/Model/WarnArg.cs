/*
 * Declares a warning event delegate and arguments carrying the text.
 */
using System;

namespace CYVORIAClient.Model
{
  public delegate void WarnHandler(object sender, WarnArg w);
  public class WarnArg : EventArgs
  {
    public string Warning { get; set; }
  }
}
