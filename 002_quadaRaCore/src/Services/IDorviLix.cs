using System;

namespace quadaRa.Core.Services
{
    /// <summary>
    /// Maps a view model type together with a UIType association to the view type used to show it.
    /// </summary>
    public interface IDorviLix
    {
        void Add<TViewModel, TView>(UIType association);
        void Add(Type viewModelType, UIType association, Type viewType);
        void Remove<TViewModel>(UIType association);
        void Remove(Type viewModelType, UIType association);
        /// <summary>
        /// The lookup takes device and orientation together, so a view can be registered for, say,
        /// PhoneLandscape alone.
        /// </summary>
        Type GetViewType(Type viewModelType, UIType deviceAndOrientation);

        /// <summary>
        /// Device type which currently runs the application. This cannot change.
        /// </summary>
        UIType DeviceType { get; }

        /// <summary>
        /// The current orientation type which is determined by the OrientationDetectionService.
        /// </summary>
        UIType Orientation { get; }

        /// <summary>
        /// Current device and orientation (e.g. Phone + Landscape)
        /// </summary>
        UIType DeviceAndOrientation { get; }
    }
}
