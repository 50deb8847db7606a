using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// The dispatch service calls: one method per call, each a JSON POST to
    /// GulpReplaced.BaseServiceUrl with the call's name filled in.
    /// </summary>
    public class ServiceCalls
    {
        private readonly RestService _service;

        /// <summary>
        /// Build the failure result of each response type, carrying the exception text.
        /// </summary>
        Func<bool, string, ServerResponse> createServerResponse = (isSuccess, msg) => new ServerResponse()
        {
            IsSuccess = isSuccess,
            Message = msg
        };
        Func<bool, string, LoginResponse> createLoginResponse = (isSuccess, msg) => new LoginResponse()
        {
            IsSuccess = isSuccess,
            ErrorMessage = msg
        };
        Func<bool, string, ActionMessageResponse> createActionMessageResponse = (isSuccess, msg) => new ActionMessageResponse()
        {
            serverResponse = new ServerResponse() { IsSuccess = isSuccess, Message = msg },
            // No schedule came back, so the sync must not take the schedule as emptied.
            Schedules = null
        };
        /// <summary>
        /// A failed schedule request gives null, which ScheduleCommand reports as a connection
        /// problem.
        /// </summary>
        Func<bool, string, RunInfo> createRunInfo = (isSuccess, msg) => null;

        public ServiceCalls()
        {
            _service = new RestService();
        }

        /// <summary>
        /// Posts the message to the named call and never throws: any exception is reported and
        /// turned into a failed response built by creator.
        /// </summary>
        public async Task<Response> RequestBuilder<Message, Response>(string actionName, Message message, Func<bool, string, Response> creator) where Response : new()
        {
            try
            {
                var url = string.Format(GulpReplaced.BaseServiceUrl, actionName);

                var resp = await _service.PostAsync<Response>(url, message);

                return resp;
            }
            catch (Exception err)
            {
                Insightful.Report(err);
                return creator(false, err.Message);
            }
        }

        public async Task<LoginResponse> Login(LoginMessage message)
        {
            return await RequestBuilder("Login", message, createLoginResponse);
        }

        public async Task<LoginResponse> InspectionLogin(LoginMessage message)
        {
            return await RequestBuilder("InspectionLogin", message, createLoginResponse);
        }

        public async Task<RunInfo> GetDriverSchedule(LoginMessage message)
        {
            return await RequestBuilder("GetDriverSchedule", message, createRunInfo);
        }

        public async Task<ActionMessageResponse> PostActionMessage(List<ActionMessage> messages)
        {
            return await RequestBuilder("PostActionMessage", messages, createActionMessageResponse);
        }

        public async Task<ServerResponse> PostDriverMessage(DriverMessage message)
        {
            return await RequestBuilder("PostDriverMessage", message, createServerResponse);
        }

        public async Task<ServerResponse> UploadPicture(PictureMessage message)
        {
            return await RequestBuilder("UploadPicture", message, createServerResponse);
        }

        /// <summary>
        /// True only when the server confirms the log-off.
        /// </summary>
        public async Task<bool> Logout(LogoffMessage message)
        {
            var resp = await RequestBuilder("Logout", message, createServerResponse);
            return resp != null && resp.IsSuccess;
        }
    }
}
