/*
 * Holds a named setting, its raw and translated values, and nested child settings.
 */
using System.Collections.Generic;

namespace DSARestService
{
    public class ClientSetting
    {
        public string Name;
        public string Value;
        public string TranslatedValue;
        public List<ClientSetting> Values;

    }
}
