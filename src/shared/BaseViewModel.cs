/*
 * Base view model that raises property-change notifications, records database and polling error
 * states, and synchronizes locally stored driver events with the server. PollServer reads pending
 * action messages and the coordinate message stored under the current employee id from local
 * repositories. It posts them in batches of five through SyncAllOutstandingEvents and merges the
 * per-batch responses into one. The merged response drives clean-up: confirmed event ids are
 * cleared locally, returned schedules are patched with events recorded while the sync ran, and
 * message-trigger ids are gathered for acknowledgement. InitializeBaseSettings resets the local
 * stores at login and seeds them with header messages.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
    public class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Static, so trigger ids gathered by any view model instance accumulate in one list until
        /// SendAcknowledgeMessageAction saves them and resets it.
        /// </summary>
        private static List<int> _messageTriggerIds = new List<int>();
        public static List<int> MessageTriggerIds
        {
            // Assigning null is allowed; the next read replaces it with an empty list, so callers
            // can always concatenate onto the result.
            get
            {
                if (_messageTriggerIds == null)
                    _messageTriggerIds = new List<int>();

                return _messageTriggerIds;
            }
            set
            {
                _messageTriggerIds = value;
            }
        }

        #region PROPERTY CHANGE ALLOCATION

        public event PropertyChangedEventHandler PropertyChanged;

        private ServiceCalls _service;
        public ServiceCalls Service
        {
            get {
                // Created on first access; after Dispose sets it to null, a later read creates a
                // fresh instance.
                if (_service == null)
                    _service = new ServiceCalls();

                return _service;
            }
            set { _service = value; }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                // The notification is raised on every assignment, even when the value does not
                // change.
                isLoading = value;
                Notify("IsLoading");
            }
        }

        private string loadingMessage;
        public string LoadingMessage
        {
            get { return loadingMessage; }
            set
            {
                loadingMessage = value;
                Notify("LoadingMessage");
            }
        }


        #endregion

        #region Debugging/Troubleshooting Helpers

        /// <summary>
        /// Stores the database error flag and text in the shared TroubleshootData and raises a
        /// change notification named IndicateError, so bound views re-read their error display.
        /// </summary>
        public void SetDbErrorState(string message, bool isDbError)
        {
            TroubleshootData.IsDbError = isDbError;
            // A null or empty message is replaced so the stored text is never blank.
            if (string.IsNullOrEmpty(message))
                message = "The database non-success message was empty.";
            TroubleshootData.DbErrorMessage = message;
            Notify("IndicateError");
        }

        /// <summary>
        /// Polling counterpart of SetDbErrorState; PollServer calls it with true on failure and
        /// with the text SUCCESS and false after a fully successful poll.
        /// </summary>
        public void SetPollErrorState(string message, bool isPollError)
        {
            TroubleshootData.IsPollError = isPollError;
            if (string.IsNullOrEmpty(message))
                message = "The polling non-success message was empty.";
            TroubleshootData.PollErrorMessage = message;
            Notify("IndicateError");
        }

        #endregion

        #region ASYNC METHODS

        /// <summary>
        /// Per-instance guard against overlapping polls: set once connectivity is confirmed,
        /// cleared on normal completion and in the catch block. A call made while it is set skips
        /// the work and returns null.
        /// </summary>
        private bool isSyncing;

        /// <summary>
        /// This function is only here because the compiler is stupid.
        /// https://stackoverflow.com/questions/13374293/the-type-is-must-be-convertible-to-ilist-even-after-calling-tolist
        /// </summary>
        private List<T> nullToList<T>(List<T> items)
        {
            // Lets SelectMany flatten per-response lists that may be null; a null becomes an empty
            // list, and any other list is returned as is.
            if (items == null)
                return new List<T>();

            return items;
        }

        /// <summary>
        /// Contacts the server for any updates
        /// </summary>
        public async Task<ActionMessageResponse> PollServer()
        {
            // Breadcrumb of step markers appended as the poll proceeds; if an exception escapes,
            // the catch reports it with this trail so the failing step can be located.
            string plusPlus = "";
            try {
                // When a poll is already running on this instance, the whole body is skipped and
                // null is returned.
                if (!isSyncing)
                {
                    // Check internet connection.
                    if (!RestService.IsConnected()) {
                        SetPollErrorState("Please connect to the internet. Your device performs best when it can empty its pending messages.", true);
                        // Returns before isSyncing is set, so the next call can retry as soon as a
                        // connection exists.
                        return null;
                    }

                    isSyncing = true;

                    List<ActionMessageResponse> results = new List<ActionMessageResponse>();
                    ActionMessageResponse combined = new ActionMessageResponse();

                    // Grab all the messages that contain the event type to post the actions
                    plusPlus += "1";
                    // The ids of every action event present now are captured right after this
                    // read. Events saved later are absent from that snapshot, which is how the
                    // schedule patching below finds events recorded during the sync.
                    List<ActionMessage> actionMessages = await ActionMessageRespositorySQL.GetAll();

                    // Make a list of all of the event ids expected to be sent
                    var idsExpectedToBeSynced = actionMessages.Select(A => A.ActionEventList).SelectMany(A => A).Select(B => B.Id).ToList();

                    plusPlus += "2";
                    foreach (ActionMessage actionMessage in actionMessages)
                    {
                        plusPlus += "3";
                        // Sends each message's events in chunks of five: the list is cut to its
                        // first five for the post, then replaced by the remainder. With 12 events
                        // the posts carry 5, 5 and 2 events. The loop ends when the remainder is
                        // empty, leaving every in-memory ActionEventList empty.
                        while (actionMessage.ActionEventList.Any())
                        {
                            plusPlus += "4";
                            var skipped = actionMessage.ActionEventList.Skip(5).ToList();
                            plusPlus += "5";
                            actionMessage.ActionEventList = actionMessage.ActionEventList.Take(5).ToList();// limit to only 5
                            plusPlus += "6";
                            var actionResponse = await SyncAllOutstandingEvents(new List<ActionMessage>() { actionMessage }, new List<CoordinateEvent>());
                            plusPlus += "7";
                            results.Add(actionResponse);
                            plusPlus += "8";
                            actionMessage.ActionEventList = skipped;
                        }
                    }

                    // Grab all the messages that contain the event type to post the coordinates
                    plusPlus += "9";
                    var coordinateMessage = await CoordinateMessageRespositorySQL.GetById(AppData.EmployeeId);
                    plusPlus += "10";
                    // A missing coordinate message or a null event list is treated as no
                    // coordinates.
                    var tmpCoords = coordinateMessage != null && coordinateMessage.CoordinateEvents != null ? coordinateMessage.CoordinateEvents : new List<CoordinateEvent>();

                    // If empty, just return otherwise normal process
                    plusPlus += "11";
                    if (tmpCoords.Any())
                    {
                        // Coordinates also go up in chunks of five, attached to the first action
                        // message, whose event list is empty by now, so these posts carry only
                        // coordinates. With no action messages an empty list is passed instead.
                        while (tmpCoords.Any())
                        {
                            plusPlus += "12";
                            var skipped = tmpCoords.Skip(5).ToList();
                            plusPlus += "13";
                            tmpCoords = tmpCoords.Take(5).ToList();// limit to only 5
                            plusPlus += "14";
                            var coordinateResponse = await SyncAllOutstandingEvents(actionMessages.Take(1).ToList(), tmpCoords);
                            plusPlus += "15";
                            results.Add(coordinateResponse);
                            plusPlus += "16";
                            tmpCoords = skipped;
                        }
                    }

                    plusPlus += "17";
                    // Success requires every batch to return a non-null response whose inner
                    // result is non-null and successful. With no batches at all, All returns true.
                    var allSucceeded = results.All(A => A != null && A.serverResponse != null && A.serverResponse.IsSuccess);

                    plusPlus += "18";
                    // The message joins one sentence per batch, adding a period where one is
                    // missing: replies OK and Saved. become OK. Saved. Null replies contribute
                    // fixed placeholder text instead.
                    combined.serverResponse = new ServerResponse() {
                        IsSuccess = allSucceeded,
                        Message = string.Join(" ", results.Select(A => {
                            if (A == null)
                                return "Null response.";
                            else if (A.serverResponse == null)
                                return "Null inner response.";
                            else if (A.serverResponse.Message == null)
                                return "Null message.";

                            if (!A.serverResponse.Message.EndsWith("."))
                                A.serverResponse.Message = A.serverResponse.Message + ".";

                            return A.serverResponse.Message;
                        }))
                    };

                    plusPlus += "19";
                    // Null batch results are dropped here so the merges below can read their
                    // lists.
                    results = results.Where(A => A != null).ToList();

                    plusPlus += "20";
                    // Lists from all batches are flattened into one and de-duplicated with
                    // Distinct.
                    combined.DispatchMessages = results.Select(A => nullToList(A.DispatchMessages)).SelectMany(A => A).Distinct().ToList();

                    plusPlus += "23";
                    // Schedules are not merged: the list from the last batch that returned any is
                    // used whole, copied with ToList so later removals and inserts leave that
                    // response untouched. Null means no batch returned schedules.
                    if (results.All(A => A.Schedules == null))
                    {
                        plusPlus += "24";
                        combined.Schedules = null;
                    }
                    else
                    {
                        plusPlus += "25";
                        combined.Schedules = results.Where(A => A.Schedules != null).Last().Schedules.ToList();
                    }

                    combined.SavedActionEventIds = results.Select(A => nullToList(A.SavedActionEventIds)).SelectMany(A => A).Distinct().ToList();
                    combined.SavedCoordEventIds = results.Select(A => nullToList(A.SavedCoordEventIds)).SelectMany(A => A).Distinct().ToList();
                    combined.AckDispatchMessageTriggerIds = results.Select(A => nullToList(A.AckDispatchMessageTriggerIds)).SelectMany(A => A).Distinct().ToList();
                    combined.AckSchChangeMessageTriggerIds = results.Select(A => nullToList(A.AckSchChangeMessageTriggerIds)).SelectMany(A => A).Distinct().ToList();

                    if (combined != null && combined.serverResponse != null)
                    {
                        plusPlus += "13";
                        // Only ids reported as saved are removed locally; events without
                        // confirmation stay stored and are read again by the next poll.
                        await ActionMessageRespositorySQL.ClearEvents(combined.SavedActionEventIds.Select(x => new ActionEvent() { Id = x }).ToList());

                        plusPlus += "14";
                        var areCoordinatesCleared = await CoordinateMessageRespositorySQL.ClearEvents(combined.SavedCoordEventIds);
                        plusPlus += "15";

                        // Troubleshooting history: the last poll's confirmed ids plus a running
                        // total across polls.
                        TroubleshootData.PostPollCoordinates = combined.SavedCoordEventIds;
                        TroubleshootData.AllPostPollCoordinates = TroubleshootData.AllPostPollCoordinates.Concat(TroubleshootData.PostPollCoordinates).ToList();

                        plusPlus += "16";
                        TroubleshootData.PostPollActions = combined.SavedActionEventIds;
                        TroubleshootData.AllPostPollActions = TroubleshootData.AllPostPollActions.Concat(TroubleshootData.PostPollActions).ToList();

                        plusPlus += "17";
                        // A failed coordinate clear is only tracked; the poll carries on.
                        if (!areCoordinatesCleared)
                        {
                            plusPlus += "18";
                            Insightful.Track("ClearCoordinateEventsFailed"); // This might cause some kind of server confusion.
                        }

                        // The returned schedules do not include events stored after the poll
                        // began, so those events are replayed onto the schedule list before it is
                        // handed back.
                        if (combined.Schedules != null && combined.Schedules.Any())
                        {
                            plusPlus += "19";
                            var storedMessages = await ActionMessageRespositorySQL.GetAll();

                            // Events stored while the sync was running were not sent, so apply them to the returned schedules.
                            List<ActionEvent> eventsDuringSync = storedMessages.Select(A => A.ActionEventList).SelectMany(A => A).Where(A => !idsExpectedToBeSynced.Any(B => B == A.Id)).ToList();

                            plusPlus += "20";
                            eventsDuringSync.ForEach(action =>
                            {
                                // Matched by ServiceId; an event whose service is not in the list
                                // is tracked and otherwise ignored.
                                var match = combined.Schedules.FirstOrDefault(item => item.ServiceId == action.ServiceId);

                                // If event found.
                                if (match != null)
                                {
                                    switch (action.Type)
                                    {
                                        case ActionType.Arrive:
                                            plusPlus += "21";
                                            // MessageDateTime holds ticks and is read as UTC, then
                                            // formatted with the default DateTime ToString.
                                            match.ArriveDateTime = (new DateTime(action.MessageDateTime, DateTimeKind.Utc)).ToString();
                                            break;
                                        case ActionType.CancelAtDoor:
                                        case ActionType.CancelNoShow:
                                            plusPlus += "22";
                                            // Removes every schedule sharing the cancelled entry's
                                            // TripGUID, not only the matched service.
                                            combined.Schedules = combined.Schedules.Where(x => x.TripGUID != match.TripGUID).ToList();  // Remove the schedule if just cancelled.
                                            break;
                                        case ActionType.DriverReOrder:
                                            plusPlus += "23";
                                            // Re-Order, but the order should be server-side. Just re-insert at the first position.
                                            var scheduleEvent = combined.Schedules.FirstOrDefault(x => x.ServiceId == action.ServiceId);
                                            if (scheduleEvent != null)
                                            {
                                                plusPlus += "24";
                                                // Every entry with this ServiceId is removed, then
                                                // the entry found earlier is put back at index 0,
                                                // moving it to the top of the list.
                                                combined.Schedules = combined.Schedules.Where(x => x.ServiceId != action.ServiceId).ToList();    // Remove all existing chances of it.
                                                plusPlus += "25";
                                                combined.Schedules.Insert(0, scheduleEvent);   // Enter it first.
                                                plusPlus += "26";
                                            }
                                            else
                                            {
                                                Insightful.Track("DriverReOrderInvalid");
                                            }
                                            break;
                                        case ActionType.DriverSignature:
                                            match.DriverSigCaptured = true;
                                            break;
                                        case ActionType.PassengerSignature:
                                            match.SignatureCaptured = true;
                                            break;
                                        case ActionType.GPSArrive:
                                            plusPlus += "27";
                                            match.GPSArriveDateTime = (new DateTime(action.MessageDateTime, DateTimeKind.Utc)).ToString();
                                            plusPlus += "28";
                                            break;
                                        case ActionType.Perform:
                                        case ActionType.AssistantPerform:
                                            plusPlus += "29";
                                            // Performed services are removed by ServiceId. Event
                                            // types with no case in this switch leave the schedule
                                            // unchanged.
                                            combined.Schedules = combined.Schedules.Where(x => x.ServiceId != action.ServiceId).ToList();  // Remove the schedule if performed.
                                            break;
                                    }
                                }
                                else
                                {
                                    Insightful.Track("EventsDuringHadNullAction " + action.Type);
                                }
                            });
                        }


                        // If events occurred during the sync that triggered a message, don't clear them.
                        // Instead, send them up to be acknowledged. Eventually, the message triggers will
                        // be looked at separately.
                        if (combined.AckSchChangeMessageTriggerIds == null)
                        {
                            Insightful.Track("NullAckSchChangeMessageTriggerIds");
                        }
                        else if (combined.AckDispatchMessageTriggerIds == null)
                        {
                            Insightful.Track("NullAckDispatchMessageTriggerIds");
                        }
                        else
                        {
                            // Both ack lists are non-null here because they were built with ToList
                            // above. New ids are appended to the shared list: existing [3] plus
                            // [7] and [9] gives [3, 7, 9]. The acknowledgement is saved only when
                            // the list is not empty.
                            MessageTriggerIds = MessageTriggerIds
                                .Concat(combined.AckSchChangeMessageTriggerIds)
                                .Concat(combined.AckDispatchMessageTriggerIds).ToList();

                            if (MessageTriggerIds.Any())
                                await SendAcknowledgeMessageAction();
                        }
                    }


                    // Records the poll outcome for the error display: the joined batch messages on
                    // failure, SUCCESS otherwise.
                    if (!combined.serverResponse.IsSuccess)
                    {
                        SetPollErrorState(combined.serverResponse.Message, true);
                    }
                    else
                    {
                        SetPollErrorState("SUCCESS", false);
                    }

                    isSyncing = false;

                    return combined;
                }
            } catch (Exception e) {
                // Any exception clears the guard, reports the breadcrumb trail, and stores the
                // exception text as the poll error; the method then returns null.
                isSyncing = false;
                var extraData = new Dictionary<string, string>();
                extraData.Add("plusPlus", plusPlus);
                Insightful.Report(e, extraData);
                SetPollErrorState(e.Message, true);
            }
            return null;
        }

        /// <summary>
        /// Posts one request for the given messages and coordinates and returns the response, or
        /// null if anything throws. Before sending, it records pre-poll snapshots in
        /// TroubleshootData.
        /// </summary>
        private async Task<ActionMessageResponse> SyncAllOutstandingEvents(List<ActionMessage> actionMessages, List<CoordinateEvent> coordinateEvents)
        {
            string plusPlus = "";
            try {
                ActionMessageResponse result = null;

                // Note that order is preserved but by datetime internally
                plusPlus += "1";
                TroubleshootData.PrePollCoordinates = coordinateEvents.ToList();

                foreach (ActionMessage actionMessage in actionMessages)
                {
                    plusPlus += "5";
                    // Each message's events are sorted by MessageDateTime ticks before sending, so
                    // they go up oldest first.
                    actionMessage.ActionEventList = actionMessage.ActionEventList.OrderBy(x => x.MessageDateTime).ToList();
                }

                // If messages are present, add coordinates.
                plusPlus += "7";
                if (actionMessages.Any())
                {
                    plusPlus += "8";
                    // Coordinates ride on the first message only.
                    actionMessages[0].CoordinateEvents = coordinateEvents;
                }

                // Because we need to send a schedules request, add an empty message without actions (probably for Coordinates due to evaluation v. actions)
                plusPlus += "8";
                if (actionMessages.Count < 1)
                {
                    plusPlus += "9";
                    // Placeholder message with EventList EMPTY, used when the list is empty so the
                    // post still happens.
                    actionMessages = new List<ActionMessage>() { new ActionMessage() { EventList = "EMPTY" } };
                }

                // Slice for troubleshooting.
                plusPlus += "10";
                TroubleshootData.PrePollActions = actionMessages.Select(A => A.ActionEventList).ToList();

                // Increment counter for troubleshooting.
                plusPlus += "11";
                // Stores the poll utility's TimerCounter value as the time of this poll for
                // troubleshooting.
                TroubleshootData.LastPollTime = PollServerUtility.TimerCounter;

                // Send the POST to the server.
                result = await Service.PostActionMessage(actionMessages);

                // Handle the returned: ActionEventId and Coordinate Ids to remove from the Db after response
                plusPlus += "12";
                return result;
            } catch (Exception e) {
                var extraData = new Dictionary<string, string>();
                extraData.Add("plusPlus", plusPlus);
                Insightful.Report(e, extraData);
                // Errors are reported and recorded but not rethrown; PollServer sees a null result
                // and counts that batch as failed.
                SetPollErrorState(e.Message, true);
            }
            return null;
        }

        /// <summary>
        /// Static so it can run without an instance. Builds one AckMessage event, timestamped in
        /// UTC ticks, whose DriverMessage lists the pending trigger ids joined by commas: [4, 9]
        /// becomes 4,9. Saves it locally together with the comma-joined service ids of the current
        /// schedule collection.
        /// </summary>
        public static async Task<bool> SendAcknowledgeMessageAction()
        {
            ActionEvent ackEvent = new ActionEvent();
            ackEvent.MessageDateTime = DateTime.UtcNow.Ticks;
            ackEvent.Type = ActionType.AckMessage;
            ackEvent.DriverMessage = String.Join(",", MessageTriggerIds);
            ScheduleViewModel.PopulateActionEventCoordinates(ackEvent);

            List<int> updatedIds = AppData.ScheduleVM.ScheduleCollection.Select(x => x.ServiceId).ToList();
            string schedules = String.Join(",", updatedIds);

            bool result = await ActionMessageRespositorySQL.SaveActionMessage(ackEvent, schedules);
            // Pending ids are cleared only after a successful save; on failure they stay in the
            // list and are saved together with later ids.
            if (result)
                MessageTriggerIds = new List<int>();

            return result;
        }

        #endregion

        #region IDisposable

        private bool disposed = false;

        //Implement IDisposable.
        public void Dispose()
        {
            // Suppressing finalization is part of the dispose pattern, because managed clean-up
            // has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is subscribed; with none,
        /// nothing happens.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (disposed)
                return;

            if (disposing)
            {
                // Drops the ServiceCalls reference; the Service getter would lazily create a new
                // one if it were read after disposal.
                Service = null;
            }

            disposed = true;
        }

        #endregion

        #region BASE SETTINGS  

        /// <summary>
        /// Resets the local stores for a new login and seeds them. The login, action and coordinate
        /// stores are cleared and leftover counts are tracked. Then the login message is saved,
        /// along with empty action and coordinate header messages carrying the employee id, auth
        /// token, device id and run, client and vehicle ids. Returns true only when the login clear
        /// and all three saves succeed; any exception is reported and yields false.
        /// </summary>
        public async Task<bool> InitializeBaseSettings(LoginMessage msg)
        {
            try
            {
                bool isCleared = await LoginMessageRespositorySQL.ClearAll();
                await ActionMessageRespositorySQL.ClearAll();
                await CoordinateMessageRespositorySQL.ClearAll();

                // Log if there are any remaining messages in the database
                int actionCount = await ActionMessageRespositorySQL.MessageCount();
                // Only the login clear result decides whether seeding happens; these counts just
                // record rows that survived the action and coordinate clears.
                if (actionCount > 0)
                {
                    Insightful.Track("ActionMessagesExceedZero",
                        new Dictionary<string, string>() {
                            {"Count", actionCount.ToString()},
                        }
                    );
                }

                // Log if there are any remaining messages in the database
                int coordinateCount = await CoordinateMessageRespositorySQL.MessageCount();
                if (coordinateCount > 0)
                {
                    Insightful.Track("CoordinateMessagesExceedZero",
                     new Dictionary<string, string>() {
                            {"Count", coordinateCount.ToString()},
                    }
                    );
                }

                if (isCleared)
                {
                    bool isLoginMessageSaved = await LoginMessageRespositorySQL.AddOrUpdate(msg, false);

                    ActionMessage actionMessage = new ActionMessage()
                    {
                        EmployeeID = AppData.EmployeeId,
                        AuthToken = AppData.AuthToken,
                        DeviceId = msg.DeviceId,
                        RunId = msg.Ids.RunId,
                        SVClientId = msg.Ids.SVClientId,
                        VehicleId = msg.Ids.VehicleId
                    };

                    CoordinateMessage coordinateMessage = new CoordinateMessage()
                    {
                        EmployeeID = AppData.EmployeeId,
                        AuthToken = AppData.AuthToken,
                        DeviceId = msg.DeviceId,
                        VehicleId = msg.Ids.VehicleId,
                        RunId = msg.Ids.RunId,
                        SVClientId = msg.Ids.SVClientId
                    };

                    bool isActionMessageSaved = await ActionMessageRespositorySQL.AddOrUpdate(actionMessage);
                    bool isCoordinateSaved = await CoordinateMessageRespositorySQL.AddOrUpdate(coordinateMessage);

                    // Each save runs even if an earlier one failed; the combined result is false
                    // if any of them returned false.
                    return isLoginMessageSaved && isActionMessageSaved && isCoordinateSaved;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                Insightful.Report(e);
                return false;
            }
        }

        #endregion
    }
}
