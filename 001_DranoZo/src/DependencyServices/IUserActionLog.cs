/*
 * Platform logging: creates log files, writes user-action and API-execution entries, clears logs,
 * and reads iOS log data.
 */
namespace DranoZo.DependencyServices
{
    public interface IUserActionLog
    {
        bool CreateUserActionLogFiles();
        bool WriteUserActionLog(string strAction);
        bool WriteApiExcutionLog(string strAction);
        bool ClearLogFiles();
        string GetiOSLogFileData(string strPath);
    }
}
