// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace ho
{
    /// <summary>
    /// Every member's value equals its own name through nameof, so renaming a member changes the
    /// string callers receive.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Values follow member names exactly, including spelling and case.
        /// </summary>
        public const string ENGINE_BACKSLASHDOT = nameof(ENGINE_BACKSLASHDOT);
        public const string EXPLORER_PROCESS_NAME = nameof(EXPLORER_PROCESS_NAME);
        public const string FAILED_TO = nameof(FAILED_TO);
        public const string FRESS_STRING_SEARCH = nameof(FRESS_STRING_SEARCH);
        public const string INIT_ENGINE_WINDOWS_SERVICE = nameof(INIT_ENGINE_WINDOWS_SERVICE);
        public const string INSTALL_OPTIONS = nameof(INSTALL_OPTIONS);
        public const string LINE_INFO_FILE_NAME = nameof(LINE_INFO_FILE_NAME);
        public const string LOCK_FILE_SETUP = nameof(LOCK_FILE_SETUP);
        public const string PATH_TO_ME = nameof(PATH_TO_ME);
        public const string PERMISSIONS_HELPER = nameof(PERMISSIONS_HELPER);
        public const string PROCESS_NAME = nameof(PROCESS_NAME);
        public const string RAYGUN_APIKEY = nameof(RAYGUN_APIKEY);
        public const string RAYGUN_CLIENT = nameof(RAYGUN_CLIENT);
        public const string RAYGUN_HELPER = nameof(RAYGUN_HELPER);
        public const string RAYGUN_HELPER_32 = nameof(RAYGUN_HELPER_32);
        public const string RAYGUN_HELPER_64 = nameof(RAYGUN_HELPER_64);
        public const string RAYGUN_HELPER_ARGS = nameof(RAYGUN_HELPER_ARGS);
        public const string RAYGUN_HELPER_BRAND = nameof(RAYGUN_HELPER_BRAND);
        public const string RAYGUN_HELPER_COMMA = nameof(RAYGUN_HELPER_COMMA);
        public const string RAYGUN_HELPER_CULTURES = nameof(RAYGUN_HELPER_CULTURES);
        public const string RAYGUN_HELPER_DETECTEDAV = nameof(RAYGUN_HELPER_DETECTEDAV);
        public const string RAYGUN_HELPER_DNFI = nameof(RAYGUN_HELPER_DNFI);
        public const string RAYGUN_HELPER_DNRV = nameof(RAYGUN_HELPER_DNRV);
        public const string RAYGUN_HELPER_DOTNET = nameof(RAYGUN_HELPER_DOTNET);
        public const string RAYGUN_HELPER_GROUPING = nameof(RAYGUN_HELPER_GROUPING);
        public const string RAYGUN_HELPER_INSTALLATIONEXCEPTION = nameof(RAYGUN_HELPER_INSTALLATIONEXCEPTION);
        public const string RAYGUN_HELPER_OSARCH = nameof(RAYGUN_HELPER_OSARCH);
        public const string RAYGUN_HELPER_OSVER = nameof(RAYGUN_HELPER_OSVER);
        public const string RAYGUN_HELPER_OSVERFOR = nameof(RAYGUN_HELPER_OSVERFOR);
        public const string RAYGUN_HELPER_PLAN = nameof(RAYGUN_HELPER_PLAN);
        public const string RAYGUN_HELPER_PLANEXP = nameof(RAYGUN_HELPER_PLANEXP);
        public const string RAYGUN_HELPER_RAYVER = nameof(RAYGUN_HELPER_RAYVER);
        public const string RAYGUN_HELPER_SINCESTART = nameof(RAYGUN_HELPER_SINCESTART);
        public const string RAYGUN_HELPER_SINCESTARTFOR = nameof(RAYGUN_HELPER_SINCESTARTFOR);
        public const string REBOOT_QUEUED = nameof(REBOOT_QUEUED);
        public const string REBOOT_UTIL = nameof(REBOOT_UTIL);
        public const string RESULT_CHECK_SHIELD_EXIT_CODE = nameof(RESULT_CHECK_SHIELD_EXIT_CODE);
        public const string SERVICE_LAUNCH_ARGHIDELAUNCH = nameof(SERVICE_LAUNCH_ARGHIDELAUNCH);
        public const string SERVICE_LAUNCH_ARGPOSTUPDATE = nameof(SERVICE_LAUNCH_ARGPOSTUPDATE);
        public const string SERVICE_LAUNCH_ARGSTARTUP = nameof(SERVICE_LAUNCH_ARGSTARTUP);
        public const string SERVICE_LAUNCH_CHECKADRUNNING = nameof(SERVICE_LAUNCH_CHECKADRUNNING);
        public const string SERVICE_LAUNCH_CHECKADRUNNINGPROCEXIST = nameof(SERVICE_LAUNCH_CHECKADRUNNINGPROCEXIST);
        public const string SERVICE_LAUNCH_CHECKWINDOWEFFECT = nameof(SERVICE_LAUNCH_CHECKWINDOWEFFECT);
        public const string SERVICE_LAUNCH_EXE = nameof(SERVICE_LAUNCH_EXE);
        public const string SERVICE_LAUNCH_EXENOTYETLAUNCHED = nameof(SERVICE_LAUNCH_EXENOTYETLAUNCHED);
        public const string SERVICE_LAUNCH_FOUNDEXPLORER = nameof(SERVICE_LAUNCH_FOUNDEXPLORER);
        public const string SERVICE_LAUNCH_FOUNDEXPLORERUSER = nameof(SERVICE_LAUNCH_FOUNDEXPLORERUSER);
        public const string SERVICE_LAUNCH_INITIALEXPLORERCHECK = nameof(SERVICE_LAUNCH_INITIALEXPLORERCHECK);
        public const string SERVICE_LAUNCH_ISLAUNCHED = nameof(SERVICE_LAUNCH_ISLAUNCHED);
        public const string SERVICE_LAUNCH_LAUNCHINGWITHCMD = nameof(SERVICE_LAUNCH_LAUNCHINGWITHCMD);
        public const string SERVICE_LAUNCH_QUOTATION = nameof(SERVICE_LAUNCH_QUOTATION);
        public const string SERVICE_LAUNCH_SECONDEXPLORERCHECK = nameof(SERVICE_LAUNCH_SECONDEXPLORERCHECK);
        public const string SERVICE_LAUNCH_SECONDEXPLORERCHECKNOTFOUND = nameof(SERVICE_LAUNCH_SECONDEXPLORERCHECKNOTFOUND);
        public const string SERVICE_LAUNCH_SERVICELAUNCHERR = nameof(SERVICE_LAUNCH_SERVICELAUNCHERR);
        public const string SERVICE_MUTEX_APPUPDATING = nameof(SERVICE_MUTEX_APPUPDATING);
        public const string SERVICE_MUTEX_GLOBALBACKSLASH = nameof(SERVICE_MUTEX_GLOBALBACKSLASH);
        public const string SERVICE_MUTEX_SERVICERUNNING = nameof(SERVICE_MUTEX_SERVICERUNNING);
        public const string SERVICE_MUTEX_TESTERINVALIDATE = nameof(SERVICE_MUTEX_TESTERINVALIDATE);
        public const string SERVICE_MUTEX_WAITING = nameof(SERVICE_MUTEX_WAITING);
        public const string SERVICE_UTIL = nameof(SERVICE_UTIL);
        public const string SERVICE_UTIL_ATION = nameof(SERVICE_UTIL_ATION);
        public const string SERVICE_UTIL_CMD = nameof(SERVICE_UTIL_CMD);
        public const string SERVICE_UTIL_FIRST = nameof(SERVICE_UTIL_FIRST);
        public const string SERVICE_UTIL_FORSTARTUPDELAY = nameof(SERVICE_UTIL_FORSTARTUPDELAY);
        public const string SERVICE_UTIL_FORSYSTRAY = nameof(SERVICE_UTIL_FORSYSTRAY);
        public const string SERVICE_UTIL_NOTEXPLORER = nameof(SERVICE_UTIL_NOTEXPLORER);
        public const string SERVICE_UTIL_RSTART = nameof(SERVICE_UTIL_RSTART);
        public const string SERVICE_UTIL_START = nameof(SERVICE_UTIL_START);
        public const string SERVICE_UTIL_STARTALLINONE = nameof(SERVICE_UTIL_STARTALLINONE);
        public const string SERVICE_UTIL_STARTEXIT = nameof(SERVICE_UTIL_STARTEXIT);
        public const string SERVICE_UTIL_STOP = nameof(SERVICE_UTIL_STOP);
        public const string SERVICE_UTIL_WKILLALLINONE = nameof(SERVICE_UTIL_WKILLALLINONE);
        public const string SERVICE_UTIL_WRUN = nameof(SERVICE_UTIL_WRUN);
        public const string SERVICE_UTIL_WSTART = nameof(SERVICE_UTIL_WSTART);
        public const string TRIAL_SOURCE_CHECK_ERROR = nameof(TRIAL_SOURCE_CHECK_ERROR);
    }
}
