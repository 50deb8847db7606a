// Stands in for the dispatch server's data and rules: clients, employees, vehicles, runs and trips
// seeded from data.json (trip times are "HH:mm" on a day counted from the load date), and what each
// call does to them. Callers hold the lock on this object.
using System.Globalization;
using System.Text.Json;

namespace galbevan.mobile3.server;

public class Client
{
	public int SVClientId { get; set; }
	public string Name { get; set; }
	public string TimeFormatString { get; set; }
	public string MobileDriverGPSUpdateSeconds { get; set; }
	public string DriverSigMessage { get; set; }
	public bool AllowAutoArrive { get; set; }
	public bool AllowDriverMove { get; set; }
	public double AutoArriveDistanceMiles { get; set; }
	public List<PhoneNumber> PhoneNumbers { get; set; } = new();
	public List<CannedMessage> CannedMessages { get; set; } = new();
	public List<Employee> Employees { get; set; } = new();
	public List<Vehicle> Vehicles { get; set; } = new();
	public List<Run> Runs { get; set; } = new();
	/// <summary>Every trip of the client; RunId null means unscheduled.</summary>
	public List<Trip> Trips { get; set; } = new();
}

public class Employee
{
	public int EmployeeId { get; set; }
	public string UserName { get; set; }
	public string Password { get; set; }
	public bool IsVehicleInspectionEnabled { get; set; }
	public List<Setting> Settings { get; set; } = new();
	// time keeping
	public List<ActionEvent> Log { get; } = new();
	public bool IsOnShift { get; set; }
	public bool IsOnBreak { get; set; }
	public long ShiftBeginTime { get; set; }
	public long BreakBeginTime { get; set; }
}

public class Vehicle
{
	public int VehicleId { get; set; }
	public string Name { get; set; }
}

public class Run
{
	public int RunId { get; set; }
	public string Name { get; set; }
	public int? EmployeeId { get; set; }
	public int? VehicleId { get; set; }
	/// <summary>The conversation with dispatch, both ways.</summary>
	public List<DispatchMessage> Messages { get; } = new();
	/// <summary>Dispatch messages and schedule changes for the app, delivered once with a trigger id.</summary>
	public List<Notice> Notices { get; } = new();
}

public class Notice
{
	public int TriggerId { get; set; }
	public string Text { get; set; }
	public bool IsScheduleChange { get; set; }
	public bool Delivered { get; set; }
	public bool Acknowledged { get; set; }
}

public class Trip
{
	public string TripGUID { get; set; }
	public int? RunId { get; set; }
	/// <summary>Days after the load date (0 = today).</summary>
	public int Day { get; set; }
	public string Name { get; set; }
	public string CustomerName { get; set; }
	public string Phone { get; set; }
	public string MobilePhone { get; set; }
	public string HomePhone { get; set; }
	public string SpaceType { get; set; }
	public string FundingSource { get; set; }
	public string AuthNo { get; set; }
	public string Charges { get; set; }
	public string Miles { get; set; }
	public string Comment { get; set; }
	public string AdditionalPassengers { get; set; }
	public bool RequiresOxegen { get; set; }
	public string OxygenQty { get; set; }
	public string PassengerAgreement { get; set; }
	public Stop Pickup { get; set; }
	public Stop Dropoff { get; set; }
	public string CancelledAs { get; set; }
	public IEnumerable<Stop> Stops => new[] { Pickup, Dropoff };
}

public class Stop
{
	public int ServiceId { get; set; }
	/// <summary>Scheduled time, "HH:mm".</summary>
	public string Time { get; set; }
	public string LocationName { get; set; }
	public string Address { get; set; }
	public string Address1 { get; set; }
	public string City { get; set; }
	public string State { get; set; }
	public string Zip { get; set; }
	public string Phone { get; set; }
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public bool RequiresSignature { get; set; }
	public bool RequiresDriverSignature { get; set; }
	public bool RequiresOdometer { get; set; }
	// progress
	public bool Done { get; set; }
	public double Order { get; set; }
	public string ArriveDateTime { get; set; }
	public string GPSArriveDateTime { get; set; }
	public bool SignatureCaptured { get; set; }
	public bool DriverSigCaptured { get; set; }
	public string Signature { get; set; }
	public string DriverSignature { get; set; }
	public int Odometer { get; set; }
}

