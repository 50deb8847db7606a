using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Science.Robie;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// The loaded run: its schedule, the selected event with its detail rows, and the driver's
    /// actions on it. Each saved action is stored as an ActionEvent for the next sync, and the
    /// schedule changes the way PollServer applies the same action.
    /// </summary>
    public class ScheduleViewModel : BaseViewModel
    {
        // Meters to miles: 1000 m gives about 0.621.
        const double metersToMiles = 0.000621371;
        /// <summary>
        /// Used when the run gives no AutoArriveDistanceMiles.
        /// </summary>
        const double defaultProximityMiles = 0.1;

        RunInfo driverSchedule;
        List<ScheduleEvent> scheduleCollection;
        ScheduleEvent selectedEvent;
        List<EventDetailItem> eventDetailList;
        string notificationMessage;
        TripComparison scheduleDifference;

        public ScheduleViewModel()
        {
            scheduleCollection = new List<ScheduleEvent>();
            eventDetailList = new List<EventDetailItem>();
        }

        /// <summary>
        /// Setting it makes the run's events the schedule.
        /// </summary>
        public RunInfo DriverSchedule
        {
            get { return driverSchedule; }
            set
            {
                driverSchedule = value;
                Notify("DriverSchedule");
                if (value != null)
                    ScheduleCollection = value.Events;
            }
        }

        public List<ScheduleEvent> ScheduleCollection
        {
            get { return scheduleCollection; }
            set
            {
                _ScheduleCollectionSilent = value;
                Notify("ScheduleCollection");
            }
        }

        /// <summary>
        /// The same list as ScheduleCollection, replaced without telling the views. Either setter
        /// also makes it the run's event list and stores the login view model, so a restarted app
        /// resumes with the current schedule.
        /// </summary>
        public List<ScheduleEvent> _ScheduleCollectionSilent
        {
            get { return scheduleCollection; }
            set
            {
                lock (AppData.LockScheduleCollection)
                {
                    scheduleCollection = value;
                    if (driverSchedule != null)
                        driverSchedule.Events = value;
                }
                AppData.PersistLoginViewModel();
            }
        }

        /// <summary>
        /// Selecting an event builds its detail rows.
        /// </summary>
        public ScheduleEvent SelectedEvent
        {
            get { return selectedEvent; }
            set
            {
                selectedEvent = value;
                Notify("SelectedEvent");
                UpdateEventDetailList();
            }
        }

        public List<EventDetailItem> EventDetailList
        {
            get { return eventDetailList; }
            private set
            {
                eventDetailList = value;
                Notify("EventDetailList");
            }
        }

        /// <summary>
        /// The dispatch conversation. Kept with the stored values, so it outlives this view model
        /// when a new schedule replaces it.
        /// </summary>
        public List<DispatchMessage> MessageQueue
        {
            get { return AppData.GetStored<List<DispatchMessage>>("MessageQueue", null) ?? (MessageQueue = new List<DispatchMessage>()); }
            set { AppData.SetStored("MessageQueue", value); }
        }

        public string NotificationMessage
        {
            get { return notificationMessage; }
            set
            {
                notificationMessage = value;
                Notify("NotificationMessage");
            }
        }

        public TripComparison ScheduleDifference
        {
            get { return scheduleDifference; }
            set
            {
                scheduleDifference = value;
                Notify("ScheduleDifference");
            }
        }

        public bool GpsArrived { get; set; }

        #region Location

        /// <summary>
        /// A fix at exactly 0,0 counts as no fix.
        /// </summary>
        public bool GPSIsValid()
        {
            var position = CoordinateUtility.CurrentPosition;
            return position != null && (position.Latitude != 0 || position.Longitude != 0);
        }

        /// <summary>
        /// True within the run's auto-arrive distance.
        /// </summary>
        public bool GetProximityValidatiy(double distanceInMiles)
        {
            var proximityMiles = driverSchedule != null && driverSchedule.AutoArriveDistanceMiles > 0 ? driverSchedule.AutoArriveDistanceMiles : defaultProximityMiles;
            return distanceInMiles <= proximityMiles;
        }

        /// <summary>
        /// Miles from the current position to the selected event; infinite without a position.
        /// </summary>
        public double CurrentDistanceMiles
        {
            get
            {
                if (CoordinateUtility.CurrentPosition == null || SelectedEvent == null)
                    return double.PositiveInfinity;

                return MilesTo(SelectedEvent);
            }
        }

        /// <summary>
        /// Great-circle miles from the current position, which must be set, to the event.
        /// </summary>
        public static double MilesTo(ScheduleEvent evnt)
        {
            var position = CoordinateUtility.CurrentPosition;
            var geometrics = new GeometricsBLL();
            var point1 = geometrics.ToWorld(position.Latitude, position.Longitude);
            var point2 = geometrics.ToWorld(evnt.Latitude, evnt.Longitude);
            return new WorldLine(point1, point2).DistanceInMeters() * metersToMiles;
        }

        public bool IsValidProximity
        {
            get { return GPSIsValid() && GetProximityValidatiy(CurrentDistanceMiles); }
        }

        public EventProximity CurrentProximity
        {
            get
            {
                if (!GPSIsValid() || SelectedEvent == null)
                    return EventProximity.Unknown;

                var miles = CurrentDistanceMiles;
                if (GetProximityValidatiy(miles))
                    return EventProximity.WithinProximity;
                if (miles <= 0.5)
                    return EventProximity.WithinHalfMile;
                if (miles <= 1)
                    return EventProximity.WithinAMile;
                return EventProximity.OutsideOfAMile;
            }
        }

        public static ActionEvent PopulateActionEventCoordinates(ActionEvent action)
        {
            return TimekeepingViewModel.PopulateActionEventCoordinates(action);
        }

        #endregion

        #region Detail rows

        /// <summary>
        /// Address parts joined by single spaces, skipping empty ones.
        /// </summary>
        public string ToMapAddress()
        {
            var e = SelectedEvent;
            return string.Join(" ", new[] { e.Address, e.Address1, e.City, e.State, e.Zip }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }

        /// <summary>
        /// Rebuilds the selected event's rows: information rows (Action.None, label and value),
        /// the address, one row per phone number (the number in SubLable), then the actions. Arrive,
        /// odometer, signatures, perform and cancel are offered only on the first schedule item,
        /// Make Next on the others, and none on a future schedule.
        /// </summary>
        public void UpdateEventDetailList()
        {
            var items = new List<EventDetailItem>();
            var e = SelectedEvent;
            if (e != null)
            {
                Action<EventDetailItem.Action, EventDetailItem.IconType, string, string> add = (action, icon, lable, subLable) =>
                    items.Add(new EventDetailItem { Id = items.Count, ItemAction = action, IconImageType = icon, Lable = lable, SubLable = subLable });
                Action<string, string> info = (lable, value) =>
                {
                    if (!string.IsNullOrWhiteSpace(value))
                        add(EventDetailItem.Action.None, EventDetailItem.IconType.None, lable, value);
                };
                Action<EventDetailItem.Action, string, string> phone = (action, lable, number) =>
                {
                    if (!string.IsNullOrWhiteSpace(number))
                        add(action, EventDetailItem.IconType.Phone, lable, number);
                };

                info("Event", e.EventName);
                info("Passenger", e.CustomerName != e.EventName ? e.CustomerName : null);
                info("Scheduled", e.SchTime);
                info("Estimated", e.EstTime);
                info("Arrived", e.ArriveDateTime);
                info("GPS Arrived", e.GPSArriveDateTime);
                info("Location", e.LocationName);
                info("Space Type", e.SpaceType);
                info("Additional Passengers", e.AdditionalPassengers);
                info("Oxygen", e.RequiresOxegen ? e.OxygenQty ?? "Required" : null);
                info("Funding Source", e.FundingSource);
                info("Authorization", e.AuthNo);
                info("Charges", e.Charges);
                info("Miles", e.Miles);
                info("Comment", e.Comment);
                info("Other", e.Other);
                info("Other", e.Other1);

                var isTrip = e.EventType == ScheduleEventType.PickUp || e.EventType == ScheduleEventType.DropOff;
                if (isTrip)
                    add(EventDetailItem.Action.Address, EventDetailItem.IconType.Map, ToMapAddress(), null);

                // The general number only when it is none of the named ones.
                if (!new[] { e.HomePhone, e.MobilePhone, e.PickUpPhone, e.DropOffPhone }.Contains(e.Phone))
                    phone(EventDetailItem.Action.MobilePhone, "Phone", e.Phone);
                phone(EventDetailItem.Action.HomePhone, "Home Phone", e.HomePhone);
                phone(EventDetailItem.Action.MobilePhone, "Mobile Phone", e.MobilePhone);
                phone(EventDetailItem.Action.PickUpPhone, "Pickup Phone", e.PickUpPhone);
                phone(EventDetailItem.Action.DropOffPhone, "Drop-off Phone", e.DropOffPhone);

                var isFirst = ScheduleCollection.FirstOrDefault() == e;
                if (!AppData.IsFutureSchedule && isFirst && !isTrip)
                {
                    // Shift and break items share their names with the row actions.
                    add((EventDetailItem.Action)Enum.Parse(typeof(EventDetailItem.Action), e.EventType.ToString()), EventDetailItem.IconType.CheckMark, e.EventName, null);
                }
                else if (!AppData.IsFutureSchedule && isFirst)
                {
                    if (string.IsNullOrEmpty(e.ArriveDateTime))
                    {
                        add(EventDetailItem.Action.Arrive, EventDetailItem.IconType.CheckMark, "Arrive", null);
                    }
                    else
                    {
                        if (e.RequiresOdometer)
                            add(EventDetailItem.Action.Odometer, EventDetailItem.IconType.Odometer, e.Odometer == 0 ? "Enter Odometer" : "Odometer: " + e.Odometer, null);
                        // The agreement is shown first; once seen, the row becomes the signature.
                        if (e.RequiresSignature && !e.SignatureCaptured)
                        {
                            if (e.PassengerAgreementSeen)
                                add(EventDetailItem.Action.Sig, EventDetailItem.IconType.Signature, "Passenger Signature", null);
                            else
                                add(EventDetailItem.Action.PassengerAgreement, EventDetailItem.IconType.Signature, "Passenger Agreement", null);
                        }
                        if (e.RequiresDriverSignature && !e.DriverSigCaptured)
                        {
                            if (e.DriverAgreementSeen)
                                add(EventDetailItem.Action.DriverSig, EventDetailItem.IconType.Signature, "Driver Signature", null);
                            else
                                add(EventDetailItem.Action.DriverAgreement, EventDetailItem.IconType.Signature, "Driver Agreement", null);
                        }
                        if (AppData.IsAssistant)
                            add(EventDetailItem.Action.AssistantPerform, EventDetailItem.IconType.CheckMark, "Perform", null);
                        else
                            add(EventDetailItem.Action.Perform, EventDetailItem.IconType.CheckMark, "Perform", null);
                    }
                    if (e.EventType == ScheduleEventType.PickUp)
                        add(EventDetailItem.Action.Cancel, EventDetailItem.IconType.Cancel, "Cancel", null);
                }
                else if (!AppData.IsFutureSchedule && isTrip && driverSchedule != null && driverSchedule.AllowDriverMove)
                {
                    add(EventDetailItem.Action.MakeNext, EventDetailItem.IconType.MakeNext, "Make Next", null);
                }

                if (isTrip)
                    add(EventDetailItem.Action.DispatchMessage, EventDetailItem.IconType.DispatchMessage, "Dispatch Message", null);
            }
            EventDetailList = items;
            // The rows follow every change to the event (arrival, odometer, agreements,
            // signatures), so this is where those changes are stored for a restart.
            AppData.PersistLoginViewModel();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Stores an action on the selected event, stamped with the time, position and the event's
        /// odometer. Returns the action, or null when it was not saved; either way the database
        /// error state is updated.
        /// </summary>
        async Task<ActionEvent> saveSelectedEventAction(ActionType type)
        {
            try
            {
                var action = PopulateActionEventCoordinates(new ActionEvent
                {
                    Type = type,
                    MessageDateTime = DateTime.UtcNow.Ticks,
                    ServiceId = SelectedEvent.ServiceId,
                    TripGUID = SelectedEvent.TripGUID,
                    Odometer = SelectedEvent.Odometer
                });
                var isSaved = await ActionMessageRespositorySQL.SaveActionMessage(action);
                SetDbErrorState(isSaved ? "SUCCESS" : "Your last action was not saved. Please try again.", !isSaved);
                return isSaved ? action : null;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
                SetDbErrorState(ex.Message, true);
            }
            return null;
        }

        public async Task<bool> EventDetailActionArrive(EventDetailItem item)
        {
            var action = await saveSelectedEventAction(ActionType.Arrive);
            if (action == null)
                return false;

            // The same text PollServer writes for an arrival.
            SelectedEvent.ArriveDateTime = new DateTime(action.MessageDateTime, DateTimeKind.Utc).ToString();
            UpdateEventDetailList();
            return true;
        }

        /// <summary>
        /// Perform, or AssistantPerform for that row: the event leaves the schedule and the detail
        /// view closes.
        /// </summary>
        public async Task<bool> EventDetailActionPerform(Action exitDetailView, EventDetailItem item)
        {
            var type = item.ItemAction == EventDetailItem.Action.AssistantPerform ? ActionType.AssistantPerform : ActionType.Perform;
            var action = await saveSelectedEventAction(type);
            if (action == null)
                return false;

            ScheduleCollection = ScheduleCollection.Where(x => x.ServiceId != action.ServiceId).ToList();
            exitDetailView();
            return true;
        }

        /// <summary>
        /// Cancels the whole trip, its pickup and drop-off, and closes the detail view.
        /// </summary>
        public async Task<bool> EventDetailCancelSend(Action exitDetailView, EventDetailItem item, ActionType type)
        {
            var action = await saveSelectedEventAction(type);
            if (action == null)
                return false;

            ScheduleCollection = ScheduleCollection.Where(x => x.TripGUID != action.TripGUID).ToList();
            exitDetailView();
            return true;
        }

        /// <summary>
        /// Moves the selected event to the top of the schedule, as the server re-orders it.
        /// </summary>
        public async Task<bool> EventDetailActionMakeNext(EventDetailItem item)
        {
            var selected = SelectedEvent;
            var action = await saveSelectedEventAction(ActionType.DriverReOrder);
            if (action == null)
                return false;

            ScheduleCollection = new[] { selected }.Concat(ScheduleCollection.Where(x => x.ServiceId != action.ServiceId)).ToList();
            UpdateEventDetailList();
            return true;
        }

        /// <summary>
        /// Saves a signature. A finish-shift signature completes the action time keeping built
        /// (actionEvent); any other belongs to the selected event, whose passenger or driver
        /// signature then counts as captured. The agreement, with any objections, goes along as
        /// the action's message.
        /// </summary>
        public async Task<bool> EventDetailSignaturePerform(ActionType actionType, string signature, Action<string, string> showMessage, string agreement, string objections, ActionEvent actionEvent)
        {
            try
            {
                var action = actionEvent ?? PopulateActionEventCoordinates(new ActionEvent
                {
                    Type = actionType,
                    MessageDateTime = DateTime.UtcNow.Ticks,
                    ServiceId = SelectedEvent != null ? SelectedEvent.ServiceId : 0,
                    TripGUID = SelectedEvent != null ? SelectedEvent.TripGUID : null
                });
                action.Signature = signature;
                action.DriverMessage = string.IsNullOrWhiteSpace(objections) ? agreement : agreement + "\nObjections: " + objections;

                var isSaved = await ActionMessageRespositorySQL.SaveActionMessage(action);
                SetDbErrorState(isSaved ? "SUCCESS" : "The signature was not saved.", !isSaved);
                if (!isSaved)
                {
                    showMessage("Saving Failed", "The signature was not saved. Please try again.");
                    return false;
                }

                if (actionEvent == null && SelectedEvent != null)
                {
                    if (actionType == ActionType.PassengerSignature)
                        SelectedEvent.SignatureCaptured = true;
                    else if (actionType == ActionType.DriverSignature)
                        SelectedEvent.DriverSigCaptured = true;
                    UpdateEventDetailList();
                }
                return true;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
                showMessage("Saving Failed", "The signature was not saved. Please try again.");
            }
            return false;
        }

        /// <summary>
        /// The schedule's top item as the start of a time keeping action of the same name, or null
        /// when the top item is something else.
        /// </summary>
        public ActionEvent TimekeepingActionFromSchedule(ActionType type)
        {
            var first = ScheduleCollection.FirstOrDefault();
            if (first == null || first.EventType.ToString() != type.ToString())
                return null;

            return new ActionEvent { ServiceId = first.ServiceId, TripGUID = first.TripGUID };
        }

        public async Task<bool> PostDriverMessage(DriverMessage message)
        {
            var response = await Service.PostDriverMessage(message);
            return response != null && response.IsSuccess;
        }

        public async Task<bool> UploadPicture(PictureMessage message)
        {
            var response = await Service.UploadPicture(message);
            return response != null && response.IsSuccess;
        }

        #endregion

        /// <summary>
        /// Compares two schedules by ServiceId and kind. Added are only in the new one, Removed only
        /// in the old one, Changed in both with a different name, time, passenger, address or
        /// comment.
        /// </summary>
        public TripComparison CompareTripLists(List<ScheduleEvent> oldList, List<ScheduleEvent> newList)
        {
            Func<ScheduleEvent, ScheduleEvent, bool> isSame = (a, b) => a.ServiceId == b.ServiceId && a.EventType == b.EventType;
            Func<ScheduleEvent, ScheduleEvent, bool> isChanged = (a, b) =>
                a.EventName != b.EventName || a.SchTime != b.SchTime || a.EstTime != b.EstTime ||
                a.CustomerName != b.CustomerName || a.ToDestinationString() != b.ToDestinationString() || a.Comment != b.Comment;

            return new TripComparison
            {
                Added = newList.Where(n => !oldList.Any(o => isSame(o, n))).ToList(),
                Removed = oldList.Where(o => !newList.Any(n => isSame(o, n))).ToList(),
                Changed = newList.Where(n => oldList.Any(o => isSame(o, n) && isChanged(o, n))).ToList()
            };
        }
    }
}
