/*
 * Saves objects as JSON text in isolated-storage files and reads them back, on a background task
 * or synchronously. Each file read or write holds the instance's own lockFiles. Serializing on
 * save, and deserializing in the synchronous read, hold AppData.LockScheduleCollection. Failures
 * are reported, and the caller gets a new T or false.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using galbevan.mobile3.shared;
using SQLite;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;

namespace galbevan.mobile3.shared
{
    public class LocalStorageService
    {
		/// <summary>
		/// Each instance has its own lock, so file access is serialized only among calls on the
		/// same instance.
		/// </summary>
		object _lockFiles = new object ();

		/// <summary>
		/// Created with the service, and again should it be set to null, so a null lock object
		/// never reaches a lock statement.
		/// </summary>
		object lockFiles
		{
			get 
			{
				if (_lockFiles == null)
					_lockFiles = new object ();
				return _lockFiles;
			}
			set
			{
				_lockFiles = value;
			}
		}

		public T GetIsolatedStorageSync<T> (string contentName) where T : new ()
		{
			var data = string.Empty;

			try
			{
				using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication ())
				{
					if (isoStore.FileExists (contentName))
					{
						lock (lockFiles)
						{
							using (var isoStream = isoStore.OpenFile (contentName, FileMode.Open))
							{
								using (StreamReader reader = new StreamReader (isoStream))
								{
									data = reader.ReadToEnd ();
									reader.Close ();
								}
							}
						}

						// Deserializing happens under the shared collection lock, after the file
						// lock is released.
						lock (AppData.LockScheduleCollection) {
							return JsonConvert.DeserializeObject<T> (data);
						}
					}
				}
			}
			catch (Exception ex) {
				Insightful.Report (ex);
			}


			// Reached when the file is missing or any step threw, so callers get an empty default
			// instead of an exception.
			return new T ();
		}

		public Task<T> GetIsolatedStorage<T> (string contentName) where T : new ()
		{

			// Created cold; the task runs only once Start is called below, and awaiting it before
			// that would never finish.
			var result = new Task<T> (() => {
				try
				{
					using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication ())
					{
							if (isoStore.FileExists (contentName))
							{
								try
								{
									lock(lockFiles)
									{
										var isoStream = isoStore.OpenFile (contentName, FileMode.Open);
										using (StreamReader reader = new StreamReader (isoStream))
										{
											var json = reader.ReadToEnd ();
											reader.Close ();
											return JsonConvert.DeserializeObject<T> (json);
										}
									}
								}
								catch (Exception ex) {
									Insightful.Report (ex);
								}
							}
					}
				}
				catch (Exception ex) {
					Insightful.Report (ex);
				}

				return new T ();
			});



			result.Start ();
			return result;

		}

		/// <summary>
		/// Takes no lock and catches nothing, so storage errors reach the caller.
		/// </summary>
		public void DeleteIsolatedStorage(string contentName)
		{
			using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication ())
			{
				if (isoStore.FileExists (contentName))
				{
					isoStore.DeleteFile (contentName);
				}
			}
		}

		public Task<bool> SaveIsolatedStorage<T>(string contentName, Object obj)
		{

			var result = new Task<bool> (() => {
				try
				{
					string data;
					// Holding this lock keeps the shared schedule data from changing while it is
					// turned into JSON.
					lock (AppData.LockScheduleCollection) {
						data = JsonConvert.SerializeObject (obj);
					}


					using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication ())
					{
						lock (lockFiles) {
							// FileMode.Create truncates an existing file, so each save replaces
							// the whole content.
							using (var isoStream = isoStore.OpenFile (contentName, FileMode.Create))
							{
								using (StreamWriter writer = new StreamWriter (isoStream))
								{
									writer.Write (data);
									writer.Flush ();
									writer.Close ();
									return true;
								}
							}
						}
					}
				}
				catch (Exception ex) {
					Insightful.Report (ex);
				}

				return false;
			});



			result.Start ();
			return result;

		}
        

    }
}
