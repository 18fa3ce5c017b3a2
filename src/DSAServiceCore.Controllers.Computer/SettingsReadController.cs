/*
 * Builds the common settings reader on the registry settings, so callers construct it with no
 * arguments.
 */
using Intel.DSA.CommonCore.Controllers.Computer;

namespace DSAServiceCore.Controllers.Computer
{
    public class SettingsReadController : CachedSettingsController
    {
        public SettingsReadController() : base(new SettingsController())
        {
        }
    }
}
