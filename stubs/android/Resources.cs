// Part of the device stand-in: the app's resources (what aapt and the Android resource system do):
// Resource.* ids found by reflection, values/*.xml, layout/*.xml and menu/*.xml read from the
// Resources folder beside the app assembly, and the framework's own Android.Resource ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android
{
	/// <summary>The framework resources the app names (android.R).</summary>
	public static class Resource
	{
		public static class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
		}

		public static class Drawable
		{
			public const int ActionAddPicture = 17301555;
		}
	}
}

namespace Android.Host
{
	internal sealed class ResourceTable
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		public readonly Type Resource;
		readonly string dir;
		readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
		readonly Dictionary<string, Dictionary<int, string>> byValue = new Dictionary<string, Dictionary<int, string>>();
		readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
		readonly Dictionary<string, string> colors = new Dictionary<string, string>();
		readonly Dictionary<string, XDocument> xml = new Dictionary<string, XDocument>();

		public ResourceTable(Assembly app)
		{
			Resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null && t.GetNestedType("Id") != null)
				?? throw new InvalidOperationException("The app has no Resource class");
			dir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
			foreach (var root in new[] { typeof(Android.Resource), Resource })
				foreach (var nested in root.GetNestedTypes())
				{
					if (!byName.TryGetValue(nested.Name, out var names))
					{
						byName[nested.Name] = names = new Dictionary<string, int>();
						byValue[nested.Name] = new Dictionary<int, string>();
					}
					foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(f => f.FieldType == typeof(int)))
					{
						var v = (int)f.GetValue(null);
						names[f.Name] = v;
						byValue[nested.Name][v] = f.Name;
					}
				}
			var values = Path.Combine(dir, "values");
			if (Directory.Exists(values))
				foreach (var file in Directory.GetFiles(values, "*.xml"))
					foreach (var e in XDocument.Load(file).Root.Elements())
					{
						var name = (string)e.Attribute("name");
						if (name == null) continue;
						switch (e.Name.LocalName)
						{
							case "string": strings[name] = Unescape(e.Value); break;
							case "color": colors[name] = e.Value.Trim(); break;
							case "string-array": case "array": arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray(); break;
						}
					}
		}

		static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Trim('"');

		/// <summary>The name of resource id in one kind ("Layout", "Id", "String", ...), or null.</summary>
		public string Name(string kind, int id) => byValue.TryGetValue(kind, out var d) && d.TryGetValue(id, out var n) ? n : null;
		public int Value(string kind, string name) => byName.TryGetValue(kind, out var d) && d.TryGetValue(name, out var v) ? v : 0;

		string Need(string kind, int id) => Name(kind, id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

		public string[] StringArray(int id) => arrays.TryGetValue(Need("Array", id), out var a) ? a.Select(Text).ToArray() : throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));
		public Android.Graphics.Color Color(int id) => colors.TryGetValue(Need("Color", id), out var c) ? Android.Graphics.Color.ParseColor(Resolve(c, colors)) : throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));

		static string Resolve(string v, Dictionary<string, string> d) => v.StartsWith("@") && d.TryGetValue(v.Substring(v.IndexOf('/') + 1), out var r) ? Resolve(r, d) : v;

		/// <summary>A text attribute: "@string/x" from strings.xml, else the text itself.</summary>
		public string Text(string value)
		{
			if (value == null) return null;
			// An unknown @string name comes back as the raw reference here, whereas aapt stops the
			// build.
			if (value.StartsWith("@string/")) return strings.TryGetValue(value.Substring(8), out var s) ? Text(s) : value;
			return value;
		}

		public string[] Array(string value) => value != null && value.StartsWith("@array/") && arrays.TryGetValue(value.Substring(7), out var a) ? a.Select(Text).ToArray() : null;

		public XDocument Xml(string folder, string name)
		{
			var key = folder + "/" + name;
			lock (xml)
			{
				if (!xml.TryGetValue(key, out var doc))
				{
					var file = Path.Combine(dir, folder, name + ".xml");
					if (!File.Exists(file)) throw new NotFoundException("File res/" + key + ".xml not found");
					xml[key] = doc = XDocument.Load(file);
				}
				return doc;
			}
		}

		public static string Attr(XElement e, string name) => (string)e.Attribute(A + name);

		public static string RefName(string value) => value?.Substring(value.IndexOf('/') + 1);
	}

	internal class NotFoundException : Java.Lang.Exception
	{
		public NotFoundException(string message) : base(message) { }
	}

	/// <summary>Builds views from layout XML and menu items from menu XML.</summary>
	internal sealed class Layouts
	{
		readonly ResourceTable res;
		readonly Assembly app;
		readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public Layouts(ResourceTable res, Assembly app) { this.res = res; this.app = app; }

		public View Inflate(Context context, int layout)
		{
			// These framework item layouts give a bare TextView with no id here, whereas Android
			// inflates its own layout, whose TextView has the id android.R.id.text1.
			if (layout == Android.Resource.Layout.SimpleListItem1 || layout == Android.Resource.Layout.SimpleSpinnerItem || layout == Android.Resource.Layout.SimpleSpinnerDropDownItem)
				return new TextView(context);
			var name = res.Name("Layout", layout) ?? throw new NotFoundException("Resource ID #0x" + layout.ToString("x"));
			return Build(context, res.Xml("layout", name).Root);
		}

		View Build(Context context, XElement e)
		{
			var tag = e.Name.LocalName;
			View view;
			if (tag == "include")
			{
				view = Inflate(context, res.Value("Layout", ResourceTable.RefName((string)e.Attribute("layout"))));
				SetId(view, ResourceTable.Attr(e, "id"));
				return view;
			}
			var type = ViewType(tag);
			// An unknown tag becomes a plain ViewGroup or View here, whereas Android's inflater
			// throws an InflateException.
			if (type == null)
				view = e.HasElements || tag.EndsWith("Layout") ? new ViewGroup(context) : new View(context);
			else
				view = (View)Activator.CreateInstance(type, context);
			SetId(view, ResourceTable.Attr(e, "id"));
			var visibility = ResourceTable.Attr(e, "visibility");
			if (visibility == "gone") view.Visibility = ViewStates.Gone;
			else if (visibility == "invisible") view.Visibility = ViewStates.Invisible;
			if (ResourceTable.Attr(e, "enabled") == "false") view.Enabled = false;
			if (view is TextView tv)
			{
				tv.Text = res.Text(ResourceTable.Attr(e, "text"));
				tv.Hint = res.Text(ResourceTable.Attr(e, "hint"));
			}
			if (view is ImageView iv && ResourceTable.Attr(e, "src") is string src)
				iv.ImageName = ResourceTable.RefName(src);
			if (view is AdapterView av && res.Array(ResourceTable.Attr(e, "entries")) is string[] entries)
			{
				var adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleListItem1, entries);
				if (av is Spinner sp) sp.Adapter = adapter; else if (av is ListView lv) lv.Adapter = adapter;
			}
			// Children of an AdapterView are skipped here, whereas Android throws when inflation
			// tries to add them.
			if (view is ViewGroup group && !(view is AdapterView))
				foreach (var child in e.Elements())
					group.AddView(Build(context, child));
			return view;
		}

		void SetId(View view, string id)
		{
			if (id == null) return;
			var name = ResourceTable.RefName(id);
			view.IdName = name;
			// An id missing from Resource.Id gets its hash with the top bit set here, whereas aapt
			// gives every id a generated constant.
			view.Id = res.Value("Id", name) is int v && v != 0 ? v : name.GetHashCode() | int.MinValue;
		}

		/// <summary>A widget class by its simple name, or a custom view by its full or simple class name.</summary>
		Type ViewType(string tag)
		{
			lock (types)
			{
				if (types.TryGetValue(tag, out var t)) return t;
				var simple = tag.Substring(tag.LastIndexOf('.') + 1);
				t = new[] { typeof(View).Assembly, app }.SelectMany(a => a.GetTypes())
					.Where(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract && x.IsPublic)
					.OrderBy(x => string.Equals(x.FullName, tag, StringComparison.OrdinalIgnoreCase) ? 0 : x.Namespace == "Android.Widget" || x.Namespace == "Android.Views" ? 1 : 2)
					.FirstOrDefault(x => string.Equals(x.FullName, tag, StringComparison.OrdinalIgnoreCase) || x.Name == simple);
				return types[tag] = t;
			}
		}

		public void InflateMenu(int menuRes, Menu menu)
		{
			var name = res.Name("Menu", menuRes) ?? throw new NotFoundException("Resource ID #0x" + menuRes.ToString("x"));
			// Items in submenus are added flat to this one menu here, whereas Android gives each
			// nested menu element its own SubMenu.
			foreach (var item in res.Xml("menu", name).Root.Descendants().Where(x => x.Name.LocalName == "item"))
			{
				var idName = ResourceTable.RefName(ResourceTable.Attr(item, "id"));
				menu.Items.Add(new Android.Views.MenuItem
				{
					Name = idName,
					ItemId = idName == null ? 0 : res.Value("Id", idName),
					Title = res.Text(ResourceTable.Attr(item, "title")) ?? idName,
					IsVisible = ResourceTable.Attr(item, "visible") != "false",
				});
			}
		}
	}
}
