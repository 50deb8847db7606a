/*
 * Adapts an array of dispatch messages to a ListView. Each row shows the message text and receive
 * time, in a layout picked by whether the message was outgoing. Errors are reported and answered
 * with fallback values instead of being thrown.
 */
using System;
using System.Linq;

using Android.Views;
using Android.Widget;
using Android.App;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    public class MessageLogDataSource : BaseAdapter<DispatchMessage>
    {
        LayoutInflater inflator;
        public DispatchMessage[] Items { get; set; }

        public MessageLogDataSource(LayoutInflater inflator, DispatchMessage[] items)
        {
            this.Items = items;
            this.inflator = inflator;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                DispatchMessage item = this.Items[position];

                var view = convertView;
                // convertView is never reused. A new row is inflated on every call, so a recycled
                // view with the other direction's layout is never shown for a message.
                if (item.WasOutgoingMessage)
                {
                    view = inflator.Inflate(Resource.Layout.MessageLogItemOutgoing, null);
                }
                else
                {
                    view = inflator.Inflate(Resource.Layout.MessageLogItem, null);
                }
                var txtMessage = view.FindViewById<TextView>(Resource.Id.txtMessage);
                txtMessage.Text = item.Message;
                var txtMesageTime = view.FindViewById<TextView>(Resource.Id.txtMsgTime);
                txtMesageTime.Text = item.ReceiveTime.ToString();
                return view;
            }
            catch (Exception e)
            {
                Insightful.Report(e);
            }

            // Reached only after an exception has been reported; the list then gets null for this
            // row.
            return null; //It should never hit this point
        }

        public override int Count
        {
            get
            {
                try
                {
                    return this.Items.Count();
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }
                // -1 is returned when counting fails, for example when Items is null.
                return -1;
            }
        }

        public override DispatchMessage this[int index]
        {
            get
            {
                try
                {
                    return this.Items[index];
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }

                // An out-of-range index is reported and answered with null rather than an
                // exception.
                return null; // should never reach here.
            }
        }
    }
}
