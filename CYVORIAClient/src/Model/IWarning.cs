/*
 * Contract for an object that exposes writable warning text.
 */
namespace CYVORIAClient.Model
{
  public interface IWarning
  {
    string Warning { get; set; }
  }
}