public class StoredPicture
{
	public PictureType PictureType { get; set; }
	public int ObjectId { get; set; }
	public string Comment { get; set; }
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public string Format { get; set; }
	public byte[] Bytes { get; set; }
}

public class StoredCoordinate
{
	public int EmployeeId { get; set; }
	public int RunId { get; set; }
	public CoordinateEvent Coordinate { get; set; }
}

public class ServerState
{
	public List<Client> Clients { get; set; } = new();
	public DateTime LoadDate { get; private set; }
	/// <summary>Auth token → employee.</summary>
	public Dictionary<string, Employee> Sessions { get; } = new();
	public List<ActionEvent> Actions { get; } = new();
	public List<StoredCoordinate> Coordinates { get; } = new();
	public List<DriverMessage> DriverMessages { get; } = new();
	public List<StoredPicture> Pictures { get; } = new();
	public List<LogoffMessage> Logoffs { get; } = new();
	int _nextDeviceId = 9001;
	int _nextTriggerId = 1;

	public static ServerState Load(string dataFile)
	{
		var state = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(dataFile), DispatchServer.Json);
		state.LoadDate = DateTime.Today;
		foreach (var trip in state.Clients.SelectMany(c => c.Trips))
			foreach (var stop in trip.Stops)
				stop.Order = (state.At(trip, stop) - state.LoadDate).TotalMinutes;
		return state;
	}

	const string Expired = "Your sign-in has expired. Please sign in again.";
	static ServerResponse Ok(string message) => new() { IsSuccess = true, Message = message };
	static ServerResponse Fail(string message) => new() { IsSuccess = false, Message = message };
	static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
	static string Stamp(long utcTicks) => new DateTime(utcTicks, DateTimeKind.Utc).ToLocalTime().ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);

	Client ClientOf(int id) => Clients.FirstOrDefault(c => c.SVClientId == id);
	Client ClientOf(Employee e) => Clients.First(c => c.Employees.Contains(e));
	Employee Session(string token) => token != null && Sessions.TryGetValue(token, out var e) ? e : null;
	DateTime At(Trip trip, Stop stop) => LoadDate.AddDays(trip.Day) + TimeSpan.Parse(stop.Time, CultureInfo.InvariantCulture);
	(Trip trip, Stop stop) FindStop(Client client, int serviceId) =>
		client.Trips.SelectMany(t => t.Stops.Select(s => (t, s))).FirstOrDefault(x => x.s.ServiceId == serviceId);

	ScheduleEvent ToEvent(Client client, Trip t, Stop s)
	{
		var time = At(t, s).ToString(client.TimeFormatString ?? "h:mm tt", CultureInfo.InvariantCulture);
		return new ScheduleEvent
		{
			Address = s.Address, Address1 = s.Address1, City = s.City, State = s.State, Zip = s.Zip,
			CustomerName = t.CustomerName, Comment = t.Comment, SpaceType = t.SpaceType, EventName = t.Name ?? t.CustomerName,
			ServiceId = s.ServiceId, TripGUID = t.TripGUID, Latitude = s.Latitude, Longitude = s.Longitude,
			SchTime = time, EstTime = time, EventType = s == t.Pickup ? ScheduleEventType.PickUp : ScheduleEventType.DropOff,
			Phone = s.Phone ?? t.Phone, ArriveDateTime = s.ArriveDateTime, AuthNo = t.AuthNo, Charges = t.Charges,
			FundingSource = t.FundingSource, AdditionalPassengers = t.AdditionalPassengers, RequiresOxegen = t.RequiresOxegen,
			OxygenQty = t.OxygenQty, RequiresSignature = s.RequiresSignature, SignatureCaptured = s.SignatureCaptured,
			RequiresOdometer = s.RequiresOdometer, Odometer = s.Odometer, GPSArriveDateTime = s.GPSArriveDateTime,
			RequiresDriverSignature = s.RequiresDriverSignature, LocationName = s.LocationName, Miles = t.Miles,
			DriverSigCaptured = s.DriverSigCaptured, PassengerAgreement = t.PassengerAgreement, MobilePhone = t.MobilePhone,
			PickUpPhone = t.Pickup.Phone, DropOffPhone = t.Dropoff.Phone, HomePhone = t.HomePhone,
		};
	}

	/// <summary>The run's stops for the day not yet done, in run order; an End Break first while the driver is on break.</summary>
	List<ScheduleEvent> Events(Client client, Run run, int day, Employee driver)
	{
		var events = client.Trips.Where(t => t.RunId == run.RunId && t.Day == day)
			.SelectMany(t => t.Stops.Where(s => !s.Done).Select(s => (t, s)))
			.OrderBy(x => x.s.Order).Select(x => ToEvent(client, x.t, x.s)).ToList();
		if (day == 0 && driver != null && driver.IsOnBreak)
		{
			var began = new DateTime(driver.BreakBeginTime, DateTimeKind.Utc).ToLocalTime().ToString(client.TimeFormatString ?? "h:mm tt", CultureInfo.InvariantCulture);
			events.Insert(0, new ScheduleEvent { EventName = "End Break", EventType = ScheduleEventType.EndBreak, SchTime = began, EstTime = began });
		}
		return events;
	}

	// Newest first: the app puts each new entry at the top of the log it shows.
	List<ActionEvent> TodaysLog(Employee e) =>
		e.Log.Where(a => new DateTime(a.MessageDateTime, DateTimeKind.Utc).ToLocalTime().Date == DateTime.Today)
			.OrderByDescending(a => a.MessageDateTime).ToList();

	Notice Queue(Run run, string text, bool isScheduleChange)
	{
		var notice = new Notice { TriggerId = _nextTriggerId++, Text = text, IsScheduleChange = isScheduleChange };
		run.Notices.Add(notice);
		return notice;
	}

	// ---- /MediDrive5 ----

	public LoginResponse Login(LoginMessage m)
	{
		var employee = Clients.SelectMany(c => c.Employees).FirstOrDefault(e => Same(e.UserName, m.UserName) && e.Password == m.Password);
		if (employee == null)
			return new LoginResponse { IsSuccess = false, ErrorMessage = "The user name or password is incorrect." };
		var client = ClientOf(employee);
		var token = Guid.NewGuid().ToString("N");
		Sessions[token] = employee;
		return new LoginResponse
		{
			IsSuccess = true, SVClientId = client.SVClientId, EmployeeId = employee.EmployeeId, AuthToken = token,
			PhoneNumbers = client.PhoneNumbers, CannedMessages = client.CannedMessages, TimeFormatString = client.TimeFormatString,
			Settings = employee.Settings, IsVehicleInspectionEnabled = employee.IsVehicleInspectionEnabled,
			MobileDriverGPSUpdateSeconds = client.MobileDriverGPSUpdateSeconds,
		};
	}

	public LoginResponse InspectionLogin(LoginMessage m)
	{
		var employee = Session(m.Ids?.AuthToken);
		if (employee == null)
			return new LoginResponse { ErrorMessage = Expired };
		var client = ClientOf(employee);
		var vehicleName = m.LoginSchedule?.VehicleName;
		if (!client.Vehicles.Any(v => Same(v.Name, vehicleName)))
			return new LoginResponse { ErrorMessage = $"Vehicle {vehicleName} was not found." };
		return new LoginResponse { IsSuccess = true, SVClientId = client.SVClientId, EmployeeId = employee.EmployeeId, AuthToken = m.Ids.AuthToken };
	}

	public RunInfo GetDriverSchedule(LoginMessage m)
	{
		var employee = Session(m.Ids?.AuthToken);
		if (employee == null)
			return new RunInfo { ErrMsg = Expired };
		var client = ClientOf(employee);
		var login = m.LoginSchedule;
		if (string.IsNullOrWhiteSpace(login?.RunName) || string.IsNullOrWhiteSpace(login.VehicleName))
			return new RunInfo { ErrMsg = "Both the run and the vehicle are needed." };
		var run = client.Runs.FirstOrDefault(r => Same(r.Name, login?.RunName));
		if (run == null)
			return new RunInfo { ErrMsg = $"Run {login.RunName} was not found." };
		var vehicle = client.Vehicles.FirstOrDefault(v => Same(v.Name, login.VehicleName));
		if (vehicle == null)
			return new RunInfo { ErrMsg = $"Vehicle {login.VehicleName} was not found." };
		var date = login.ForDate > 0 ? new DateTime(login.ForDate, DateTimeKind.Utc).ToLocalTime().Date : DateTime.Today;
		var day = (int)(date - LoadDate).TotalDays;
		if (day == 0)
		{
			run.EmployeeId = employee.EmployeeId;
			run.VehicleId = vehicle.VehicleId;
			run.Notices.ForEach(n => n.Delivered = true);
		}
		return new RunInfo
		{
			SVClientId = client.SVClientId, RunId = run.RunId, EmployeeId = employee.EmployeeId, VehicleId = vehicle.VehicleId,
			DeviceId = m.DeviceId != 0 ? m.DeviceId : _nextDeviceId++,
			AllowAutoArrive = client.AllowAutoArrive, AllowDriverMove = client.AllowDriverMove,
			AutoArriveDistanceMiles = client.AutoArriveDistanceMiles, DriverSigMessage = client.DriverSigMessage,
			Events = Events(client, run, day, employee), ActionEventLog = TodaysLog(employee),
			IsOnShift = employee.IsOnShift, IsOnBreak = employee.IsOnBreak,
			ShiftBeginTime = employee.ShiftBeginTime, BreakBeginTime = employee.BreakBeginTime,
			Messages = day == 0 ? run.Messages.ToList() : new List<DispatchMessage>(), RunName = run.Name, VehicleName = vehicle.Name,
		};
	}

	public ActionMessageResponse PostActionMessage(List<ActionMessage> messages)
	{
		Func<string, ActionMessageResponse> fail = text => new ActionMessageResponse { serverResponse = Fail(text) };
		if (messages.Count == 0)
			return fail("No action messages were sent.");
		foreach (var m in messages)
		{
			var e = Session(m.AuthToken);
			if (e == null)
				return fail(Expired);
			var c = ClientOf(e);
			if (!c.Runs.Any(r => r.RunId == m.RunId))
				return fail($"Run {m.RunId} was not found.");
			if (!c.Vehicles.Any(v => v.VehicleId == m.VehicleId))
				return fail($"Vehicle {m.VehicleId} was not found.");
		}
		var response = new ActionMessageResponse();
		Employee employee = null;
		Client client = null;
		Run run = null;
		foreach (var m in messages)
		{
			employee = Session(m.AuthToken);
			client = ClientOf(employee);
			run = client.Runs.First(r => r.RunId == m.RunId);
			foreach (var action in (m.ActionEventList ?? new()).OrderBy(a => a.MessageDateTime))
			{
				Apply(client, run, employee, action);
				Actions.Add(action);
				response.SavedActionEventIds.Add(action.Id);
			}
			foreach (var coordinate in m.CoordinateEvents ?? new())
			{
				Coordinates.Add(new StoredCoordinate { EmployeeId = employee.EmployeeId, RunId = run.RunId, Coordinate = coordinate });
				response.SavedCoordEventIds.Add(coordinate.Id);
			}
		}
		foreach (var notice in run.Notices.Where(n => !n.Delivered))
		{
			notice.Delivered = true;
			if (notice.IsScheduleChange)
				response.AckSchChangeMessageTriggerIds.Add(notice.TriggerId);
			else
			{
				response.DispatchMessages.Add(notice.Text);
				response.AckDispatchMessageTriggerIds.Add(notice.TriggerId);
			}
		}
		response.serverResponse = Ok($"Saved {response.SavedActionEventIds.Count} actions and {response.SavedCoordEventIds.Count} coordinates.");
		response.Schedules = Events(client, run, 0, employee);
		response.ActionEventLog = TodaysLog(employee);
		response.IsOnShift = employee.IsOnShift;
		response.IsOnBreak = employee.IsOnBreak;
		response.ShiftBeginTime = employee.ShiftBeginTime;
		response.BreakBeginTime = employee.BreakBeginTime;
		return response;
	}

	void Apply(Client client, Run run, Employee employee, ActionEvent action)
	{
		var (trip, stop) = FindStop(client, action.ServiceId);
		if (stop != null && action.Odometer != 0)
			stop.Odometer = action.Odometer;
		switch (action.Type)
		{
			case ActionType.Arrive when stop != null:
				stop.ArriveDateTime = Stamp(action.MessageDateTime);
				break;
			case ActionType.GPSArrive when stop != null:
				stop.GPSArriveDateTime ??= Stamp(action.MessageDateTime);
				break;
			case ActionType.Perform or ActionType.AssistantPerform when stop != null:
				stop.Done = true;
				break;
			case ActionType.CancelAtDoor or ActionType.CancelNoShow:
				trip ??= client.Trips.FirstOrDefault(t => t.TripGUID == action.TripGUID);
				if (trip != null)
				{
					trip.CancelledAs = action.Type.ToString();
					foreach (var s in trip.Stops)
						s.Done = true;
				}
				break;
			case ActionType.DriverReOrder when stop != null:
				stop.Order = client.Trips.Where(t => t.RunId == trip.RunId).SelectMany(t => t.Stops).Min(s => s.Order) - 1;
				break;
			case ActionType.PassengerSignature when stop != null:
				stop.SignatureCaptured = true;
				stop.Signature = action.Signature;
				break;
			case ActionType.DriverSignature when stop != null:
				stop.DriverSigCaptured = true;
				stop.DriverSignature = action.Signature;
				break;
			case ActionType.BeginShift:
				employee.IsOnShift = true;
				employee.ShiftBeginTime = action.MessageDateTime;
				employee.Log.Add(action);
				break;
			case ActionType.FinishShift:
				employee.IsOnShift = employee.IsOnBreak = false;
				employee.Log.Add(action);
				break;
			case ActionType.StartBreak:
				employee.IsOnBreak = true;
				employee.BreakBeginTime = action.MessageDateTime;
				employee.Log.Add(action);
				break;
			case ActionType.EndBreak:
				employee.IsOnBreak = false;
				employee.Log.Add(action);
				break;
			case ActionType.AckMessage:
				var ids = (action.DriverMessage ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				foreach (var notice in run.Notices.Where(n => ids.Contains(n.TriggerId.ToString())))
					notice.Acknowledged = true;
				break;
		}
	}

	/// <summary>The run a message goes to or comes from; the failure (unknown client or run, no text) else null.</summary>
	ServerResponse MessageRun(int clientId, int runId, string text, out Run run)
	{
		var client = ClientOf(clientId);
		run = client?.Runs.FirstOrDefault(r => r.RunId == runId);
		if (client == null)
			return Fail($"Client {clientId} was not found.");
		if (run == null)
			return Fail($"Run {runId} was not found.");
		return string.IsNullOrWhiteSpace(text) ? Fail("Message cannot be empty.") : null;
	}

	public ServerResponse PostDriverMessage(DriverMessage m)
	{
		if (MessageRun(m.SVClientId, m.RunId, m.MessageText, out var run) is ServerResponse failed)
			return failed;
		run.Messages.Add(new DispatchMessage
		{
			Message = m.MessageText, WasOutgoingMessage = true,
			ReceiveTime = m.TimeStamp > 0 ? new DateTime(m.TimeStamp, DateTimeKind.Utc).ToLocalTime() : DateTime.Now,
		});
		DriverMessages.Add(m);
		return Ok("Message received.");
	}

	public ServerResponse UploadPicture(PictureMessage m)
	{
		var client = ClientOf(m.SVClientId);
		if (client == null)
			return Fail($"Client {m.SVClientId} was not found.");
		var isDriver = m.PictureType == PictureType.Driver;
		if (isDriver ? !client.Employees.Any(e => e.EmployeeId == m.ObjectId) : !client.Vehicles.Any(v => v.VehicleId == m.ObjectId))
			return Fail($"{(isDriver ? "Employee" : "Vehicle")} {m.ObjectId} was not found.");
		byte[] bytes;
		try { bytes = Convert.FromBase64String(m.ImageBase64String ?? ""); }
		catch (FormatException) { return Fail("The picture is not valid base64."); }
		var format = bytes.Length > 8 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G' ? "png"
			: bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF ? "jpeg" : null;
		if (format == null)
			return Fail("The picture is not a PNG or JPEG image.");
		Pictures.Add(new StoredPicture { PictureType = m.PictureType, ObjectId = m.ObjectId, Comment = m.Comment, Latitude = m.Latitude, Longitude = m.Longitude, Format = format, Bytes = bytes });
		return Ok("Picture saved.");
	}

	public ServerResponse Logout(LogoffMessage m)
	{
		var client = ClientOf(m.SVClientId);
		var employee = client?.Employees.FirstOrDefault(e => e.EmployeeId == m.EmployeeId);
		if (employee == null)
			return Fail($"Employee {m.EmployeeId} was not found.");
		var tokens = Sessions.Where(s => s.Value == employee).Select(s => s.Key).ToList();
		if (tokens.Count == 0)
			return Fail("You are not signed in.");
		tokens.ForEach(t => Sessions.Remove(t));
		foreach (var run in client.Runs.Where(r => r.EmployeeId == employee.EmployeeId))
			run.EmployeeId = run.VehicleId = null;
		Logoffs.Add(m);
		return Ok("Signed out.");
	}

	// ---- /autotest ----

	public GetUnscheduledTripsResponse GetUnscheduledTrips(GetUnscheduledTripsMessage m)
	{
		var client = ClientOf(m.SVClientId);
		if (client == null)
			return new GetUnscheduledTripsResponse { Response = Fail($"Client {m.SVClientId} was not found.") };
		var date = DateTime.Today;
		if (!string.IsNullOrWhiteSpace(m.ForDate) && !DateTime.TryParse(m.ForDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			return new GetUnscheduledTripsResponse { Response = Fail($"ForDate {m.ForDate} is not a date.") };
		var day = (int)(date.Date - LoadDate).TotalDays;
		return new GetUnscheduledTripsResponse
		{
			Response = Ok(""),
			TripList = client.Trips.Where(t => t.RunId == null && t.Day == day && t.CancelledAs == null)
				.Select(t => new ScheduleTrip { PickupEvent = ToEvent(client, t, t.Pickup), DropoffEvent = ToEvent(client, t, t.Dropoff) }).ToList(),
		};
	}

	public ServerResponse PerformScheduleAction(TestSchAction m)
	{
		var client = ClientOf(m.SVClientId);
		if (client == null)
			return Fail($"Client {m.SVClientId} was not found.");
		if (m.ActionType != TestActionType.Unschedule)
			return Fail($"Action {m.ActionType} is not supported.");
		var (trip, _) = FindStop(client, m.ServiceId);
		if (trip == null)
			return Fail($"Service {m.ServiceId} was not found.");
		var run = client.Runs.FirstOrDefault(r => r.RunId == trip.RunId);
		if (run == null)
			return Fail($"Service {m.ServiceId} is not on a run.");
		trip.RunId = null;
		Queue(run, $"Trip {trip.Name ?? trip.CustomerName} was removed from run {run.Name}.", true);
		return Ok($"Trip unscheduled from run {run.Name}.");
	}

	public ServerResponse SendMessage(SendMessageMessage m)
	{
		if (MessageRun(m.SVClientId, m.RunId, m.MessageText, out var run) is ServerResponse failed)
			return failed;
		run.Messages.Add(new DispatchMessage { Message = m.MessageText, ReceiveTime = DateTime.Now, WasOutgoingMessage = false });
		Queue(run, m.MessageText, false);
		return Ok("Message queued.");
	}
}
