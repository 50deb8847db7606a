/*
 * Holds timekeeping state shared across the app. Server-supplied settings are read as boolean
 * flags, and shift and break status are kept through AppData's stored-value helpers. Each getter
 * reads through GetStored with its cached field passed in. Each setter writes through SetStored
 * and caches the value it returns. The file also keeps the click-throttle values and a lock object
 * for toggling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace galbevan.mobile3.shared
{
  public static class TimekeepingData
  {
    //limit speed of clicking things
    static TimeSpan _MinTimeBetweenClicks;
    /// <summary>
    /// The minimum gap is set lazily to five seconds. The last-click time starts at
    /// DateTime.MinValue, the earliest representable time.
    /// </summary>
    public static TimeSpan MinTimeBetweenClick { get { if (_MinTimeBetweenClicks == default(TimeSpan)) _MinTimeBetweenClicks = TimeSpan.FromSeconds(5); return _MinTimeBetweenClicks; } }
    static DateTime _TimeOfLastClick = DateTime.MinValue;
    public static DateTime TimeOfLastClick { get { if (_TimeOfLastClick == default(DateTime)) _TimeOfLastClick = DateTime.MinValue; return _TimeOfLastClick; } set { _TimeOfLastClick = value; } }

    static object _LockToggle = new object();
    public static object LockToggle { get { if (_LockToggle == null) _LockToggle = new object(); return _LockToggle; } }

		/// <summary>
		/// A setting is true only when a row with exactly that Type exists and its Value parses to
		/// true; a missing row gives false. bool.Parse ignores case and surrounding whitespace, but
		/// throws FormatException on any other text.
		/// </summary>
		static bool getBoolSetting(string settingString)
		{
			var matchingSetting = Settings.Where(x => x.Type == settingString).FirstOrDefault();
			return matchingSetting != null && bool.Parse(matchingSetting.Value);
		}

		public static bool IsMobileDisableCommentPopup()
		{
			return getBoolSetting("MobileDisableCommentPopup");
		}

		public static bool IsMobileAllowAssistantLogin()
		{
			return getBoolSetting("MobileAllowAssistantLogin");
		}

    public static bool IsAllowDriverInitiatedBreaks()
    {
      return getBoolSetting("AllowDriverInitiatedBreak");
    }

    public static bool IsTimekeeping()
    {
      return getBoolSetting("AllowTimeKeeping");
    }

    public static bool TimeKeepingRequireOdometer {
			get { return getBoolSetting("TimeKeepingRequireOdometer"); }
		}

    const bool IsTimekeepingForced = false;

    static TimekeepingViewModel _timekeepingViewModel;
    /// <summary>
    /// Loaded from isolated storage on the first read that finds the cache null, then served from
    /// the cache; the setter replaces only the cache.
    /// </summary>
    public static TimekeepingViewModel TimeKeepingVM
    {
      get
      {
        if (_timekeepingViewModel == null)
        {
          _timekeepingViewModel = AppData.Storage.GetIsolatedStorageSync<TimekeepingViewModel>("TimekeepingViewModel");
        }
        return _timekeepingViewModel;
      }
      set
      {
        _timekeepingViewModel = value;
      }

    }

    static List<Setting> _settings;
    public static List<Setting> Settings { get { _settings = AppData.GetStored("Settings", _settings); return _settings; } set { _settings = AppData.SetStored("Settings", value); } }

    static bool _isOnShift;
    public static bool IsOnShift { get { _isOnShift = AppData.GetStoredBool("IsOnShift", _isOnShift); return _isOnShift; } set { _isOnShift = AppData.SetStoredBool("IsOnShift", value); } }

    static bool _isOnBreak;
    public static bool IsOnBreak { get { _isOnBreak = AppData.GetStoredBool("IsOnBreak", _isOnBreak); return _isOnBreak; } set { _isOnBreak = AppData.SetStoredBool("IsOnBreak", value); } }

    static DateTime? _shiftBeganTime;
    /// <summary>
    /// If neither storage nor the cache holds a time, .Value throws InvalidOperationException, so a
    /// begin time must be stored before it is read.
    /// </summary>
    public static DateTime ShiftBeganTime { get { _shiftBeganTime = AppData.GetStored("ShiftBeganTime", _shiftBeganTime); return _shiftBeganTime.Value; } set { _shiftBeganTime = AppData.SetStored<DateTime?>("ShiftBeganTime", value); } }

    static DateTime? _breakBeganTime;
    public static DateTime BreakBeganTime { get { _breakBeganTime = AppData.GetStored("BreakBeganTime", _breakBeganTime); return _breakBeganTime.Value; } set { _breakBeganTime = AppData.SetStored<DateTime?>("BreakBeganTime", value); } }
  }
}
