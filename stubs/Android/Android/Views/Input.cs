// Stand-in for the Android host: touch events, gestures and menus (nothing here produces touches).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Pointer2Down = 261
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }

        public int ActionIndex { get; set; }

        public float GetX(int pointerIndex)
        {
            // Always 0 here, whatever the pointer. Android gives the pointer's coordinate.
            return 0;
        }

        public float GetY(int pointerIndex)
        {
            return 0;
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        public GestureDetector(Context context, IOnGestureListener listener)
        {
        }

        public bool OnTouchEvent(MotionEvent ev)
        {
            // Never calls the listener and always returns false here. Android's detector reports
            // gestures to its listener and returns whether one was handled.
            return false;
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        bool IsEnabled { get; }

        bool IsVisible { get; }

        IMenuItem SetEnabled(bool enabled);

        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    /// <summary>A menu read from the app's Resources/menu XML.</summary>
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id)
        {
            return Items.FirstOrDefault(i => i.ItemId == id);
        }

        internal IMenuItem Find(string idNameOrTitle)
        {
            return Items.FirstOrDefault(i => ResourceTable.GetName("Id", i.ItemId) == idNameOrTitle
                || string.Equals(i.TitleFormatted, idNameOrTitle, StringComparison.OrdinalIgnoreCase));
        }

        internal static Menu Load(int menuRes)
        {
            Menu menu = new Menu();
            string file = ResourceTable.FindFile("Menu", menuRes) ?? throw new Resources.NotFoundException("Resource ID #0x" + menuRes.ToString("x"));
            System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var e in System.Xml.Linq.XDocument.Load(file).Root.Descendants("item"))
            {
                string id = (string)e.Attribute(android + "id");
                menu.Items.Add(new MenuItem
                {
                    ItemId = ResourceTable.GetId("Id", id.Substring(id.IndexOf('/') + 1)),
                    TitleFormatted = ResourceTable.Resolve((string)e.Attribute(android + "title")),
                    IsEnabled = (string)e.Attribute(android + "enabled") != "false",
                    IsVisible = (string)e.Attribute(android + "visible") != "false"
                });
            }
            return menu;
        }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsVisible { get; set; }

        public string TitleFormatted { get; set; }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public override string ToString()
        {
            return (ResourceTable.GetName("Id", ItemId) ?? ItemId.ToString()) + " \"" + TitleFormatted + "\""
                + (IsVisible ? string.Empty : " [gone]") + (IsEnabled ? string.Empty : " [disabled]");
        }
    }
}
