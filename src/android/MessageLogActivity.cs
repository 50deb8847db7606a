/*
 * Shows the dispatch message conversation and lets the user send typed or canned messages,
 * switching one screen between a message list and an editor. Each resume rebuilds the list from a
 * snapshot of the shared schedule view model's message queue, refills the canned message picker
 * and calls RegisterEvents, which pause balances with UnRegisterEvents. Every control event
 * arrives in ControlsHandler. It hands sending to SharedMessageViews.Send along with a callback
 * that resets the editor and reloads the list.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using galbevan.mobile3.shared;
using TransitionDrawable = Android.Graphics.Drawables.TransitionDrawable;

namespace galbevan.mobile3.android
{
    [Activity(Label = "Messages", Icon = "@drawable/app_icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
    public class MessageLogActivity : BaseActivity, IHandlers
    {

        /// <summary>
        /// When set, resume copies PrePendMessage into the editor, and the flag is also passed to
        /// every send.
        /// </summary>
        public Boolean IsDetailMessage { get; set; }
        public String PrePendMessage { get; set; }
        public ListView MessageConvoList { get; private set; }
        public Button view_messages { get; private set; }
        public Button send_message { get; private set; }
        public Button send { get; private set; }
        public Spinner cannedMessageList { get; private set; }
        public EditText txtMessage { get; private set; }

        /// <summary>
        /// Chooses the starting panel on resume: true shows the message list, false the editor.
        /// </summary>
        public Boolean IsAllMessages { get; set; }
        private Boolean isLoaded;
        private string[] messages;
        private MessageLogDataSource dataSource;

        //Fill in  fields for indicator of discconnection
        private Action<Activity> _indicateError;
        private Action<Activity> IndicateError { get { return _indicateError.MakeIndicateBogus(); } set { this._indicateError = value; } }

        /// <summary>
        /// Reads and writes the app-wide schedule view model, so changes made here are seen by any
        /// screen that uses AppData.ScheduleVM.
        /// </summary>
        public ScheduleViewModel VM
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.MessageLog);
                this.CreateBridge();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                this.CreateControls<MessageLogActivity>();
                this.RegisterEvents<MessageLogActivity>();

                // ToArray copies the queue as it is now. Messages queued later appear only when
                // the adapter is rebuilt, as the send callback does.
                this.dataSource = new MessageLogDataSource(this.LayoutInflater, VM.MessageQueue.ToArray());
                this.MessageConvoList.Adapter = this.dataSource;
                var returnedMsgs = AppData.LoginVM.CannedMessages.Select(x => x.MessageText).ToList();
                //The first message in the spinner drop down should never get sent...
                returnedMsgs.Insert(0, "SELECT MESSAGE");
                // Index 0 of messages is the placeholder, so spinner positions line up one-to-one
                // with this array. ControlsHandler relies on this to look up the chosen text.
                this.messages = returnedMsgs.ToArray();
                ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, this.messages);
                this.cannedMessageList.Adapter = adapter;
                if (this.IsDetailMessage)
                {
                    this.txtMessage.Text = this.PrePendMessage;
                }
                this.ToggleLayout(!IsAllMessages);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        protected override void OnPause()
        {
            try
            {
                // Balances the RegisterEvents call made on every resume, and runs before the base
                // pause.
                this.UnRegisterEvents<MessageLogActivity>();
                base.OnPause();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                this.MenuInflater.Inflate(Resource.Menu.Menu, menu);
                // The menu's disconnect indicator item is captured in IndicateError and applied
                // once right away. If anything here throws, the error is reported and false is
                // returned, so no menu is shown.
                this.IndicateError = menu.FindItem(Resource.Id.menu_indicate_disconnect).MakeIndicateError();
                this.IndicateError(this);
                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return false;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // Returns true whenever the shared helper finishes without throwing, which marks
                // every selection as handled.
                Helpers.OnOptionsItemSelected(this, item, null);
                return true;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return false;
        }

        /// <summary>
        /// Exactly one of the two panels is visible afterwards. The other is Gone, so it takes no
        /// layout space.
        /// </summary>
        private void ToggleLayout(Boolean editorVisible)
        {
            var layoutEditor = FindViewById<LinearLayout>(Resource.Id.messages_editor);
            var layoutList = FindViewById<LinearLayout>(Resource.Id.messages_scrollview);
            if (editorVisible)
            {
                layoutEditor.Visibility = ViewStates.Visible;
                layoutList.Visibility = ViewStates.Gone;
            }
            else
            {
                layoutEditor.Visibility = ViewStates.Gone;
                layoutList.Visibility = ViewStates.Visible;
            }
        }

        public override void OnBackPressed()
        {
            //Disable back button
            return;
        }

        /// <summary>
        /// The view and write buttons switch between the list and the editor. Send sends the typed
        /// text; picking a canned message sends it at once, while the placeholder at position 0 is
        /// never sent. A sent message clears the editor, puts the picker back on the placeholder and
        /// shows the updated list.
        /// </summary>
        public async void ControlsHandler(Object sender, EventArgs args)
        {
            try
            {
                // Built fresh on each event. It runs only if Send calls it.
                Action clearMessageBox = () =>
                {
                    this.txtMessage.Text = string.Empty;
                    this.cannedMessageList.SetSelection(0);
                    this.dataSource = new MessageLogDataSource(this.LayoutInflater, VM.MessageQueue.ToArray());
                    this.MessageConvoList.Adapter = this.dataSource;
                    this.ToggleLayout(false);
                };
                // Senders are matched by reference against the write button, the send button and
                // the spinner. Any other sender falls to the final branch and shows the list.
                if (sender == this.send_message)
                {
                    this.ToggleLayout(true);
                }
                else if (sender == this.send)
                {
                    await SharedMessageViews.Send(this.txtMessage.Text, VM, this.IsDetailMessage, clearMessageBox, this.ShowMessage2);
                }
                else if (sender == this.cannedMessageList)
                {
                    // The cast assumes the spinner event is ItemSelected, which is the event Ctrl
                    // hooks for a Spinner.
                    var position = ((AdapterView.ItemSelectedEventArgs)args).Position;
                    // Position 0 is the placeholder, so an event for it sends nothing. This
                    // includes an event raised by resetting the picker.
                    if (position > 0)
                    {
                        await SharedMessageViews.Send(this.messages[position], VM, this.IsDetailMessage, clearMessageBox, this.ShowMessage2);
                    }
                }
                else
                {
                    this.ToggleLayout(false);
                }
            }
            catch (Exception ex)
            {
                // The method is async void, so failures after an await land here rather than with
                // the caller, and they are only reported.
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Left empty: it fills the IHandlers long-click slot and does nothing on a long press.
        /// </summary>
        public void ControlsHandlerLongClick(Object sender, EventArgs args)
        {
        }
    }
}
