/*
 * Shape of the server's reply to a sign-in, plus the type, value and description Setting entries
 * it carries.
 */
using System;
using System.Collections.Generic;

namespace galbevan.mobile3.shared
{
	public class Setting
	{
		public string Type { get; set; }
		public string Value { get; set; }
		public string Description { get; set; }
	}

	public class LoginResponse
    {
        public int SVClientId { get; set; }
        public int EmployeeId { get; set; }
        public string AuthToken { get; set; }
        public string ErrorMessage { get; set; }
        public List<PhoneNumber> PhoneNumbers { get; set; }
        public List<CannedMessage> CannedMessages { get; set; }
        public bool IsSuccess { get; set; }
        public string TimeFormatString { get; set; }
        public List<Setting> Settings { get; set; }
        public bool IsVehicleInspectionEnabled { get; set; }
        public string MobileDriverGPSUpdateSeconds { get; set; }

        /// <summary>
        /// Every list starts empty, so an instance whose lists are never assigned hands out empty
        /// collections, not null.
        /// </summary>
        public LoginResponse()
        {
            PhoneNumbers = new List<PhoneNumber>();
            CannedMessages = new List<CannedMessage>();
            Settings = new List<Setting>();
        }
    }
}
