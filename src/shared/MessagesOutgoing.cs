/*
 * Defines the records the app keeps in SQLite and sends to the server: action messages with their
 * events, coordinate batches, login data and acknowledgements. SQLite attributes mark
 * auto-increment primary keys and [Ignore] properties, which get no column, and each child type
 * carries an id field named after its parent type. LoginMessage also serves as the live login
 * object: PopulateFromLoginResponse fills its Ids, and ClearLogin wipes the password and session
 * parts.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// One recorded driver action with its position, time, trip and any odometer, message or
    /// signature captured.
    /// </summary>
    public class ActionEvent
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ActionMessageId { get; set; }
        public ActionType Type { get; set; }
        public long MessageDateTime { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int ServiceId { get; set; }
        public string TripGUID { get; set; }
        public string DriverMessage { get; set; }
        public Int32 Odometer { get; set; }
        public string Signature { get; set; }
    }

    public class ActionMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Int32 EmployeeID { get; set; }
        public string AuthToken { get; set; }
        public Int32 DeviceId { get; set; }
        public Int32 RunId { get; set; }
        public Int32 SVClientId { get; set; }
        /// <summary>
        /// Of the event data, only this string is a column; ActionEventList and CoordinateEvents
        /// are [Ignore]d.
        /// </summary>
        public string EventList { get; set; }
        public int VehicleId { get; set; }
        /// <summary>
        /// Set to UtcNow.Ticks at construction, so a message built later gets a larger value; two
        /// built in the same tick tie.
        /// </summary>
        public long LocalOrderedBy { get; set; }

        public bool IsAssistant { get; set; }

        [Ignore]
        public List<ActionEvent> ActionEventList { get; set; }
        [Ignore]
        public List<CoordinateEvent> CoordinateEvents { get; set; }



        /// <summary>
        /// Both lists are non-null from construction onward.
        /// </summary>
        public ActionMessage()
        {
            ActionEventList = new List<ActionEvent>();
            CoordinateEvents = new List<CoordinateEvent>();
            LocalOrderedBy = DateTime.UtcNow.Ticks;
        }
    }

    public class CoordinateMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Int32 EmployeeID { get; set; }
        public string AuthToken { get; set; }
        public Int32 DeviceId { get; set; }
        public int VehicleId { get; set; }
        public Int32 RunId { get; set; }
        public Int32 SVClientId { get; set; }
        [Ignore]
        public List<CoordinateEvent> CoordinateEvents { get; set; }

        public CoordinateMessage()
        {
            CoordinateEvents = new List<CoordinateEvent>();
        }

    }

    /// <summary>
    /// Only UserName, Password and DeviceId are columns; Ids, LoginSchedule, Version and
    /// IsAssistant are ignored, so a stored row holds none of them.
    /// </summary>
    public class LoginMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public Int32 DeviceId { get; set; }
        [Ignore]
        public LoginIds Ids { get; set; }
        [Ignore]
        public ScheduleLogin LoginSchedule { get; set; }
        [Ignore]
        public string Version { get; set; }

        [Ignore]
        public bool IsAssistant { get; set; }
        /// <summary>
        /// Keeps UserName and DeviceId and drops the password and the session-specific parts.
        /// </summary>
        public void ClearLogin()
        {
            Password = string.Empty;
            Ids = null;
            LoginSchedule = null;
        }

        /// <summary>
        /// Takes the employee, client and token of a successful login into Ids and returns this
        /// message, which then serves as the login object.
        /// </summary>
        public LoginMessage PopulateFromLoginResponse(LoginResponse response)
        {
            // Replaces any earlier Ids, so RunId and VehicleId start at 0 until ScheduleCommand
            // fills them.
            Ids = new LoginIds
            {
                AuthToken = response.AuthToken,
                EmployeeId = response.EmployeeId,
                SVClientId = response.SVClientId
            };
            return this;
        }
    }

    /// <summary>
    /// Filled in two steps: token, employee and client at sign-in, then run and vehicle after the
    /// schedule loads.
    /// </summary>
    public class LoginIds
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int LoginMessageId { get; set; }
        public string AuthToken { get; set; }
        public Int32 EmployeeId { get; set; }
        public Int32 RunId { get; set; }
        public Int32 SVClientId { get; set; }
        public Int32 VehicleId { get; set; }
    }

    public class ScheduleLogin
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int LoginMessageId { get; set; }
        public string VehicleName { get; set; }
        public string RunName { get; set; }
        public int? Odometer { get; set; }
        public Int32 DeviceId { get; set; }
        /// <summary>
        /// Ticks, either caller-supplied or the current UTC time in ScheduleCommand;
        /// InspectionLogin leaves it 0.
        /// </summary>
        public long ForDate { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Carries no SQLite attributes, so it is only a transfer shape.
    /// </summary>
    public class MessageAcknowledgement
    {
        public string AuthToken { get; set; }
        public int MessageId { get; set; }
        public int SVClientId { get; set; }
        public int RunId { get; set; }
        public int VehicleId { get; set; }
        public int EmployeeId { get; set; }
        public int DeviceId { get; set; }
    }

    public class CoordinateEvent
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int CoordinateMessageId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public double Altitude { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        /// <summary>
        /// SaveCoordinateEvent fills this with UtcNow.Ticks when no position is known; otherwise it
        /// copies the position's TimeStamp as it is.
        /// </summary>
        public Int64 TimeStamp { get; set; }
    }
}
