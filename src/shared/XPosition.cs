/*
 * Keeps the latest device position in a static slot and turns it into a stored coordinate event on
 * request. Location code writes CoordinateUtility.CurrentPosition. SaveCoordinateEvent copies that
 * position, or uses a zero point stamped with the current UTC ticks when none is set, and adds it
 * to the coordinate message looked up by AppData.EmployeeId.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace galbevan.mobile3.shared
{
    public class XPosition
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public double Speed { get; set; }

        public double Altitude { get; set; }

        public double AltitudeAccuracy { get; set; }

        public Int64 TimeStamp { get; set; }

        /// <summary>
        /// Copied into CoordinateEvent.Heading when an event is saved.
        /// </summary>
        public double Bearing { get; set; }
    }

    public static class CoordinateUtility
    {
        public static XPosition CurrentPosition { get; set; }

        public static async Task<bool> SaveCoordinateEvent()
        {
            try
            {
                var toCoordinateEvent = new Func<CoordinateEvent>(
                    delegate
                    {
                        // Even with no position, a zero point is still saved so the call produces
                        // a row; the tracked event records that this happened.
                        if (CurrentPosition == null)
                        {
                            Insightful.Track("LatestPositionNull");
                            return new CoordinateEvent
                            {
                                Latitude = 0,
                                Longitude = 0,
                                Accuracy = 0,
                                Speed = 0,
                                Altitude = 0,
                                TimeStamp = DateTime.UtcNow.Ticks,
                                Heading = 0
                            };
                        }

                        return new CoordinateEvent
                        {
                            Latitude = CurrentPosition.Latitude,
                            Longitude = CurrentPosition.Longitude,
                            Accuracy = CurrentPosition.Accuracy,
                            Speed = CurrentPosition.Speed,
                            Altitude = CurrentPosition.Altitude,
                            TimeStamp = CurrentPosition.TimeStamp,
                            Heading = CurrentPosition.Bearing
                        };
                    });

                CoordinateEvent coordEvent = toCoordinateEvent();

                // The coordinate message is found by employee id, so events from one employee
                // gather under one message.
                CoordinateMessage coordinateMessage = await CoordinateMessageRespositorySQL.GetById(AppData.EmployeeId);

                return await CoordinateMessageRespositorySQL.AddCoordinateEvent(coordinateMessage, coordEvent);
            }
            catch (Exception ex)
            {
                // Any exception is reported and yields false; true comes only from
                // AddCoordinateEvent returning true.
                Insightful.Report(ex);
            }

            return false;
        }
    }
}
