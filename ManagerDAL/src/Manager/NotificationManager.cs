/*
 * Declares NotificationManager, an internal class that has no members.
 */
namespace ManagerDAL.Manager
{
    class NotificationManager
    {
    }
}
