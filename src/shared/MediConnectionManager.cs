/*
 * Opens the app's SQLite database for reading and writing, creating the file if needed. FullMutex
 * serializes use of the connection across threads. The constructor creates the tables for all
 * seven entity types. IsOpen reads the base class's private open flag through reflection.
 */
using System;
using SQLite;

namespace galbevan.mobile3.shared
{
	//MEDICONNECTIONMANAGER ONLY ALLOWS PRIMITIVE TYPES - LIST NOT SUPPORTED
	//AND WE CAN ONLY ADD IN TABLES WHICH THIS CLASS EXTENDS
	public class MediConnectionManager : SQLiteConnection
	{
		public MediConnectionManager (string path) : base (path, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true)
		{
			try
			{
				CreateTable<ActionEvent>();
				CreateTable<ActionMessage>();
				CreateTable<CoordinateMessage>();
				CreateTable<CoordinateEvent>();
				CreateTable<LoginMessage>();
				CreateTable<LoginIds>();
				CreateTable<ScheduleLogin>();
			}
			catch (Exception ex) {
				Insightful.Report (ex);
			}
		}

		public bool IsOpen 
		{
			get {
				try
				{
					var openField = typeof(SQLite.SQLiteConnection).GetField ("_open", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					return (bool)openField.GetValue(this);
				} catch (Exception ex) { Insightful.Report(ex); }
				// If reflection fails, the connection counts as open, so DbManager does not reopen
				// it.
				return true;
			}
		}
	}
}
