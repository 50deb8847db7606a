/*
 * Stores coordinate messages and their coordinate events in the local database reached through
 * DbManager.Instance.Data. Each event points to its message through CoordinateMessageId. Saving a
 * message writes its events with that id, and reading a message attaches its events back. Clean-up
 * removes messages that no event references. Several methods report exceptions through Insightful
 * and return false or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
    public static class CoordinateMessageRespositorySQL
    {
        private static MediConnectionManager db { get { return DbManager.Instance.Data; } }

        /// <summary>
        /// Contains no await, so the table is read on the caller's thread and the task is already
        /// complete when returned.
        /// </summary>
        public static async Task<int> MessageCount()
        {
            return db.Table<CoordinateMessage>().ToList().Count();
        }

        /// <summary>
        /// Deletes, in one transaction, every message whose Id appears in no event's
        /// CoordinateMessageId; exceptions are not caught here and fault the returned task.
        /// </summary>
        public static async Task<bool> ClearIfNoEvents()
        {
            var ret = await Task.Run(() =>
            {
                var tmpMessageIds = db.Table<CoordinateMessage>().ToList().Select(x => x.Id).ToList();
                var currentEventMsgIds = db.Table<CoordinateEvent>().ToList().Select(x => x.CoordinateMessageId).ToList();
                var emptyMessageIds = tmpMessageIds.Except(currentEventMsgIds).ToList();
                db.RunInTransaction(() =>
                {
                    emptyMessageIds.ToList().ForEach(id => db.Delete<CoordinateMessage>(id));
                });

                return true;
            });
            return ret;
        }

        public static async Task<bool> ClearAll()
        {
            var ret = await Task.Run(() =>
            {
                var tmpMessageIds = db.Table<CoordinateMessage>().ToList().Select(x => x.Id).ToList();
                db.RunInTransaction(() =>
                {
                    tmpMessageIds.ToList().ForEach(id => db.Delete<CoordinateMessage>(id));
                });

                return true;
            });
            return ret;
        }

        /// <summary>
        /// Matches on EmployeeID, not the row Id: the first message for that employee comes back
        /// with its events loaded; no match is tracked and returns null, and an exception is
        /// reported and also returns null.
        /// </summary>
        public static async Task<CoordinateMessage> GetById(int employeeId)
        {
            var ret = await Task.Run(() =>
            {
                try
                {
                    var tmp = db.Table<CoordinateMessage>().ToList().FirstOrDefault(x => x.EmployeeID == employeeId);
                    if (tmp != null)
                        tmp.CoordinateEvents = db.Table<CoordinateEvent>().ToList().Where(x => x.CoordinateMessageId == tmp.Id).ToList();
                    else
                        Insightful.Track("GetByIdNullCoordinateMessage");
                    return tmp;
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }
                return null;
            });

            return ret;
        }

        /// <summary>
        /// Links the event to the message's Id before inserting; a null message returns false
        /// without inserting.
        /// </summary>
        public static async Task<bool> AddCoordinateEvent(CoordinateMessage coorMsg, CoordinateEvent coordEvent)
        {
            var ret = await Task.Run(() =>
            {
                try
                {
                    if (coorMsg != null)
                    {
                        coordEvent.CoordinateMessageId = coorMsg.Id;
                        db.Insert(coordEvent);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }
                return false;
            });

            return ret;
        }

        /// <summary>
        /// An Id of 0 means insert, anything else update; events then receive item.Id as it stands
        /// after that write. True only when one message row and one row per list entry were
        /// affected; null entries count in the list but write nothing, so a list holding a null
        /// returns false.
        /// </summary>
        public static async Task<bool> AddOrUpdate(CoordinateMessage item)
        {
            if (item == null) return false;
            var ret = await Task.Run(() =>
            {
                int affectedCoord = 0;
                if (item.Id == 0)
                {
                    affectedCoord = db.Insert(item);
                }
                else
                {
                    affectedCoord = db.Update(item);
                }


                if (item.CoordinateEvents != null)
                {
                    int affectedEvents = 0;

                    foreach (var coordEvent in item.CoordinateEvents)
                    {
                        if (coordEvent != null)
                        {
                            coordEvent.CoordinateMessageId = item.Id;
                            if (coordEvent.Id == 0)
                                affectedEvents += db.Insert(coordEvent);
                            else
                                affectedEvents += db.Update(coordEvent);
                        }
                    }
                    return affectedCoord == 1 && item.CoordinateEvents.Count == affectedEvents;
                }

                return affectedCoord == 1;
            });
            return ret;
        }

        /// <summary>
        /// Deletes each event by primary key without a transaction, so a failure part-way keeps
        /// earlier deletes; a null list throws inside the try and yields false.
        /// </summary>
        public static async Task<bool> ClearEvents(List<int> events)
        {
            var ret = await Task.Run(() =>
            {
                try
                {
                    events.ForEach(x => db.Delete<CoordinateEvent>(x));
                    return true;
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }
                return false;
            });

            return ret;
        }
    }
}
