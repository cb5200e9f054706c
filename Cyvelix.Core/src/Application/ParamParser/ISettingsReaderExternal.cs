using System;
using System.Linq;
using System.Threading.Tasks;

using Cyvelix.Core.Extensions;
using Cyvelix.Core.Diagnostic;

namespace Cyvelix.Core.Application.ParamParser
{
    /// <summary>
    /// Implementations load settings from an external source and hand back values converted on
    /// request.
    /// </summary>
    public interface ISettingsReaderExternal
    {
        /// <summary>
        /// Extract settings from any source
        /// </summary>
        /// <param name="inputs"></param>
        /// <returns></returns>
        Task<bool> Extract(string[] inputs);

        /// <summary>
        /// map to a s_param
        /// </summary>
        /// <param name="key"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        object GetValue(string key, Type t);
    }
}
