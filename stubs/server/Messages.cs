// Stands in for the dispatch server's wire types: the JSON bodies the app (src/shared) sends and
// reads, with the app's property names and types. Enums travel as numbers, as the app's
// Newtonsoft.Json writes them, so their member order follows the app's enums.
namespace galbevan.mobile3.server;

public enum ActionType { Arrive, Perform, AssistantPerform, CancelAtDoor, CancelNoShow, DriverReOrder, PassengerSignature, DriverSignature, GPSArrive, BeginShift, FinishShift, StartBreak, EndBreak, AckMessage }
public enum ScheduleEventType { PickUp, DropOff, BeginShift, FinishShift, StartBreak, EndBreak }
public enum PictureType { Driver, Vehicle }
public enum TestActionType { Unschedule }

public class ServerResponse { public bool IsSuccess { get; set; } public string Message { get; set; } }
public class Setting { public string Type { get; set; } public string Value { get; set; } public string Description { get; set; } }
public class PhoneNumber { public string Phone { get; set; } public string Heading { get; set; } }
public class CannedMessage { public int MessageId { get; set; } public string MessageText { get; set; } }

public class LoginIds
{
	public int Id { get; set; }
	public int LoginMessageId { get; set; }
	public string AuthToken { get; set; }
	public int EmployeeId { get; set; }
	public int RunId { get; set; }
	public int SVClientId { get; set; }
	public int VehicleId { get; set; }
}

public class ScheduleLogin
{
	public int Id { get; set; }
	public int LoginMessageId { get; set; }
	public string VehicleName { get; set; }
	public string RunName { get; set; }
	public int? Odometer { get; set; }
	public int DeviceId { get; set; }
	public long ForDate { get; set; }
	public string Version { get; set; }
}

public class LoginMessage
{
	public int Id { get; set; }
	public string UserName { get; set; }
	public string Password { get; set; }
	public int DeviceId { get; set; }
	public LoginIds Ids { get; set; }
	public ScheduleLogin LoginSchedule { get; set; }
	public string Version { get; set; }
	public bool IsAssistant { get; set; }
}

public class LoginResponse
{
	public int SVClientId { get; set; }
	public int EmployeeId { get; set; }
	public string AuthToken { get; set; }
	public string ErrorMessage { get; set; }
	public List<PhoneNumber> PhoneNumbers { get; set; } = new();
	public List<CannedMessage> CannedMessages { get; set; } = new();
	public bool IsSuccess { get; set; }
	public string TimeFormatString { get; set; }
	public List<Setting> Settings { get; set; } = new();
	public bool IsVehicleInspectionEnabled { get; set; }
	public string MobileDriverGPSUpdateSeconds { get; set; }
}

public class ActionEvent
{
	public int Id { get; set; }
	public int ActionMessageId { get; set; }
	public ActionType Type { get; set; }
	public long MessageDateTime { get; set; }
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public int ServiceId { get; set; }
	public string TripGUID { get; set; }
	public string DriverMessage { get; set; }
	public int Odometer { get; set; }
	public string Signature { get; set; }
}

public class CoordinateEvent
{
	public int Id { get; set; }
	public int CoordinateMessageId { get; set; }
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public double Accuracy { get; set; }
	public double Altitude { get; set; }
	public double AltitudeAccuracy { get; set; }
	public double Heading { get; set; }
	public double Speed { get; set; }
	public long TimeStamp { get; set; }
}

public class ActionMessage
{
	public int Id { get; set; }
	public int EmployeeID { get; set; }
	public string AuthToken { get; set; }
	public int DeviceId { get; set; }
	public int RunId { get; set; }
	public int SVClientId { get; set; }
	public string EventList { get; set; }
	public int VehicleId { get; set; }
	public long LocalOrderedBy { get; set; }
	public bool IsAssistant { get; set; }
	public List<ActionEvent> ActionEventList { get; set; } = new();
	public List<CoordinateEvent> CoordinateEvents { get; set; } = new();
}

public class ActionMessageResponse
{
	public ServerResponse serverResponse { get; set; }
	public List<ScheduleEvent> Schedules { get; set; }
	public List<int> AckSchChangeMessageTriggerIds { get; set; } = new();
	public List<int> AckDispatchMessageTriggerIds { get; set; } = new();
	public List<string> DispatchMessages { get; set; } = new();
	public List<int> SavedActionEventIds { get; set; } = new();
	public List<int> SavedCoordEventIds { get; set; } = new();
	public List<ActionEvent> ActionEventLog { get; set; } = new();
	public bool IsOnShift { get; set; }
	public bool IsOnBreak { get; set; }
	public long ShiftBeginTime { get; set; }
	public long BreakBeginTime { get; set; }
}

