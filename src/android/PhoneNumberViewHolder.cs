/*
 * Binds one PhoneNumber to a cell inflated from phone_list_cell, showing its heading and number in
 * two text views. Init creates the controls from the view and Populate fills them, so Init must
 * run first.
 */
using galbevan.mobile3.shared;
using System;

namespace galbevan.mobile3.android
{
	public class PhoneNumberViewHolder : ViewHolder<PhoneNumber>
    {
        #region Controls
        public Android.Widget.TextView heading { get; private set; }
        public Android.Widget.TextView phone { get; private set; }
        #endregion

        public override void Init(Android.Views.View view)
        {
			try
			{
				this.CreateControls(view);
			}
			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
        }

        public override void Populate(PhoneNumber item)
        {
			try
			{
				heading.Text = item.Heading;
				phone.Text = item.Phone;
			}
			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
        }

        public override int CellResourceId { get { return Resource.Layout.phone_list_cell; } }

    }
}
