/*
 * Collects polling and database diagnostics in static fields, and Reportable flattens them into a
 * string dictionary for a troubleshooting report. Lists are created lazily so readers never get
 * null. String properties substitute "EMPTY" for null or empty values, so every text entry shows
 * something. The two error flags are what SharedViews.IndicateError checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace galbevan.mobile3.shared
{
  public static class TroubleshootData
  {
    /// <summary>
    /// IsReportTroubleshoot and IsTroubleshoot are const, so any code testing them is settled when
    /// compiled rather than at run time.
    /// </summary>
    public const bool IsReportTroubleshoot = false;

    public const string IndicateError = "IndicateError";

    public static bool IsPollError;
    public static bool IsDbError;
    public const bool IsTroubleshoot = false;
    public static int LastPollTime;
    /// <summary>
    /// Pre-poll lists hold whole coordinate events and batches of action events, while the
    /// post-poll lists hold only ints.
    /// </summary>
    static List<CoordinateEvent> _prePollCoordinates;
    static List<int> _postPollCoordinates;
    static List<int> _allPostPollCoordinates;
    static List<List<ActionEvent>> _prePollActions;
    static List<int> _postPollActions;
    static List<int> _allPostPollActions;
    static string _pollErrorMessage;
    static string _dbErrorMessage;
    static string _lastRequest;
    static string _lastResponse;
    static string _lastReport;
    static string _lastTrack;

    /// <summary>
    /// Complex values go through JsonConvert, so a null position becomes the text "null" and an
    /// empty list becomes "[]". Plain strings and ToString results go in as they are.
    /// Dictionary.Add throws on a repeated key, so each key may appear once. AppData.LoginVM and
    /// AppData.ScheduleVM are dereferenced, so both must be non-null when this is called.
    /// </summary>
    public static Dictionary<string, string> Reportable()
    {
      var dictionary = new Dictionary<string, string>();
      // Serializing a string wraps it in JSON quotes, unlike the raw string entries below.
      dictionary.Add("Version", JsonConvert.SerializeObject("5.0.10a"));
      dictionary.Add("TimerCounter", PollServerUtility.TimerCounter.ToString());
      dictionary.Add("LastPollTime", LastPollTime.ToString());
      dictionary.Add("CurrentPosition", JsonConvert.SerializeObject(CoordinateUtility.CurrentPosition));
      dictionary.Add("PollErrorMessage", PollErrorMessage);
      dictionary.Add("PrePollCoordinates", JsonConvert.SerializeObject(PrePollCoordinates));
      dictionary.Add("PostPollCoordinates", JsonConvert.SerializeObject(PostPollCoordinates));
      dictionary.Add("AllPostPollCoordinates", JsonConvert.SerializeObject(AllPostPollCoordinates));
      dictionary.Add("PrePollActions", JsonConvert.SerializeObject(PrePollActions));
      dictionary.Add("PostPollActions", JsonConvert.SerializeObject(PostPollActions));
      dictionary.Add("AllPostPollActions", JsonConvert.SerializeObject(AllPostPollActions));
      dictionary.Add("LastRequest", LastRequest);
      dictionary.Add("LastResponse", LastResponse);
      dictionary.Add("LastReport", LastReport);
      dictionary.Add("LastTrack", LastTrack);
      dictionary.Add("AuthToken", AppData.AuthToken);
      dictionary.Add("DeviceId", AppData.DeviceId.ToString());
      dictionary.Add("EmployeeId", AppData.EmployeeId.ToString());
      dictionary.Add("IsConnected", AppData.IsConnected.ToString());
      dictionary.Add("IsFutureSchedule", AppData.IsFutureSchedule.ToString());
      dictionary.Add("LoginObject", JsonConvert.SerializeObject(AppData.LoginVM.LoginObject));
      dictionary.Add("DriverSchedule", JsonConvert.SerializeObject(AppData.ScheduleVM.DriverSchedule));
      dictionary.Add("LoginDriverSchedule", JsonConvert.SerializeObject(AppData.LoginVM.DriverSchedule));
      return dictionary;
    }

    /// <summary>
    /// Each list getter creates an empty list on first access, so assigning null makes the next
    /// read return a fresh empty list.
    /// </summary>
    public static List<CoordinateEvent> PrePollCoordinates { get { if(_prePollCoordinates == null) _prePollCoordinates = new List<CoordinateEvent>(); return _prePollCoordinates; } set { _prePollCoordinates = value; } }
    public static List<int> PostPollCoordinates { get { if(_postPollCoordinates == null) _postPollCoordinates = new List<int>(); return _postPollCoordinates; } set { _postPollCoordinates = value; } }
    public static List<int> AllPostPollCoordinates { get { if(_allPostPollCoordinates == null) _allPostPollCoordinates = new List<int>(); return _allPostPollCoordinates; } set { _allPostPollCoordinates = value; } }
    public static List<List<ActionEvent>> PrePollActions { get { if(_prePollActions == null) _prePollActions = new List<List<ActionEvent>>(); return _prePollActions; } set { _prePollActions = value; } }
    public static List<int> PostPollActions { get { if(_postPollActions == null) _postPollActions = new List<int>(); return _postPollActions; } set { _postPollActions = value; } }
    public static List<int> AllPostPollActions { get { if(_allPostPollActions == null) _allPostPollActions = new List<int>(); return _allPostPollActions; } set { _allPostPollActions = value; } }
    /// <summary>
    /// A null or empty value is replaced with "EMPTY" and stored back into the field, so setting an
    /// empty string reads back as "EMPTY".
    /// </summary>
    public static string PollErrorMessage { get { if (string.IsNullOrEmpty(_pollErrorMessage)) _pollErrorMessage = "EMPTY"; return _pollErrorMessage; } set { _pollErrorMessage = value; } }
    public static string DbErrorMessage { get { if (string.IsNullOrEmpty(_dbErrorMessage)) _dbErrorMessage = "EMPTY"; return _dbErrorMessage; } set { _dbErrorMessage = value; } }
    public static string LastRequest { get { if (string.IsNullOrEmpty(_lastRequest)) _lastRequest = "EMPTY"; return _lastRequest; } set { _lastRequest = value; } }
    public static string LastResponse { get { if (string.IsNullOrEmpty(_lastResponse)) _lastResponse = "EMPTY"; return _lastResponse; } set { _lastResponse = value; } }
    public static string LastReport { get { if (string.IsNullOrEmpty(_lastReport)) _lastReport = "EMPTY"; return _lastReport; } set { _lastReport = value; } }
    public static string LastTrack { get { if (string.IsNullOrEmpty(_lastTrack)) _lastTrack = "EMPTY"; return _lastTrack; } set { _lastTrack = value; } }
  }
}
