/*
 * Lets the waiting screen's data context receive the animated progress text.
 */
namespace Cyvelix.Presentation
{
    public interface IWaitingScreenViewModel
    {
        string ProgressionText { get; set; }
    }
}
