/*
 * Persists an employee's login as three linked rows: a LoginMessage, its ScheduleLogin, and a
 * LoginIds row that maps the employee to the message. Reading walks from LoginIds to the message,
 * then to the schedule, and returns null unless all three exist. Saving writes the message first
 * and stamps its Id into both children. Clearing deletes children before messages. Failures are
 * reported or tracked through Insightful and come back as null or false.
 */
using Android.Content;
using Android.Database;
using SQLite;
using galbevan.mobile3.android;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
    public static class LoginMessageRespositorySQL
    {
        private static MediConnectionManager db { get { return DbManager.Instance.Data; } }

        /// <summary>
        /// Returns the first stored message without its schedule or ids attached, or null when the
        /// table is empty or reading fails.
        /// </summary>
        public static async Task<LoginMessage> GetFirstItem()
        {
            var ret = await Task.Run(() =>
            {
                try
                {
                    return db.Table<LoginMessage>().ToList().FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                    return null;
                }
            });

            return ret;
        }

        public static async Task<LoginMessage> GetById(int employeeId)
        {
            // Breadcrumb string extended at each step and sent under plusPlus if an exception is
            // reported; for example "0123" means the failure came while loading the message by id.
            string trackLog = "0";
            var ret = await Task.Run(() =>
            {
                try
                {
                    trackLog += "1";
                    // The employee is found through LoginIds, not the message, so a message with
                    // no mapping row cannot be loaded this way.
                    var loginIds = db.Table<LoginIds>().ToList().FirstOrDefault(x => x.EmployeeId == employeeId);
                    trackLog += "2";
                    if (loginIds != null)
                    {
                        trackLog += "3";
                        var tmpMsg = db.Table<LoginMessage>().ToList().FirstOrDefault(x => x.Id == loginIds.LoginMessageId);
                        trackLog += "4";
                        if (tmpMsg != null)
                        {
                            trackLog += "5";
                            tmpMsg.Ids = loginIds;
                            trackLog += "6";
                            // A message without its schedule counts as missing: the method tracks
                            // it and returns null instead of a partial login.
                            tmpMsg.LoginSchedule = db.Table<ScheduleLogin>().ToList().FirstOrDefault(x => x.LoginMessageId == loginIds.LoginMessageId);
                            if (tmpMsg.LoginSchedule != null)
                            {
                                trackLog += "7";
                                return tmpMsg;
                            }
                            else
                            {
                                trackLog += "7.5";
                                Insightful.Track("LoginGetByIdLoginMessageScheduleLoginNull");
                                return null;
                            }
                        }
                        else
                        {
                            trackLog += "8";
                            Insightful.Track("LoginGetByIdLoginMessageNull");
                            return null;
                        }
                    }
                    else
                    {
                        trackLog += "9";
                        Insightful.Track("LoginGetByIdLoginIdsNull");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> ndic = new Dictionary<string, string>() { { "plusPlus", trackLog } };
                    Insightful.Report(ex, ndic);
                }
                // Reached only after an exception, since every branch in the try returns.
                Insightful.Track("LoginMessageGetByIdReturnsNull");
                return null;
            });

            return ret;
        }

        /// <summary>
        /// Counts rows written for the message and its two children; a complete save affects 3 and
        /// only then returns true. With isLogout the expected total is 1, so a logout save that
        /// rewrites the message and both children reaches 3 and returns false.
        /// </summary>
        public static async Task<bool> AddOrUpdate(LoginMessage item, bool isLogout = false)
        {
            var ret = await Task.Run(() =>
            {
                try
                {
                    if (item != null)
                    {
                        int affected = 0;
                        if (item.Id == 0)
                        {
                            affected += db.Insert(item);
                        }
                        else
                        {
                            affected += db.Update(item);
                        }
                        // Children get the message's Id after the message is written; for a new
                        // message that is whatever the insert left on item.Id.
                        if (item.LoginSchedule != null)
                        {
                            item.LoginSchedule.LoginMessageId = item.Id;
                            if (item.LoginSchedule.Id == 0)
                                affected += db.Insert(item.LoginSchedule);
                            else
                                affected += db.Update(item.LoginSchedule);
                        }
                        else
                        {
                            Insightful.Track("InsertableLoginScheduleNull");
                        }

                        if (item.Ids != null)
                        {
                            item.Ids.LoginMessageId = item.Id;
                            if (item.Ids.Id == 0)
                                affected += db.Insert(item.Ids);
                            else
                                affected += db.Update(item.Ids);
                        }
                        else
                        {
                            Insightful.Track("InsertableLoginIdsNull");
                        }
                        if (isLogout)
                            return affected == 1;
                        return affected == 3;
                    }
                    else
                    {
                        Insightful.Track("InsertableLoginMessageNull");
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
        /// Deletes schedules and id mappings before messages, each as its own statement; a failure
        /// part-way is reported and returns false, with the earlier deletes kept.
        /// </summary>
        public static async Task<bool> ClearAll()
        {
            var ret = await Task.Run(() =>
            {

                try
                {
                    db.DeleteAll<ScheduleLogin>();
                    db.DeleteAll<LoginIds>();
                    db.DeleteAll<LoginMessage>();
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

        /// <summary>
        /// Loads the employee's login, clears it and saves it back in logout mode; with no full login
        /// stored there is nothing to clear.
        /// </summary>
        public static async Task<bool> Logout(int employeeId)
        {
            // The async lambda makes Task.Run hand back the inner Task<bool>, so awaiting it
            // yields the save result directly.
            var ret = await Task.Run(async () =>
            {
                var login = await GetById(employeeId);
                if (login != null)
                {
                    login.ClearLogin();
                    return await AddOrUpdate(login, true);
                }
                return true;
            });

            return ret;
        }


    }
}
