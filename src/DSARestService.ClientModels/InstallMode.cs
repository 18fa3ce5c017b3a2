/*
 * Chooses whether a package runs with its install or its silent arguments.
 */
namespace DSARestService.ClientModels
{
    public enum InstallMode
    {
        Install,
        Silent
    }
}
