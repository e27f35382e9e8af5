using System;
using System.Collections.Generic;
using Mindscape.Raygun4Net;
using CyleRia;
using CyleRia.Events;
using CyleRia.Updating;
using CyleRia.User;
using CyleRia.Windows;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Info;
using CyleRia.Ipc;
using CyleRia.ServiceTools;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Engine.Win
{
    /// <summary>
    /// Static class for sending user analytics and crash data to AppCenter.
    /// </summary>
    public static class AppCenterHelper
    {
        static bool _initialised;

        /// <summary>
        /// Single point where we actually send data to the backend
        /// </summary>
        /// <param name="key"></param>
        /// <param name="props"></param>
        static void Send(string key, Dictionary<string, string> props)
        {
            if (!_initialised)
                return;
            Analytics.TrackEvent(key, GenerateProps(props));
        }

        /// <summary>
        /// Add default properties to the request, useful for crash diagnostics
        /// </summary>
        /// <param name="customProps"></param>
        /// <returns></returns>
        static Dictionary<string, string> GenerateProps(Dictionary<string, string> customProps)
        {
            // The caller's dictionary is filled in place, so its AccountType, IsExpired and
            // Language keys are overwritten and it keeps them afterwards.
            var dict = customProps;
            if (dict == null)
                dict = new Dictionary<string, string>();

            // Paid takes priority; any account that is neither paid nor a free scan trial is
            // reported as Trial.
            dict[Constants.AccountType] =
                Account.Instance.IsPaid ? Constants.Paid :
                (Account.Instance.IsFreeScanTrial ? Constants.Free : Constants.Trial);

            // Expired if either a paid or an evaluation account has lapsed.
            dict[Constants.IsExpired] =
                (Account.Instance.IsExpiredPaidUser || Account.Instance.IsExpiredEvaluation) ?
                Constants.Expired : Constants.NotExpired;

            dict[Constants.Language] = GetText.L.CurrentLanguage;

            return dict;
        }

        /// <summary>
        /// This function applies a filter so that you can choose to send analytics about specific account types
        /// </summary>
        /// <param name="name"></param>
        /// <param name="propKey"></param>
        /// <param name="propVal"></param>
        /// <param name="filter"></param>
        /// <param name="autoPrefix"></param>
        public static void TrackEvent(string name, string propKey, string propVal, AccountTypeFilter filter = AccountTypeFilter.ANY, bool autoPrefix = true)
        {
            // Wraps a single key/value pair in a dictionary; autoPrefix is passed on but the shown
            // code never reads it.
            TrackEvent(name, new Dictionary<string, string> { { propKey, propVal } }, filter, autoPrefix);
        }

        public static void TrackEvent(string name, Dictionary<string, string> properties = null,
            AccountTypeFilter filter = AccountTypeFilter.ANY, bool autoPrefix = true)
        {
            // Failures are logged and swallowed so telemetry never throws into the caller.
            try
            {
                if (!FilterMatch(filter))
                    return;
                Send(name, properties);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// These methods allow the app to send events, but only once per install of the app (effectively)
        /// This is useful for things like first-run telemetry
        /// </summary>
        public static void TrackOneTimeEvent(string name, Dictionary<string, string> properties = null,
            AccountTypeFilter filter = AccountTypeFilter.ANY, bool autoPrefix = true)
        {
            try
            {
                if (!FilterMatch(filter))
                    return;

                // The check and the later mark are separate locked calls, so two threads sending
                // the same name at once can both pass here and send it twice.
                if (AnalyticsState.Instance.IsOneTimeAnalyticComplete(name))
                    return;

                // Marked done only after Send returns; if Send throws, the name stays unmarked and
                // the event is tried again next time.
                Send(name, properties);
                AnalyticsState.Instance.SetOneTimeAnalyticDone(name);
                // Saved right away so the record holds across restarts; the returned task is not
                // awaited.
                AnalyticsState.SaveInstanceAsync();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Pass an error to our crash analytics reporting provider
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="props"></param>
        /// <param name="errorAttachment"></param>
        public static void TrackError(Exception ex, Dictionary<string, string> props = null, string errorAttachment = null)
        {
            if (!_initialised)
                return;
            try
            {
                var dict = GenerateProps(props);

                // The attachment is sent only when there is text, under a fixed file name.
                if (StringEx.IsNullOrEmpty(errorAttachment))
                    Crashes.TrackError(ex, dict);
                else
                    Crashes.TrackError(ex, dict, ErrorAttachmentLog.AttachmentWithText(errorAttachment, "Engine.exe.log"));
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        public static void Initialise()
        {
            try
            {
                AppCenter.Start("YOUR_APPCENTER_APP_SECRET",
                    typeof(Analytics), typeof(Crashes));
                _initialised = true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Decides whether the current account should report an event; unknown filter values send
        /// nothing.
        /// </summary>
        static bool FilterMatch(AccountTypeFilter filter)
        {
            switch (filter)
            {
                case AccountTypeFilter.PAID:
                    return Account.Instance.IsPaid;
                case AccountTypeFilter.FREE:
                    return Account.Instance.IsFreeScanTrial;
                case AccountTypeFilter.TRIAL:
                    return Account.Instance.IsEvaluationTrial;
                case AccountTypeFilter.FREE_OR_TRIAL:
                    return Account.Instance.IsFreeOrEvaluation;
                case AccountTypeFilter.FreeAndPaid:
                    return Account.Instance.IsFreeScanTrial || Account.Instance.IsPaid;
                case AccountTypeFilter.ANY:
                    return true;
                default:
                    return false;
            }
        }
    }
}
