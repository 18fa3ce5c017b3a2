/*
 * Signals that installs were refused because a reboot is pending.
 */
using System;

namespace DSARestService.ClientServices
{
    public class RebootRequiredException : Exception
    {
    }
}
