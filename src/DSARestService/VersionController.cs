/*
 * Holds the fixed set of API versions the service accepts and answers whether a requested version
 * is one of them.
 */
using System;
using System.Collections.Generic;

namespace DSARestService
{
    public class VersionController
    {
        private readonly List<Version> _supportedVersions = new List<Version>
        {
            new Version("1.0"),
            new Version("1.1")
        };

        public bool ValidVersion(Version version)
        {
            // Uses Version equality, so every component must match: "1.0" matches, but "1.0.0"
            // does not, because its build number is 0 rather than undefined.
            return _supportedVersions.Contains(version);
        }
    }
}
