namespace WpfCClient
{
    /// <summary>
    /// Pour Support de navigation par les touches Suivant et Precedent
    /// </summary>
    public interface ISwitchable
    {
        /// <summary>
        /// Hands over the state when moving with the Next and Previous keys.
        /// </summary>
        void UtilizeState(object state);
    }

    public delegate void SaveSite();
}
