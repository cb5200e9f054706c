/*
 * Holds the waiting screen's status message, which starts out empty.
 */
namespace Cyvelix.Presentation.Helpers
{
    public class ProgressionInfo
    {
        public string MsgStatus
        {
            get { return _msgStatus; }
            set { _msgStatus = value; }
        }

        string _msgStatus = "";
    }
}
