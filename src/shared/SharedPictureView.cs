/*
 * Uploads a chosen image as Base64 text with the current position and reports the outcome through
 * the supplied callbacks.
 */
using System;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
	public static class SharedPictureView
	{
		public static async Task Upload(string imageString,
		                                PictureType pictureType,
		                                ScheduleViewModel VM,
		                                Action<string, string> showMessage,
		                                Action onSuccess)
		{
			// An empty image string stops with an error before any upload.
			if (!String.IsNullOrEmpty(imageString))
			{
				// Without a known position the message carries latitude and longitude 0.
				var hasNoPosition = CoordinateUtility.CurrentPosition == null;
				// ObjectId is the employee for a driver picture, the vehicle otherwise.
				var message = new PictureMessage
				{
					PictureType = pictureType,
					SVClientId = VM.DriverSchedule.SVClientId,
					ObjectId = pictureType == PictureType.Driver ?
					                            VM.DriverSchedule.EmployeeId : VM.DriverSchedule.VehicleId,
					Latitude = hasNoPosition ? 0 : CoordinateUtility.CurrentPosition.Latitude,
					Longitude = hasNoPosition ? 0 : CoordinateUtility.CurrentPosition.Longitude,
					ImageBase64String = imageString
				};
				var isSuccess = await VM.UploadPicture(message);
				// onSuccess runs after the Saved message, and only when the upload reports
				// success.
				if (isSuccess)
				{
					showMessage("Saved!", "Image has been uploaded");
					onSuccess();
				}
				else
				{
					showMessage("Error", "There was an issue uploading the image");
				}
			}
			else
			{
				showMessage("Error", "Image has not been selected");
			}
		}
	}
}
