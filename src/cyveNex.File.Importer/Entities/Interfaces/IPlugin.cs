/*
 * Base plugin contract: a name and string key/value configuration, both settable.
 */
using System.Collections.Generic;

namespace cyveNex.Entities.Interfaces
{
    public interface IPlugin
    {
        string Name { get; set; }

        Dictionary<string, string> Configs { get; set; }
    }
}
