/*
 * Defines the data shapes for a driver's run: the schedule the server returns, its events and
 * their list positions, plus phone numbers, canned replies, picture uploads and logoff details.
 * RunInfo is what ScheduleCommand receives and stores as DriverSchedule, and its constructor
 * starts the event, action-log and message lists empty. ScheduleEvent holds one stop's address,
 * timing, requirements and capture flags, and formats itself for display.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// ToString returns only MessageText, so a list of these shows the reply text.
    /// </summary>
    public class CannedMessage
    {
        public int MessageId { set; get; }
        public string MessageText { set; get; }

        public override string ToString()
        {
            return MessageText;
        }
    }

    public class PhoneNumber
    {
        public string Phone { get; set; }
        public string Heading { get; set; }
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
        public int DeviceId { set; get; }
        public int RunId { set; get; }
        public int SVClientId { set; get; }
        public int EmployeeId { set; get; }
        /// <summary>
        /// These coordinates are float, unlike the double coordinates elsewhere, so a value taken
        /// from a double keeps only about seven significant digits.
        /// </summary>
        public float Latitude { set; get; }
        public float Longitude { set; get; }
        public int? Odometer { set; get; }
        public long LogoffTime { set; get; }
        public string DriverSig { set; get; }
        public int VehicleId { set; get; }
        public string UserName { set; get; }
        public string DeviceToken { set; get; }
    }

    public class RunInfo
    {
        public int SVClientId { set; get; }
        public int RunId { set; get; }
        public int EmployeeId { set; get; }
        public int VehicleId { set; get; }
        /// <summary>
        /// ScheduleCommand copies this into AppData only while no device id is stored.
        /// </summary>
        public int DeviceId { set; get; }
        /// <summary>
        /// A non-empty value makes ScheduleCommand abort with this text as the error.
        /// </summary>
        public string ErrMsg { set; get; }
        public bool AllowAutoArrive { set; get; }
        public bool AllowDriverMove { set; get; }
        public double AutoArriveDistanceMiles { set; get; }
        public string DriverSigMessage { set; get; }
        /// <summary>
        /// ScheduleCommand may drop the first entry when it is an EndBreak and the driver is not on
        /// break locally.
        /// </summary>
        public List<ScheduleEvent> Events { set; get; }
        public List<ActionEvent> ActionEventLog { get; set; }
        public bool IsOnShift { set; get; }
        public bool IsOnBreak { set; get; }
        public long ShiftBeginTime { set; get; }
        public long BreakBeginTime { set; get; }
        public List<DispatchMessage> Messages { get; set; }
        public string RunName { get; set; }
        public string VehicleName { get; set; }


        public RunInfo()
        {
            Events = new List<ScheduleEvent>();
            ActionEventLog = new List<ActionEvent>();
            Messages = new List<DispatchMessage>();
        }
    }

    public class ScheduleEvent
    {
        public string Address { set; get; }
        public string Address1 { set; get; }
        public string City { set; get; }
        public string State { set; get; }
        public string Zip { set; get; }
        public string CustomerName { set; get; }
        public string Comment { set; get; }
        public string SpaceType { set; get; }
        public string EventName { set; get; }
        public int ServiceId { set; get; }
        public string TripGUID{ get; set; }
        public double Latitude { set; get; }
        public double Longitude { set; get; }
        public string SchTime { set; get; }
        public string EstTime { set; get; }
        public ScheduleEventType EventType { set; get; }
        public string Phone { set; get; }
        public string ArriveDateTime { set; get; }
        public string AuthNo { set; get; }
        public string Charges { set; get; }
        public string FundingSource { set; get; }
        public string AdditionalPassengers { set; get; }
        public bool RequiresOxegen { set; get; }
        public string OxygenQty { set; get; }
        public bool RequiresSignature { set; get; }
        public bool SignatureCaptured { set; get; }
        public bool RequiresOdometer { set; get; }
        public int Odometer { set; get; }
        public string GPSArriveDateTime { set; get; }
        public bool RequiresDriverSignature { set; get; }
        public string LocationName { set; get; }
        public string Miles { set; get; }
        /// <summary>
        /// Read-only alias for EventName, the same text ToString returns.
        /// </summary>
        public string Name { get { return EventName; } }
        public bool DriverSigCaptured { get; set; }
        public bool DriverAgreementSeen { get; set; }
        public bool PassengerAgreementSeen { get; set; }
        public string       PassengerAgreement { get; set; }
        public string       Other { get; set; }
        public string       Other1 { get; set; }
        public string       MobilePhone { get; set; }
        public string       PickUpPhone { get; set; }
        public string       DropOffPhone { get; set; }
        public string       HomePhone { get; set; }

        public override string ToString()
        {
            return EventName;
        }

        public string ToDestinationString()
        {
            // Joins the five parts with single spaces and skips none, and null parts become empty;
            // for example "1 Main St", "", "Town", "ST", "00000" give "1 Main St  Town ST 00000"
            // with a double space.
            return Address + " " + Address1 + " " + City + " " + State + " " + Zip;
        }
    }

    public class EventPosition
    {
        public ScheduleEvent TheEvent { get; set; }
        public int Position { get; set; }
        public override string ToString()
        {
            // With an event named "Pickup" at position 3 this gives "Pickup 3"; without an event,
            // just "3".
            if (TheEvent != null)
                return Convert.ToString(TheEvent) + " " + Convert.ToString(Position);
            else
                return Convert.ToString(Position);
        }
    }
}
