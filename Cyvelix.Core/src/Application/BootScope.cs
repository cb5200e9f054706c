/*
 * Defines a two-value boot scope, USER or COMPUTER.
 */
using Cyvelix.Core.Diagnostic;

namespace Cyvelix.Core.Application
{
    public enum BootScope
    {
        USER,
        COMPUTER
    }
}
