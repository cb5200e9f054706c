/*
 * Declares an internal manager class with no members, state or behaviour.
 */
using JsonModel;
using Cyvelix.Core.Diagnostic;
using System.Runtime.Serialization.Json;

namespace ManagerDAL.Manager
{
    class ConfigClientManager
    {
    }
}
