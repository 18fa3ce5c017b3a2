/*
 * Names the report output formats; Html is the only member.
 */
namespace DSAServiceCore.Controllers.Computer
{
    public enum SystemReportOutputType
    {
        Html
    }
}
