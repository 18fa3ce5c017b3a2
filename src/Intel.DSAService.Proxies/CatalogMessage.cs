/*
 * Carries one catalog message's id and text, plus its hide state.
 */
using System;

namespace Intel.DSAService.Proxies
{
    public class CatalogMessage
    {
        public string Id;
        public string Text;

        // Set by a scan
        public bool Hidden;
        public DateTime? HiddenUntil;
    }
}
