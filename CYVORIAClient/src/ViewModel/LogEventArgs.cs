using CYVORIAClient.Model;

namespace CYVORIAClient.ViewModel
{
    /// <summary>
    /// Login Password information pass to <see cref="LoginEventHandler"/> event of <see cref="ILogger"/>
    /// </summary>
    public class LogEventArgs
    {
        /// <summary>
        /// Login name to pass to service login.
        /// </summary>
        public string Login { get; set; }
        /// <summary>
        /// Password value to passn to service login
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Dont forget the <see cref="Login"/> and <see cref="Password"/> info
        /// </summary>
        public bool DontForget { get; set; }
    }
}
