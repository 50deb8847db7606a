/*
 * Wraps the DSoft message bus and the App Center crash and analytics calls behind static entry
 * points that swallow most failures. MessageBus.Default lazily builds one wrapper. If the DSoft
 * default cannot be obtained, the wrapper holds no bus and every call on it does nothing, until a
 * later Default access tries again. Insightful saves the last reported text in TroubleshootData
 * before sending errors and events. It also hands out a timing handle that does nothing.
 */
using DSoft.Messaging;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.Linq;
using Newtonsoft.Json;

namespace galbevan.mobile3.shared
{
    public class MessageBus
    {
        static MessageBus mDefault = null;
        static DSoft.Messaging.MessageBus mInstance = null;
        /// <summary>
        /// Double-checked under defaultLock: the first access creates the wrapper, falling back to
        /// a null bus if DSoft throws; later accesses that find a wrapper but no bus try again to
        /// fetch the DSoft default.
        /// </summary>
        public static MessageBus Default
        {
            get
            {
                if (mDefault == null || mInstance == null)
                {
                    lock (defaultLock)
                    {
                        if (mDefault == null)
                        {
                            try
                            {
                                mDefault = new MessageBus(DSoft.Messaging.MessageBus.Default);
                            }
                            catch
                            {
                                mDefault = new MessageBus(null);
                            }
                        }
                        else if (mInstance == null)
                        {
                            try
                            {
                                mInstance = DSoft.Messaging.MessageBus.Default;
                            }
                            catch
                            {
                                mInstance = null;
                            }
                        }
                    }
                }

                return mDefault;
            }
        }
        /// <summary>
        /// Writes the shared static bus field, so the wrapper has no per-instance state.
        /// </summary>
        MessageBus(DSoft.Messaging.MessageBus bus)
        {
            mInstance = bus;
        }
        public void Clear(string eventID)
        {
            if (mInstance == null)
                return;
            try
            {
                mInstance.Clear(eventID);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
        public void Post(string eventId, object sender, object[] data)
        {
            if (mInstance == null)
                return;
            try
            {
                mInstance.Post(eventId, sender, data);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
        public void Post(string eventId)
        {
            Post(eventId, null, null);
        }
        /// <summary>
        /// Unlike Clear and Post, failures during registration are not caught and reach the caller.
        /// </summary>
        public void Register(DSoft.Messaging.MessageBusEventHandler eventHandler)
        {
            if (mInstance == null)
                return;
            mInstance.Register(eventHandler);
        }

        /// <summary>
        /// Static field initializers run before Default is first read, so the lock exists even
        /// though it is declared last.
        /// </summary>
        static object defaultLock = new object();


    }

    public class DummyTrackTimeHandle : ITrackHandle, IDisposable
    {
        public void Start()
        {
        }

        public void Stop()
        {
        }
        public IDictionary<string, string> Data
        {
            // A new empty dictionary on each read, so additions are not kept.
            get { return new Dictionary<string, string>(); }
        }
        public void Dispose()
        {
        }
    }
    public static class Insightful
    {
        public static ITrackHandle TrackTime(string login)
        {
            return new DummyTrackTimeHandle();
        }
        /// <summary>
        /// Returns the given map, or a new empty one for null; an existing EnvironmentStackTrace
        /// entry is tracked as MissedAddFullTrace.
        /// </summary>
        static System.Collections.IDictionary AddFullTrace(System.Collections.IDictionary extraData = null)
        {
            if (extraData == null)
                extraData = new Dictionary<string, string>();
            if (extraData.Contains("EnvironmentStackTrace"))
                Insightful.Track("MissedAddFullTrace");
            return extraData;
        }

        static void printExtraData(IDictionary<string, string> extraData)
        {
        }
        /// <summary>
        /// Saves the exception text for troubleshooting, then sends it with the extra data to App
        /// Center Crashes. Any failure is swallowed, so nothing is sent. That includes the failure
        /// a null exception causes when ToString is called on it.
        /// </summary>
        public static void Report(System.Exception exception, Dictionary<string, string> extraData)
        {
            try
            {
                TroubleshootData.LastReport = exception.ToString();
                if (extraData != null)
                    printExtraData(extraData);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, extraData);
            }
            catch
            {
                // No catch, if this crashed then the phone is tapout 
            }
        }
        public static void Report(System.Exception exception = null)
        {
            Report(exception, null);
        }
        /// <summary>
        /// Only the identifier reaches App Center Analytics; the extra data goes no further than
        /// printExtraData.
        /// </summary>
        public static void Track(string trackIdentifier, IDictionary<string, string> extraData)
        {
            try
            {
                TroubleshootData.LastReport = trackIdentifier;
                if (extraData != null)
                    printExtraData(extraData);
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackIdentifier, null);
            }
            catch
            {
                // No catch, if this crashed then the phone is tapout 
            }
        }
        public static void Track(string trackIdentifier)
        {
            Track(trackIdentifier, null);
        }
    }
}
