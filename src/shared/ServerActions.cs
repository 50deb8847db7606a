/*
 * Defines the JSON-shaped data exchanged with the server for timekeeping lookups. A request names
 * a client, vehicle, employee and time window. A response carries shift and break rows or an error
 * message. All times travel as DateTime tick counts.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace galbevan.mobile3.shared
{
  public class TimeKeepingRequest
  {
    public int SVClientId { get; set; }
    public int VehicleId { get; set; }
    public int EmployeeId { get; set; }
    public long FromDateTime { get; set; }
    public long UntilDateTime { get; set; }

    /// <summary>
    /// Defaults the window to the current local day, from midnight today up to midnight tomorrow,
    /// expressed in ticks.
    /// </summary>
    public TimeKeepingRequest()
    {
      FromDateTime = DateTime.Today.Ticks;
      UntilDateTime = DateTime.Today.AddDays(1).Ticks;
    }
  }

  public class TimeKeepingRow
  {
    public enum Type { Shift, Break }

    public Type TimeType { get; set; }
    public int EmployeeId { get; set; }
    public long StartDateTime { get; set; }
    public long? EndDateTime { get; set; }
    public int StartVehicleId { get; set; }
    public int StartRunId { get; set; }
    public int? EndVehicleId { get; set; }
    public int? EndRunId { get; set; }
    public double? StartLat { get; set; }
    public double? StartLon { get; set; }
    public double? EndLat { get; set; }
    public double? EndLon { get; set; }

  }

  public class TimeKeepingResponse
  {
    public List<TimeKeepingRow> TimeKeepingRows { get; set; }
    public string ErrorMessage { get; set; }
  }
}
