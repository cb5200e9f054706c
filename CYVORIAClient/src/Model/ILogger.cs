/*
 * Declares a credential-request delegate and a login contract with a remember flag.
 */
namespace CYVORIAClient.Model
{
  public delegate void AskForCreditentialHandler(object sender, System.EventArgs e);

  public interface ILogger
  {
    void Log(string login, string password, bool bRemember);
  }
}
