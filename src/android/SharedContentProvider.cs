using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Database;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    /// <summary>
    /// Holds the keychain rows (id, username, password) that the login screen inserts; a query
    /// returns them in insertion order, so the last row is the latest login. Rows last as long as
    /// the process.
    /// </summary>
    [ContentProvider(new[] { AUTHORITY })]
    public class SharedContentProvider : ContentProvider
    {
        public const string AUTHORITY = "galbevan.mobile3.android.SharedContentProvider";
        public const string KEYCHAIN_PATH = "keychain";
        public static readonly Android.Net.Uri CONTENT_URI = Android.Net.Uri.Parse("content://" + AUTHORITY);

        static readonly string[] columns = { "id", "username", "password" };
        static readonly List<string[]> rows = new List<string[]>();

        public override bool OnCreate()
        {
            return true;
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            var id = values.GetAsString("id");
            lock (rows)
            {
                rows.Add(new[] { id, values.GetAsString("username"), values.GetAsString("password") });
            }
            return Android.Net.Uri.WithAppendedPath(uri, id);
        }

        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var cursor = new MatrixCursor(columns);
            lock (rows)
            {
                foreach (var row in rows)
                    cursor.AddRow(new Java.Lang.Object[] { row[0], row[1], row[2] });
            }
            return cursor;
        }

        /// <summary>
        /// Purges every row; the selection is not used.
        /// </summary>
        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            lock (rows)
            {
                var count = rows.Count;
                rows.Clear();
                return count;
            }
        }

        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            return 0;
        }

        public override string GetType(Android.Net.Uri uri)
        {
            return null;
        }
    }
}
