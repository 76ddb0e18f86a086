// Stand-in for the AndroidX bindings that 003_quadaRaDroid calls: AndroidX.Core.App.NotificationCompat
// (Builder and styles, building Android.App.Notification) and AndroidX.Core.Content.ContextCompat.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const string CategoryCall = "call";
        public const string CategoryReminder = "reminder";
        public const int PriorityDefault = 0;
        public const int PriorityMax = 2;
        public const int VisibilityPublic = 1;

        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            string _text;

            public BigTextStyle BigText(string text)
            {
                _text = text;
                return this;
            }

            internal override void Apply(Notification notification) => notification.Extras.PutString(Notification.ExtraBigText, _text);
        }

        public class BigPictureStyle : Style
        {
            Bitmap _picture;
            Bitmap _largeIcon;

            public BigPictureStyle BigPicture(Bitmap picture)
            {
                _picture = picture;
                return this;
            }

            public BigPictureStyle BigLargeIcon(Bitmap icon)
            {
                _largeIcon = icon;
                return this;
            }

            /// <summary>
            /// In this stub the picture is dropped and a set big large icon replaces the
            /// notification's own LargeIcon; AndroidX keeps the picture in the extras and uses the
            /// big large icon only for the expanded view.
            /// </summary>
            internal override void Apply(Notification notification) => notification.LargeIcon = _largeIcon ?? notification.LargeIcon;
        }

        /// <summary>
        /// Collects a notification's parts; Build puts title and text into its extras.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();
            string _title;
            string _text;
            Style _style;

            public Builder(Context context) { }

            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.Flags = autoCancel ? _notification.Flags | NotificationFlags.AutoCancel : _notification.Flags & ~NotificationFlags.AutoCancel;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.Icon = icon;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                _notification.LargeIcon = icon;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                _style = style;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetDeleteIntent(PendingIntent intent)
            {
                _notification.DeleteIntent = intent;
                return this;
            }

            public Builder SetPriority(int priority)
            {
                _notification.Priority = priority;
                return this;
            }

            public Builder SetVisibility(int visibility)
            {
                _notification.Visibility = visibility;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                _notification.ChannelId = channelId;
                return this;
            }

            public Builder SetCategory(string category)
            {
                _notification.Category = category;
                return this;
            }

            public Builder SetVibrate(long[] pattern)
            {
                _notification.Vibrate = pattern;
                return this;
            }

            public Builder SetExtras(Bundle extras)
            {
                _notification.Extras = new Bundle(extras);
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Notification Build()
            {
                if (_title != null) _notification.Extras.PutString(Notification.ExtraTitle, _title);
                if (_text != null) _notification.Extras.PutString(Notification.ExtraText, _text);
                _style?.Apply(_notification);
                return _notification;
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Every resource comes back as a BitmapDrawable of the decoded bitmap in this stub;
        /// Android returns the drawable type the resource defines, such as a vector or shape
        /// drawable.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id) => new BitmapDrawable(context.Resources, BitmapFactory.DecodeResource(context.Resources, id));
    }
}
