/*
 * Defines device and orientation layouts as bit flags, together with an observable that reports
 * orientation changes.
 */
using System;

namespace quadaRa.Core.Services
{
    [Flags]
    public enum UIType
    {
        Undefined = 0,
        Phone = 1 << 0,
        Tablet = 1 << 1,
        Portrait = 1 << 2,
        Landscape = 1 << 3,
        /// <summary>
        /// Each member is a distinct bit, so + acts like |: PhonePortrait is 1 + 4 = 5 and All is
        /// 15.
        /// </summary>
        PhonePortrait = Phone + Portrait,
        PhoneLandscape = Phone + Landscape,
        TabletPortrait = Tablet + Portrait,
        TabletLandscape = Tablet + Landscape,
        All = Phone + Tablet + Portrait + Landscape,
        /// <summary>
        /// An alias with the same value, 8, as Landscape.
        /// </summary>
        LandscapeLeft = Landscape
    }

    public interface IOrientationDetectionService
    {
        IObservable<UIType> OnOrientationChange();
        UIType CurrentOrientation { get; }
    }
}
