/*
 * Declares two enumerations: date filter modes and a boot scope of user or computer.
 */
namespace Online.Framework
{
    public enum EDateFilter
    {
        BEFORE = 0,
        AFTER = 1,
        IN_BETWEEN = 2,
        TODAY = 3
    }
    public enum BootScope
    {
        USER = 0,
        COMPUTER = 1
    }
}
