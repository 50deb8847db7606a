/*
 * Captures a signature in landscape for the action given by ActionType and saves it as a base64
 * PNG through the SharedSignatureViews save flow. OnResume fills in the agreement, sets the title
 * and replaces the signature pad with a fresh one. The save menu item passes isBlank and DoSave to
 * SaveAction, and DoSave awaits whatever save delegate it is handed. After a successful save,
 * FinishShift leads to the schedule list and every other action to event details. Back does
 * nothing, and view-model notifications update the error indicator and the loading state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using galbevan.mobile3.shared;
using Newtonsoft.Json;

using static galbevan.mobile3.shared.SharedSignatureViews;

using Xamarin.Controls;
using Android.Graphics;

namespace galbevan.mobile3.android
{
	[Activity(Label = "Signature Capture", Icon = "@drawable/app_icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class SignatureActivity : BaseActivity, IHandlers
	{
		#region Properties
		#region Binding
		public ActionType ActionType { get; set; }
		/// <summary>
		/// DoSave invokes this with the result of every completed save, whether it succeeded or
		/// failed.
		/// </summary>
		public Action<bool> UponSaveActionSuccess { get; set; }
		/// <summary>
		/// Once set, the value is kept across resumes; only an empty value is filled from
		/// SharedSignatureViews.Agreement.
		/// </summary>
		public string Agreement { get; set; }
		public string Objections { get; set; }
		public ActionEvent ActionEvent { get; set; }
		#endregion

		/// <summary>
		/// Replaced on every OnResume, and isBlank and DoSave read whichever pad is current.
		/// </summary>
		private SignaturePadView signature;

		private Action<Activity> _indicateError;

		private Action<Activity> IndicateError
		{
			get
			{
				return _indicateError.MakeIndicateBogus();
			}
			set
			{
				_indicateError = value;
			}
		}

		public ScheduleViewModel VM
		{
			get
			{
				return AppData.ScheduleVM;
			}
			set
			{
				AppData.ScheduleVM = value;
			}
		} 
		#endregion

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);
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
				this.RegisterEvents();


				Agreement = string.IsNullOrEmpty(Agreement) ? SharedSignatureViews.Agreement(ActionType, VM) : Agreement;
				this.Title = SignatureCaptionText(ActionType, VM);

				// A new pad replaces the last one on every resume, so returning to this screen
				// starts with an empty signature.
				((ViewGroup)signature?.Parent)?.RemoveView(signature);
				// On the first resume signature is null, so the null-conditional operators above
				// skip the removal. On later resumes the previous pad is detached, so the content
				// view holds one pad at a time.
				signature = new SignaturePadView(this);

				signature.Caption.Text = SignatureCaptionText(ActionType, VM);
				signature.Caption.SetTypeface(Typeface.Serif, TypefaceStyle.BoldItalic);
				signature.Caption.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);

				signature.SignaturePrompt.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);

				signature.BackgroundColor = Color.White;
				signature.StrokeColor = Color.Black;
				signature.StrokeWidth = 10;

				var layout = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				// OnCreate sets no layout, so this pad, sized to match the parent both ways,
				// becomes the screen's content.
				this.AddContentView(signature, layout);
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
				this.UnRegisterEvents();
				base.OnPause();
			}
			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
		}

		protected override void OnDestroy()
		{
			try
			{
				ActivityBridge.FinishedLoading = null;

				base.OnDestroy();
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
				MenuInflater.Inflate(Resource.Menu.event_change_menu, menu);

				IndicateError = Helpers.MakeIndicateError(
				menu.FindItem(Resource.Id.menu_item_error));
				IndicateError(this);
				return base.OnCreateOptionsMenu(menu);
			}

			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
			// Unlike the other screens, an exception here still returns true, so the menu is still
			// shown.
			return true;
		}

		/// <summary>
		/// The save item hands the pad to the shared save, which calls DoSave unless it is blank.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			try
			{
				// Save starts the shared save flow. The item is then also passed to Helpers, so
				// the common handling runs for it too.
				if (item.ItemId == Resource.Id.save)
				{
					SaveAction(VM, isBlank, DoSave, this.ShowMessage2);
				}
				Helpers.OnOptionsItemSelected(this, item, null);
				return true;
			}
			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
			return false;
		}

		public override void OnBackPressed()
		{
		}

		#region IHandlers
		public void ViewEventHandler(object e, EventArgs args)
		{
			try
			{
				if (args is System.ComponentModel.PropertyChangedEventArgs)
				{
					switch (((System.ComponentModel.PropertyChangedEventArgs)args).PropertyName)
					{
						case "IndicateError":
							IndicateError(this);
							break;
						case "IsLoading":
							Helpers.IfIsLoading(VM, this);
							break;
					}

				}
			}
			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
		}

		public void ControlsHandler(object sender, EventArgs args)
		{
		}

		public void ControlsHandlerLongClick(object sender, EventArgs args)
		{

		}

		#endregion IHandlers

		private void StartNextScreen()
		{
			// Detaches this screen's handler from the shared view model before leaving, so it no
			// longer receives property changes.
			VM.PropertyChanged -= ViewEventHandler;
			if (ActionType == ActionType.FinishShift)
			{
				StartActivity(typeof(ScheduleListActivity));
			}
			else
			{
				StartActivity(typeof(EventDetailActivity));
			}
			Finish();
		}

		/// <summary>
		/// Reads the current pad, so it is valid only after OnResume has created one.
		/// </summary>
		private bool isBlank() => this.signature.IsBlank;

		/// <summary>
		/// Because this is async void, the caller continues as soon as the first await yields. The
		/// outcome shows only through UponSaveActionSuccess and the navigation.
		/// </summary>
		private async void DoSave(Func<ActionType,string,string,string,ActionEvent, Task<bool>> saveAction)
		{
			using (var stream = new System.IO.MemoryStream())
			{
				var img = signature.GetImage();
				// PNG is lossless, so Bitmap.Compress ignores the quality value of 90.
				img.Compress(Bitmap.CompressFormat.Png, 90, stream);
				var data = stream.ToArray();
				var result64 = Convert.ToBase64String(data);
				// The image goes to the save delegate as a base64 string, together with the
				// agreement, the objections and the action event.
				var success = await saveAction(ActionType, result64, this.Agreement, this.Objections, this.ActionEvent);
				UponSaveActionSuccess?.Invoke(success);
				// On failure the screen stays open with the current pad, so the user can try to
				// save again.
				if (success)
				{
					StartNextScreen();
				}
			}
		}
	}
}
