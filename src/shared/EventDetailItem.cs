/*
 * Describes one row in an event's detail list: the action that tapping it triggers, the icon
 * beside it, and its label, sub-label and description text.
 */
using System;

namespace galbevan.mobile3.shared
{
    public class EventDetailItem
    {
        /// <summary>
        /// Each member names what tapping a detail row does in the event screen; None marks a row
        /// that only shows information.
        /// </summary>
        public enum Action
        {
            Information,
            Address,
            HomePhone,
            MobilePhone,
            PickUpPhone,
            DropOffPhone,
            Sig,
            DriverSig,
            Arrive,
            Perform,
            MakeNext,
            Odometer,
            Cancel,
            TodaysSchedule,
            DispatchMessage,
            LogoutSignature,
            EndBreak,
            StartBreak,
            DriverAgreement,
            AssistantPerform,
            BeginShift,
            FinishShift,
            PassengerAgreement,
            None
        }

        /// <summary>
        /// Picks the image drawn beside a row. As in Action, members take their numbers by position
        /// (CheckMark 0 through DispatchMessage 10), so inserting a member shifts every later
        /// value.
        /// </summary>
        public enum IconType
        {
            CheckMark,
            Map,
            Phone,
            SMS,
            MakeNext,
            None,
            Signature,
            Oxygen,
            Odometer,
            Cancel,
            DispatchMessage
        }

        public int Id { get; set; }

        /// <summary>
        /// Inside this class, Action names the nested enum, not System.Action.
        /// </summary>
        public Action ItemAction { get; set; }

        public IconType IconImageType { get; set; }

        public string Lable { get; set; }

        public string SubLable { get; set; }

        public string Description { get; set; }
    }
}
