/*
 * Log entry model plus conversion helpers. The extensions map LogLevel to MvxLogLevel and parse
 * level and category names, throwing on unknown text. LogMessage is read-only after construction,
 * compares and hashes by its six fields, and derives a display colour: Error and Fatal take it
 * from the level map, every other level from the category map. Both maps are built on first read
 * and then kept in static fields.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace quadaRa.Core.Models.Logger
{
    public static class LogLevelExtensions
    {
        /// <summary>
        /// Inverse of ToLogLevel in MvxLogExtensions, so Warning becomes Warn and back again;
        /// unlisted values fall back to Debug.
        /// </summary>
        public static MvvmCross.Logging.MvxLogLevel ToMvxLogLevel(this LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Debug:
                    return MvvmCross.Logging.MvxLogLevel.Debug;
                case LogLevel.Info:
                    return MvvmCross.Logging.MvxLogLevel.Info;
                case LogLevel.Warning:
                    return MvvmCross.Logging.MvxLogLevel.Warn;
                case LogLevel.Error:
                    return MvvmCross.Logging.MvxLogLevel.Error;
                case LogLevel.Fatal:
                    return MvvmCross.Logging.MvxLogLevel.Fatal;
                default:
                    return MvvmCross.Logging.MvxLogLevel.Debug;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Warning" works, but "warning" or "Warn" throws. A
        /// null string matches no case and throws too.
        /// </summary>
        public static LogLevel LogLevelFromString(this string logLevelStr)
        {
            switch (logLevelStr)
            {
                case "Debug":
                    return LogLevel.Debug;
                case "Info":
                    return LogLevel.Info;
                case "Warning":
                    return LogLevel.Warning;
                case "Error":
                    return LogLevel.Error;
                case "Fatal":
                    return LogLevel.Fatal;
                default:
                    throw new ArgumentException("unknown LogLevel: " + logLevelStr);
            }
        }

        /// <summary>
        /// Same exact-match rule as LogLevelFromString. Each accepted name is the enum member's own
        /// spelling.
        /// </summary>
        public static LogCategory LogCategoryFromString(this string logCatStr)
        {
            switch (logCatStr)
            {
                case "Audio":
                    return LogCategory.Audio;
                case "Network":
                    return LogCategory.Network;
                case "Other":
                    return LogCategory.Other;
                case "Presenter":
                    return LogCategory.Presenter;
                case "Video":
                    return LogCategory.Video;
                case "LifeCycle":
                    return LogCategory.LifeCycle;
                case "PushNotification":
                    return LogCategory.PushNotification;
                case "SipCall":
                    return LogCategory.SipCall;
                case "SipInfo":
                    return LogCategory.SipInfo;
                case "RTPInfo":
                    return LogCategory.RTPInfo;
                default:
                    throw new ArgumentException("unknown LogCategory: " + logCatStr);
            }
        }
    }

    public class LogMessage
    {
        /// <summary>
        /// When left out, taskID defaults to 0, the category to Other and source to null.
        /// </summary>
        public LogMessage(string caption, LogLevel level, DateTime timeStamp, int taskID = 0, LogCategory logCategory = LogCategory.Other, string source = null)
        {
            Caption = caption;
            Level = level;
            Category = logCategory;
            TimeStamp = timeStamp;
            TaskID = taskID;
            Source = source;
        }

        public string Caption { get; private set; }
        /// <summary>
        /// Recomputed on every read rather than stored.
        /// </summary>
        public Color CaptionColor
        {
            get
            {
                // Black is only the starting value: TryGetValue resets color to default(Color)
                // when the key is missing.
                Color color = Color.Black;

                // Example: an Error entry in Network is Red from the level map, while an Info
                // entry in Network gets "#911eb4" from the category map.
                if (Level.Equals(LogLevel.Fatal) || Level.Equals(LogLevel.Error))
                {
                    colorMap.TryGetValue(Level, out color);
                }
                else
                {
                    categoryColorMap.TryGetValue(Category, out color);
                }

                return color;
            }
        }
        public LogLevel Level { get; private set; }
        public LogCategory Category { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public int TaskID { get; private set; }
        public string Source { get; private set; }
        /// <summary>
        /// A null or non-LogMessage argument gives false. Otherwise all six fields must match, with
        /// strings compared by ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            LogMessage newLogMessage = (obj as LogMessage);
            return ((newLogMessage != null)
                    && (newLogMessage.Caption == this.Caption)
                    && (newLogMessage.Category == this.Category)
                    && (newLogMessage.Level == this.Level)
                    && (newLogMessage.Source == this.Source)
                    && (newLogMessage.TimeStamp == this.TimeStamp)
                    && (newLogMessage.TaskID == this.TaskID));
        }
        /// <summary>
        /// Compares the same six fields as Equals(object) but requires a non-null other.
        /// Equals(object) does not route through it.
        /// </summary>
        protected bool Equals(LogMessage other)
        {
            return string.Equals(Caption, other.Caption) && Level == other.Level && Category == other.Category && TimeStamp.Equals(other.TimeStamp) && TaskID == other.TaskID && string.Equals(Source, other.Source);
        }

        /// <summary>
        /// Mixes the same six fields Equals compares, so equal messages hash alike. Each step
        /// multiplies by 397 and XORs the next field; unchecked lets the product wrap silently. A
        /// null Caption or Source adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Caption != null ? Caption.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)Level;
                hashCode = (hashCode * 397) ^ (int)Category;
                hashCode = (hashCode * 397) ^ TimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ TaskID;
                hashCode = (hashCode * 397) ^ (Source != null ? Source.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Create a new instance of <see cref="LogMessage"/> with the caption, level and time stamp of this one.
        /// </summary>
        /// <returns>
        /// A cloned instance of <see cref="LogMessage"/>.
        /// </returns>
        public LogMessage Clone()
        {
            // TaskID, Category and Source fall back to 0, Other and null. A clone therefore equals
            // its source only when those already held their defaults.
            return new LogMessage(caption: Caption, level: Level, timeStamp: TimeStamp);
        }

        #region maps

        /// <summary>
        /// Cache behind colorMap; stays null until the first read.
        /// </summary>
        static Dictionary<LogLevel, Color> _colorMap;

        /// <summary>
        /// Builds the level-to-colour map on first read and stores it; later reads return the
        /// stored dictionary.
        /// </summary>
        public static Dictionary<LogLevel, Color> colorMap
        {
            get
            {
                var colorMapp = _colorMap;
                if (colorMapp is null)
                {
                    // The Info colour depends on the platform at build time: Black on iOS, White
                    // elsewhere. Warning uses RGB components of 0.75, 0.5 and 0 on the 0–1 scale.
                    colorMapp = new Dictionary<LogLevel, Color>
                        {
                            { LogLevel.Debug, Color.Gray },
                            { LogLevel.Info, (Device.RuntimePlatform.Equals("iOS")) ? Color.Black : Color.White },
                            { LogLevel.Warning, new Color(0.75, 0.5, 0) },
                            { LogLevel.Error, Color.Red },
                            { LogLevel.Fatal, Color.Red }
                        };
                }

                // Also runs when the map already existed, writing back the same instance.
                _colorMap = colorMapp;
                return colorMapp;
            }
        }
        /// <summary>
        /// Cache behind categoryColorMap, filled on first read.
        /// </summary>
        static Dictionary<LogCategory, Color> _categoryColorMap;

        public static Dictionary<LogCategory, Color> categoryColorMap
        {
            get
            {
                var colorMapp = _categoryColorMap;
                if (colorMapp is null)
                {
                    // Has one entry for each of the ten names LogCategoryFromString accepts, so
                    // every parsed category finds a colour.
                    colorMapp = new Dictionary<LogCategory, Color>
                        {
                            { LogCategory.LifeCycle, (Color)Color.FromHex("#008080") },
                            { LogCategory.Presenter, (Color)Color.FromHex("#3cb44b") },
                            { LogCategory.SipInfo, (Color)Color.FromHex("#aa6e28") },
                            { LogCategory.SipCall, (Color)Color.FromHex("#0082c8") },
                            { LogCategory.RTPInfo, (Color)Color.FromHex("#f58231") },
                            { LogCategory.Network, (Color)Color.FromHex("#911eb4") },
                            { LogCategory.PushNotification, (Color)Color.FromHex("#808000") },
                            { LogCategory.Audio, (Color)Color.FromHex("#f032e6") },
                            { LogCategory.Video, (Color)Color.FromHex("#d2f53c") },
                            { LogCategory.Other, (Color)Color.FromHex("#000000") },

                        };
                }
                _categoryColorMap = colorMapp;
                return colorMapp;
            }
        }
        #endregion
    }
}
