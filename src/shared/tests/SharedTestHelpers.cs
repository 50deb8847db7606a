/*
 * Test helpers hold lazily created service clients and keep a local model of unscheduled trips and
 * scheduled run events in step with the server. UnscheduleTrips posts one unschedule action per
 * event and asserts that all succeeded. It then merges those events into the unscheduled list
 * through AddJustUnscheduled. CorrectUnscheduled and CorrectScheduled then remove the overlap
 * between the two views. Seeded shuffle and sample helpers produce repeatable random subsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared.tests
{
    public static class SharedTestHelpers
    {
        static TestServiceCalls _testService;
        public static TestServiceCalls TestService
        {
            get
            {
                // Created on first read; assigning null makes the next read create a fresh
                // instance. The same applies to AppService.
                if (_testService == null)
                {
                    _testService = new TestServiceCalls();
                }
                return _testService;
            }
            set
            {
                _testService = value;
            }
        }

        static ServiceCalls _appService;
        public static ServiceCalls AppService
        {
            get
            {
                if (_appService == null)
                {
                    _appService = new ServiceCalls();
                }
                return _appService;
            }
            set
            {
                _appService = value;
            }
        }

        public static GetUnscheduledTripsResponse AddJustUnscheduled(GetUnscheduledTripsResponse unscheduled, List<ScheduleEvent> justUnscheduled)
        {
            justUnscheduled.ForEach(A =>
            {
                // Matches on ServiceId against either side of a trip, and only the first match is
                // updated. The event type picks the side, and any type other than DropOff is
                // treated as a pickup. Example: a Pickup event with ServiceId 7 and a trip whose
                // dropoff has ServiceId 7 means that trip's PickupEvent is replaced.
                var existing = unscheduled.TripList.Where(B => B.DropoffEvent.ServiceId == A.ServiceId || B.PickupEvent.ServiceId == A.ServiceId).ToList();
                if (existing.Any())
                {
                    var x = existing.First();
                    if (A.EventType == ScheduleEventType.DropOff)
                    {
                        x.DropoffEvent = A;
                    }
                    else
                    {
                        x.PickupEvent = A;
                    }
                }
                else
                {
                    //It Didn't exist in unscheduled, so make one
                    if (A.EventType == ScheduleEventType.DropOff)
                    {
                        // The other side gets an empty ScheduleEvent so it is never null, since
                        // the filters below read ServiceId and TripGUID from both sides.
                        unscheduled.TripList.Add(new ScheduleTrip { DropoffEvent = A, PickupEvent = new ScheduleEvent() });
                    }
                    else
                    {
                        unscheduled.TripList.Add(new ScheduleTrip {  DropoffEvent = new ScheduleEvent(), PickupEvent = A});
                    }
                }
            });

            return unscheduled;
        }


        public static GetUnscheduledTripsResponse CorrectUnscheduled(GetUnscheduledTripsResponse unscheduled, RunInfo scheduled)
        {
            // Keeps only trips where neither event's ServiceId appears among the scheduled events;
            // with no scheduled events, every trip is kept.
            unscheduled.TripList = unscheduled.TripList.Where(a => scheduled.Events.All(b => b.ServiceId != a.DropoffEvent.ServiceId && b.ServiceId != a.PickupEvent.ServiceId))
                .ToList();

            return unscheduled;
        }

        public static RunInfo CorrectScheduled(RunInfo scheduled, GetUnscheduledTripsResponse unscheduled)
        {
            // Matching here uses TripGUID, not ServiceId: a scheduled event is dropped if its
            // TripGUID equals either side of any unscheduled trip.
            scheduled.Events = scheduled.Events
               .Where(a => unscheduled.TripList.All(b => a.TripGUID != b.DropoffEvent.TripGUID && a.TripGUID != b.PickupEvent.TripGUID))
                .ToList();

            return scheduled;
        }

         public static IEnumerable<TSource> DistinctBy<TSource, TKey>
       (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // Add returns false for a key already seen, so the first element per key is kept
                // and source order is preserved. Filtering is lazy and happens during enumeration.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }


        public static IEnumerable<T> SeededShuffle<T>(this IEnumerable<T> source, int seed)
        {
            var deterministic = new Random(seed);
            // Same seed gives the same order on the first enumeration. Keys are drawn lazily from
            // the same Random, so enumerating the result again gives a different order.
            var o = source.OrderBy(item => deterministic.Next());
            return o;
        }


        public static IEnumerable<T> SeededSample<T>(this IEnumerable<T> source, int seed)
        {
            var r = new Random(seed);
            var list = source.ToList();
            // A second Random with the same seed picks the count from 0 up to Count minus 1, so
            // the whole list is never taken. Example: 5 items yields 0 to 4 items, and an empty
            // list yields none.
            var o = list.SeededShuffle(seed).Take(r.Next(0, list.Count()));
            return o;
        }




        public static GetUnscheduledTripsResponse UnscheduleTrips(
            TestServiceCalls testService,
            LoginMessage loginMessage,
            GetUnscheduledTripsResponse unscheduled,
            List<ScheduleEvent> toUnschedule,
            Action<bool> assertTrue)
        {
            var justUnscheduled = toUnschedule.Select(A =>
            {
                var unschAction = new TestSchAction
                {
                    SVClientId = loginMessage.Ids.SVClientId,
                    ServiceId = A.ServiceId,
                    RunName = "LEL",
                    ActionType = TestActionType.Unschedule
                };

                // Each request is waited on synchronously, so actions are posted one at a time in
                // list order.
                var respo = Task.Run(async () =>
                {
                    var resp = await testService.PostPerformScheduleAction(unschAction);
                    return resp;
                }).GetAwaiter().GetResult();

                if (respo.IsSuccess)
                {
                    return A;
                }
                else
                {
                    // A failed action becomes null, which the assertion below detects before the
                    // merge.
                    return null;
                }

            }).ToList();
            assertTrue(justUnscheduled.All(item => item != null));

            unscheduled = AddJustUnscheduled(unscheduled, justUnscheduled);
            return unscheduled;
        }
    }
}
