/*
 * A generic list adapter that keeps one holder of type K per row view. The holder builds the row
 * once and is stored in the view's Tag. When Android hands the view back for reuse, the same
 * holder refills it with the item now shown.
 */
using System;
using System.Linq;

using Android.Views;
using Android.Widget;
using Android.App;

namespace galbevan.mobile3.android
{
    public class HolderAdapter<T, K> : BaseAdapter<T> where T : class where K: ViewHolder<T>, new()
    {
        private LayoutInflater inflator;
        public T[] Items { get; set; }

        public HolderAdapter(LayoutInflater inflator, T[] items)
        {
            this.inflator = inflator;
            this.Items = items;
        }

        /// <summary>
        /// Every position reports id 0, so items have no distinct ids.
        /// </summary>
        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Items[position];
            View view = convertView;
            K holder;
            if (view == null) // no view to re-use, create new
            {
                holder = new K();
                view = holder.CreateView(inflator);
                holder.Init(view);
                //Attach the holder to the view for future use
                view.Tag = holder;
            }
            else
            { //Get back the holder from the view that we stashed in the tag
                // This relies on every recycled view having come from this adapter. A view whose
                // Tag is not a K yields null here, and Populate then throws.
                holder = view.Tag as K;
            }
            holder.Populate(item);
            return view;
        }

        public override int Count
        {
            get
            {
                return Items.Count();
            }
        }

        public override T this[int index]
        {
            get
            {
                return Items[index];
            }
        }
    }
}
