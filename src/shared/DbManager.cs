using SQLite;
using System;

namespace galbevan.mobile3.shared
{
	//OTHERWISE YOU WILL GET CONCURRENCY ERROR - TECHNICALLY WE CAN BYPASS THIS, BUT THE SQLite.Net PROVIDER CAN'T DO IT
	//http://stackoverflow.com/questions/6645834/c-sharp-mono-sqlite-concurrency-locking
	public sealed class DbManager
	{ 
		static DbManager m_Instance = null;
		static object instanceLocker = new object();

		/// <summary>
		/// Double-checked lazy creation, so only one DbManager is built even when threads race.
		/// </summary>
		public static DbManager Instance
		{
			get
			{
				if (m_Instance == null)
				{
					if (instanceLocker == null)
						instanceLocker = new object ();
					lock (instanceLocker)
					{
						if (m_Instance == null)
						{
							Insightful.Track("MediConnectionManagerInstanceNull");
							m_Instance = new DbManager();
						}
					}
				}

				return m_Instance;
			}
		}

		private MediConnectionManager m_Data = null;
		public MediConnectionManager Data
		{
			get 
			{
				// The connection is rebuilt when it is null or has been closed, so callers always
				// get an open connection or null if opening failed.
				ReInit (m_Data, (item) => item == null || (item != null && !item.IsOpen), "MediConnectionManagerDataNullOrClosed");
				return m_Data; 
			}
		}

		static object m_Locker = new object ();

		/// <summary>
		/// The predicate is checked again inside the lock on the current connection, so threads that
		/// waited don't open the database a second time.
		/// </summary>
		public void ReInit(MediConnectionManager instance, Func<MediConnectionManager, bool> predicate, string tracker)
		{
			if (predicate (instance))
			{
				if (m_Locker == null)
					m_Locker = new object ();
				lock (m_Locker)
				{
					if (predicate (m_Data))
					{
						Insightful.Track (tracker);
						Init ();
					}
				}
			}
		}

		public void Init ()
		{
			try
			{
				// The old connection is disposed before a new one is opened on the same file.
				if (m_Data != null)
				{
					m_Data.Dispose ();
					m_Data = null;
				}

				var dbName = "GalbeVanDb1.db";
				string docFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				var dbPath = System.IO.Path.Combine (docFolder, dbName);
				m_Data = new MediConnectionManager (dbPath);
				if (AppData.ScheduleVM != null)
					AppData.ScheduleVM.SetDbErrorState ("SUCCESS", false);
			}
			catch (Exception ex) {
				// On failure Data stays null, and the user is told through the schedule view model
				// that work isn't being saved.
				m_Data = null;
				Insightful.Report (ex);
				if (AppData.ScheduleVM != null)
					AppData.ScheduleVM.SetDbErrorState ("Please restart your device. Your important work isn't being saved.", true);
			}
		}

		public DbManager()
		{
		}
	}
}
