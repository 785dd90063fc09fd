/*
 * Platform crash-reporting contract with CrashReportingInit and CrashReportingMisc calls and
 * ForceCrash.
 */
namespace DranoZo.DependencyServices
{
    public interface ICrashReporting
    {
        bool CrashReportingInit();
        bool CrashReportingMisc();

        void ForceCrash();

    }
}
