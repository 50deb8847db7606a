/*
 * Base for HolderAdapter row holders: a subclass names the row layout, sets up from the new view
 * in Init and fills it in Populate. Deriving from Java.Lang.Object lets a holder sit in View.Tag.
 */
using System;
using Android.Views;

namespace galbevan.mobile3.android
{
    public abstract class ViewHolder<T>: Java.Lang.Object where T : class
    {
        public Android.Views.View CreateView(Android.Views.LayoutInflater inflator)

        {
            return inflator.Inflate(this.CellResourceId, null);
        }
        public abstract int CellResourceId { get; }
        public abstract void Init(Android.Views.View view);
        public abstract void Populate(T item);
    }
}
