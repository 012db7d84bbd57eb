// Stand-in for Android.Views.IMenu, IMenuItem and MenuInflater (Mono.Android): a menu is an ordered list of items (id,
// group, order, title, icon, visible/checked/enabled, show-as-action flags, action view); MenuInflater adds the items
// of a res/menu XML file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        void Clear();

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        int Size();
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        int GroupId { get; }

        int Order { get; }

        string Title { get; }

        int IconResId { get; }

        bool IsVisible { get; }

        bool IsChecked { get; }

        bool IsCheckable { get; }

        ShowAsAction ShowAsActionFlags { get; }

        View ActionView { get; }

        IMenuItem SetVisible(bool visible);

        IMenuItem SetChecked(bool @checked);

        IMenuItem SetCheckable(bool checkable);

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);

        IMenuItem SetActionView(int resId);

        IMenuItem SetActionView(View view);
    }

    /// <summary>A plain menu (options menu of a window, navigation menu, toolbar menu).</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<Item> _items = new List<Item>();

        public Menu(Context context) => Context = context;

        public Context Context { get; }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new Item(this, groupId, itemId, order, title);
            // Android orders items by the category bits above the low 16 as well as by the low 16.
            // This stub compares only the low 16 bits, so an item with order 0x10000 sorts as if
            // its order were 0 and lands after the existing items with order 0.
            var index = _items.FindLastIndex(i => (i.Order & 0xffff) <= (order & 0xffff)) + 1;
            _items.Insert(index, item);
            return item;
        }

        public void Clear() => _items.Clear();

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem GetItem(int index) => _items[index];

        public int Size() => _items.Count;

        private sealed class Item : Java.Lang.Object, IMenuItem
        {
            private readonly Menu _menu;

            public Item(Menu menu, int groupId, int itemId, int order, string title)
            {
                _menu = menu;
                GroupId = groupId;
                ItemId = itemId;
                Order = order;
                Title = title;
            }

            public int ItemId { get; }

            public int GroupId { get; }

            public int Order { get; }

            public string Title { get; private set; }

            public int IconResId { get; private set; }

            public bool IsVisible { get; private set; } = true;

            public bool IsChecked { get; private set; }

            public bool IsCheckable { get; private set; }

            public ShowAsAction ShowAsActionFlags { get; private set; }

            public View ActionView { get; private set; }

            public IMenuItem SetVisible(bool visible) => Set(() => IsVisible = visible);

            public IMenuItem SetChecked(bool @checked) => Set(() => IsChecked = @checked);

            public IMenuItem SetCheckable(bool checkable) => Set(() => IsCheckable = checkable);

            public IMenuItem SetIcon(int iconRes) => Set(() => IconResId = iconRes);

            public IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum) => Set(() => ShowAsActionFlags = actionEnum);

            public IMenuItem SetActionView(int resId) => SetActionView(LayoutInflater.From(_menu.Context).Inflate(resId, null));

            public IMenuItem SetActionView(View view) => Set(() => ActionView = view);

            private IMenuItem Set(Action change)
            {
                change();
                return this;
            }

            public override string ToString() => Title;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        /// <summary>Adds the items of a res/menu file to <paramref name="menu"/>.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            var root = ResourceTable.GetXml(menuRes)?.Root ?? throw new InflateException($"Resource 0x{menuRes:x8} is not a menu");
            AddItems(root, menu, 0);
        }

        private void AddItems(XElement parent, IMenu menu, int groupId)
        {
            foreach (var element in parent.Elements())
            {
                var attrs = new XmlAttributeSet(element);
                var id = attrs.Get("id") is { } idValue ? ResourceTable.ResolveId(idValue) : 0;
                if (element.Name.LocalName == "group")
                {
                    AddItems(element, menu, id);
                    continue;
                }

                // Android's MenuInflater also reads group attributes and, on items, checkable,
                // checked, enabled, action layouts and a nested menu as a submenu. An item here
                // gets only id, order, title, icon, visible and showAsAction.
                if (element.Name.LocalName != "item") continue;
                var order = int.TryParse(attrs.Get("orderInCategory"), out var o) ? o : 0;
                var item = menu.Add(groupId, id, order, ResourceTable.ResolveText(attrs.Get("title")));
                if (attrs.Get("icon") is { } icon) item.SetIcon(ResourceTable.ResolveReference(icon, "drawable"));
                if (attrs.Get("visible") == "false") item.SetVisible(false);
                var showAsAction = attrs.Get("showAsAction") ?? attrs.GetApp("showAsAction");
                if (showAsAction != null)
                {
                    var flags = ShowAsAction.Never;
                    foreach (var part in showAsAction.Split('|'))
                    {
                        flags |= part switch { "ifRoom" => ShowAsAction.IfRoom, "always" => ShowAsAction.Always, "withText" => ShowAsAction.WithText, "collapseActionView" => ShowAsAction.CollapseActionView, _ => ShowAsAction.Never };
                    }

                    item.SetShowAsActionFlags(flags);
                }
            }
        }
    }
}
