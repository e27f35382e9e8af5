/*
 * Sends error reports to Raygun through one lazily created client shared by every caller.
 * SendRaygunError gathers tags, user identity and environment details around an exception before
 * sending it. Each gathering step has its own try block, so a failure drops only that piece of
 * data, and a failed send is logged rather than thrown.
 */
using Mindscape.Raygun4Net;
using System;
using Utilizr;
using AviraLib;
using Utilizr.Logging;
using CyleRia.User;
using Utilizr.Hardware;
using Utilizr.Windows;
using System.Threading;
using Utilizr.Info;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ho;
using System.Diagnostics;
using Branding.Desktop;
using System.Linq;

namespace Engine.Win
{
    public static class RaygunHelper
    {
        private static object RAYGUN_LOCK = new();
        private static RaygunClient _raygunClient;
        public static RaygunClient RaygunClient
        {
            get
            {
                // The lock covers both the null check and the creation, so threads that race here
                // still end up with a single client.
                lock (RAYGUN_LOCK)
                {
                    if (_raygunClient == null)
                    {
                        InitRaygunClient();
                    }
                    return _raygunClient;
                }
            }
        }

        private static void InitRaygunClient()
        {
            _raygunClient = new RaygunClient(Strings.RAYGUN_APIKEY);
            _raygunClient.ApplicationVersion = SSApp.VERSION_STRING + Strings.RAYGUN_CLIENT;
            // DriverInstallationException reports are grouped by their error code, so failures
            // with the same code share one group. Setting null leaves Raygun's default grouping
            // for every other exception.
            _raygunClient.CustomGroupingKey += (object s, RaygunCustomGroupingKeyEventArgs e) =>
            {
                if (e.Exception is DriverInstallationException ex)
                {
                    e.CustomGroupingKey = string.Format(Strings.RAYGUN_HELPER_GROUPING, Strings.RAYGUN_HELPER_INSTALLATIONEXCEPTION, ex.ErrorCode);
                }
                else
                {
                    e.CustomGroupingKey = null;
                }
            };
        }

        public static void SendRaygunError(Exception e, string executableName, Dictionary<string, object> extraData = null, List<string> tags = null)
        {
            // A copy is taken so that the keys added below do not change the caller's dictionary;
            // if copying fails, an empty dictionary is used.
            Dictionary<string, object> raygunExtraData = new Dictionary<string, object>();
            try
            {
                if (extraData != null)
                {
                    raygunExtraData = new Dictionary<string, object>(extraData);
                }
            }
            catch (Exception)
            {
            }

            if (tags == null)
            {
                tags = new List<string>();
            }
            try
            {
                // The caller's list is extended in place with the names of detected antivirus
                // products; when no list was given, a new one is made first.
                tags.AddRange(ConflictingAntivirusCheck.GetInstalledKnownAvList().Select(i => i.ToString()));
            }
            catch (Exception)
            {
            }

            //add user data
            try
            {
                // The user is marked anonymous when no email is stored, and the hardware-derived
                // ID gives a stable UUID across reports.
                RaygunClient.UserInfo = new RaygunIdentifierMessage(Loadable<Details>.Instance.EmailAddress)
                {
                    IsAnonymous = Loadable<Details>.Instance.EmailAddress.IsNullOrEmpty(),
                    FullName = Loadable<Details>.Instance.Name,
                    UUID = UniqueID.GenerateUniqueHardwareID()
                };
            }
            catch (Exception)
            {
            }

            try
            {
                // Indexer assignment overwrites caller entries that use the same keys. All these
                // values share one try block, so an exception keeps the values already set and
                // skips the rest.
                raygunExtraData[Strings.RAYGUN_HELPER_PLAN] = Loadable<Account>.Instance.PlanName;
                raygunExtraData[Strings.RAYGUN_HELPER_PLANEXP] = Loadable<Account>.Instance.PlanExpires;
                raygunExtraData[Strings.RAYGUN_HELPER_OSVER] = Environment.OSVersion.ToString();
                raygunExtraData[Strings.RAYGUN_HELPER_OSVERFOR] = Platform.OSVersionHuman;
                raygunExtraData[Strings.RAYGUN_HELPER_OSARCH] = Platform.Is64BitOS ? Strings.RAYGUN_HELPER_64 : Strings.RAYGUN_HELPER_32;
                raygunExtraData[Strings.RAYGUN_HELPER_CULTURES] = Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
                raygunExtraData[Strings.RAYGUN_HELPER_BRAND] = Loadable<Config>.Instance.BrandName;
                raygunExtraData[Strings.RAYGUN_HELPER_DNFI] = String.Join(Strings.RAYGUN_HELPER_COMMA, Platform.DotNetFrameworksInstalled);
                raygunExtraData[Strings.RAYGUN_HELPER_DNRV] = Environment.Version.ToString();
                raygunExtraData[Strings.RAYGUN_HELPER_DOTNET] = RuntimeInformation.FrameworkDescription;
                raygunExtraData[Strings.RAYGUN_HELPER_ARGS] = String.Join(Environment.NewLine, Environment.GetCommandLineArgs() ?? new string[0]);
                raygunExtraData[Strings.RAYGUN_HELPER_RAYVER] = Strings.PROCESS_NAME;
                raygunExtraData[Strings.RAYGUN_HELPER_DETECTEDAV] = ConflictingAntivirusCheck.GetInstalledKnownAVs();
                try
                {
                    // The elapsed time since the process started, formatted with a custom TimeSpan
                    // format; reading the start time can fail on its own, and such a failure is
                    // ignored.
                    raygunExtraData[Strings.RAYGUN_HELPER_SINCESTART] = (DateTime.Now - Process.GetCurrentProcess().StartTime).ToString(Strings.RAYGUN_HELPER_SINCESTARTFOR);
                }
                catch
                { }
            }
            catch (Exception)
            {
            }

            try
            {
                RaygunClient.Send(e, tags, raygunExtraData);
            }
            catch (Exception ex)
            {
                Log.Exception(Strings.RAYGUN_HELPER, ex, Strings.LINE_INFO_FILE_NAME);
            }
        }
    }
}
