/*
 * Client-facing settings operations: read all settings in a language, set one setting by name and
 * value, and open a folder, the ICIP app or a folder picker. Each returns an untyped result.
 */
using System.Collections.Generic;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace DSAServiceCore.Interfaces
{
    public interface IClientSettings
    {
        List<object> GetAllSettings(UserLanguage userLanguage);
        object SetSetting(string settingName, string settingValue);
        object OpenFolder();
        object OpenIcip();
        object OpenFolderDialog();
    }
}