public class DispatchMessage
{
	public string Message { get; set; }
	public DateTime ReceiveTime { get; set; }
	public bool WasOutgoingMessage { get; set; }
}

public class RunInfo
{
	public int SVClientId { get; set; }
	public int RunId { get; set; }
	public int EmployeeId { get; set; }
	public int VehicleId { get; set; }
	public int DeviceId { get; set; }
	public string ErrMsg { get; set; }
	public bool AllowAutoArrive { get; set; }
	public bool AllowDriverMove { get; set; }
	public double AutoArriveDistanceMiles { get; set; }
	public string DriverSigMessage { get; set; }
	public List<ScheduleEvent> Events { get; set; } = new();
	public List<ActionEvent> ActionEventLog { get; set; } = new();
	public bool IsOnShift { get; set; }
	public bool IsOnBreak { get; set; }
	public long ShiftBeginTime { get; set; }
	public long BreakBeginTime { get; set; }
	public List<DispatchMessage> Messages { get; set; } = new();
	public string RunName { get; set; }
	public string VehicleName { get; set; }
}

public class ScheduleEvent
{
	public string Address { get; set; }
	public string Address1 { get; set; }
	public string City { get; set; }
	public string State { get; set; }
	public string Zip { get; set; }
	public string CustomerName { get; set; }
	public string Comment { get; set; }
	public string SpaceType { get; set; }
	public string EventName { get; set; }
	public int ServiceId { get; set; }
	public string TripGUID { get; set; }
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public string SchTime { get; set; }
	public string EstTime { get; set; }
	public ScheduleEventType EventType { get; set; }
	public string Phone { get; set; }
	public string ArriveDateTime { get; set; }
	public string AuthNo { get; set; }
	public string Charges { get; set; }
	public string FundingSource { get; set; }
	public string AdditionalPassengers { get; set; }
	public bool RequiresOxegen { get; set; }
	public string OxygenQty { get; set; }
	public bool RequiresSignature { get; set; }
	public bool SignatureCaptured { get; set; }
	public bool RequiresOdometer { get; set; }
	public int Odometer { get; set; }
	public string GPSArriveDateTime { get; set; }
	public bool RequiresDriverSignature { get; set; }
	public string LocationName { get; set; }
	public string Miles { get; set; }
	public bool DriverSigCaptured { get; set; }
	public bool DriverAgreementSeen { get; set; }
	public bool PassengerAgreementSeen { get; set; }
	public string PassengerAgreement { get; set; }
	public string Other { get; set; }
	public string Other1 { get; set; }
	public string MobilePhone { get; set; }
	public string PickUpPhone { get; set; }
	public string DropOffPhone { get; set; }
	public string HomePhone { get; set; }
}

public class DriverMessage
{
	public int SVClientId { get; set; }
	public long TimeStamp { get; set; }
	public string MessageText { get; set; }
	public int RunId { get; set; }
	public string UserName { get; set; }
	public int VehicleId { get; set; }
	public int ServiceId { get; set; }
}

public class PictureMessage
{
	public PictureType PictureType { get; set; }
	public int SVClientId { get; set; }
	public int ObjectId { get; set; }
	public string Comment { get; set; }
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public string ImageBase64String { get; set; }
}

public class LogoffMessage
{
	public int DeviceId { get; set; }
	public int RunId { get; set; }
	public int SVClientId { get; set; }
	public int EmployeeId { get; set; }
	public float Latitude { get; set; }
	public float Longitude { get; set; }
	public int? Odometer { get; set; }
	public long LogoffTime { get; set; }
	public string DriverSig { get; set; }
	public int VehicleId { get; set; }
	public string UserName { get; set; }
	public string DeviceToken { get; set; }
}

// autotest bodies (src/shared/tests)
public class GetUnscheduledTripsMessage { public int SVClientId { get; set; } public string ForDate { get; set; } }
public class ScheduleTrip { public ScheduleEvent PickupEvent { get; set; } public ScheduleEvent DropoffEvent { get; set; } }
public class GetUnscheduledTripsResponse { public List<ScheduleTrip> TripList { get; set; } = new(); public ServerResponse Response { get; set; } }
public class TestSchAction { public int SVClientId { get; set; } public int ServiceId { get; set; } public string RunName { get; set; } public TestActionType ActionType { get; set; } public int? RunId { get; set; } }
public class SendMessageMessage { public int SVClientId { get; set; } public int RunId { get; set; } public string MessageText { get; set; } }
