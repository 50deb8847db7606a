/*
 * Holds the trip list and server response for an unscheduled-trips call; the parameterless
 * constructor gives an empty list and a failed response, the other sets only Response.
 */
using System;
using System.Collections.Generic;

namespace galbevan.mobile3.shared.tests
{
    public class GetUnscheduledTripsResponse
    {
        public List<ScheduleTrip> TripList { get; set; }

        public ServerResponse Response { get; set; }

        public GetUnscheduledTripsResponse(bool isSuccess, String message)
        {
            Response = new ServerResponse() { IsSuccess = isSuccess, Message = message };
        }
        public GetUnscheduledTripsResponse()
        {
            TripList = new List<ScheduleTrip>();
            Response = new ServerResponse() { IsSuccess = false, Message = String.Empty };
        }
    }
}
