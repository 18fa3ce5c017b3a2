/*
 * An empty abstract base that adds no members to the types deriving from it.
 */
namespace Intel.DSA.CommonCore.Controllers
{
    public abstract class LoggingBaseClass
    {
    }
}
