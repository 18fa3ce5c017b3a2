/*
 * Result codes that the service's operations return as ints. Success is 0 and the rest count up in
 * declaration order, so InvalidParameters is 9 and reordering the members changes the values
 * clients see.
 */
namespace DSAServiceCore.Models
{
    public enum ErrorCode
    {
        Success = 0,
        SettingsNameIncorrect,
        SettingsNoFlag,
        SettingsFormatWrong,
        SettingSetFailed,
        FolderPathNullOrEmpty,
        FolderOpenFailed,
        IcipDialogUninstalled,
        IcipDialogOpenFailed,
        InvalidParameters
    }
}
