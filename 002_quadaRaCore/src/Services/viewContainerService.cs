/*
 * Maps view-model types to view types per UIType flag combination of device kind and orientation,
 * so MvvmCross can pick a different view for phone or tablet, portrait or landscape. Registrations
 * without an explicit UIType are filed under the current device type, which is resolved once and
 * cached. Lookups without one use that device type plus the live orientation. UITypeExtensions
 * holds the flag helpers and FindBestMatchingView, which tries an exact key, then a key containing
 * every requested flag, then one containing the requested device flags.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using quadaRa.Core.Services;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services
{
  public class AbstractViewContainer : MvxViewsContainer,
    IMvxViewsContainer,
    IMvxViewFinder, IDorviLix
  {
    /// <summary>
    /// The outer key is the view-model type and the inner key a UIType combination. Add always
    /// inserts an entry and Remove deletes emptied inner dictionaries, so every outer key keeps at
    /// least one association.
    /// </summary>
    private readonly Dictionary<System.Type, Dictionary<UIType, System.Type>>
      _mapping = new();

    private UIType? _deviceType;

    private IOrientationDetectionService _orientationService;

    /// <summary>
    /// Resolved from the IoC container on first use, then reused.
    /// </summary>
    private IOrientationDetectionService OrientationInfo =>
      _orientationService ??=
        Mvx.IoCProvider.Resolve<IOrientationDetectionService>();

    public UIType DeviceType
    {
      get
      {
        // Computed on first read and cached, so later reads never query IDeviceInfoService again
        // and a changed idiom is not picked up.
        var deviceType = _deviceType ?? UIType.Undefined;
        if (_deviceType == null)
        {
          deviceType = Mvx.IoCProvider.Resolve<IDeviceInfoService>()
              .IsPhone
            ? UIType.Phone
            : UIType.Tablet;
          _deviceType = deviceType;
          return deviceType;
        }
        return deviceType;
      }
    }

    public UIType Orientation => OrientationInfo.CurrentOrientation;

    /// <summary>
    /// ORs the two flag sets, e.g. Phone | Portrait, to form the lookup key.
    /// </summary>
    public UIType DeviceAndOrientation => DeviceType | Orientation;

    public MvxViewModelRequest CurrentRequest { get; protected set; }

    public void AddAll(
      IDictionary<System.Type, System.Type> viewModelViewLookup)
    {
      foreach (var view in viewModelViewLookup) Add(view.Key, view.Value);
    }

    /// <summary>
    /// Filed under the device flag alone. A request for Phone|Portrait has no exact match and fails
    /// the containment step, but it matches through the device-only step.
    /// </summary>
    public void Add(System.Type viewModelType, System.Type viewType)
    {
      Add(viewModelType, DeviceType, viewType);
    }

    public void Add<TViewModel, TView>()
      where TViewModel : IMvxViewModel
      where TView : IMvxView
    {
      Add<TViewModel, TView>(DeviceType);
    }

    public void Add<TViewModel, TView>(UIType association)
    {
      Add(typeof(TViewModel), association, typeof(TView));
    }

    public void Add(System.Type viewModelType, UIType association,
      System.Type viewType)
    {
      // Registering the same view model and UIType again replaces the earlier view type; new
      // combinations are added alongside it.
      if (_mapping.ContainsKey(viewModelType))
      {
        if (!_mapping[viewModelType].ContainsKey(association))
          _mapping[viewModelType]
            .Add(association, viewType);
        else
          _mapping[viewModelType][association]
            = viewType;
      }
      else
      {
        _mapping.Add(viewModelType,
          new Dictionary<UIType, System.Type>
            { { association, viewType } });
      }
    }

    public void Remove<TViewModel>(UIType association)
    {
      Remove(typeof(TViewModel), association);
    }

    public void Remove(System.Type viewModelType, UIType association)
    {
      if (_mapping.ContainsKey(viewModelType))
        if (_mapping[viewModelType].ContainsKey(association))
        {
          _mapping[viewModelType].Remove(association);
          // Drops the outer entry once its last association is gone.
          if (_mapping[viewModelType].Count == 0)
            _mapping.Remove(viewModelType);
        }
    }

    public System.Type GetViewType(System.Type viewModelType)
    {
      return GetViewType(viewModelType, DeviceAndOrientation);
    }

    public System.Type GetViewType(System.Type viewModelType,
      UIType deviceAndOrientation)
    {
      // Returns null when no registration fits.
      return _mapping.FindBestMatchingView(viewModelType,
        deviceAndOrientation);
    }
  }

  public static class UITypeExtensions
  {
    public static UIType JustDeviceType(this UIType combination)
    {
      return combination &
             (UIType.Phone | UIType.Tablet);
    }

    public static UIType JustOrientation(this UIType combination)
    {
      return combination &
             (UIType.Portrait | UIType.Landscape);
    }

    public static bool HasPhone(this UIType uit)
    {
      return 0 != (uit & UIType.Phone);
    }

    public static bool HasTablet(this UIType uit)
    {
      return 0 != (uit & UIType.Tablet);
    }

    public static bool HasPortrait(this UIType uit)
    {
      return 0 != (uit & UIType.Portrait);
    }

    public static bool HasLandscape(this UIType uit)
    {
      return 0 != (uit & UIType.Landscape);
    }

    /// <summary>
    /// True only when every flag of t is set in uit. For t with several flags this is stricter than
    /// the single-flag Has helpers.
    /// </summary>
    public static bool Has(this UIType uit, UIType t)
    {
      return t == (uit & t);
    }

    public static System.Type FindBestMatchingView(
      this
        Dictionary<System.Type, Dictionary<UIType, System.Type>>
        mapping, System.Type viewModelType,
      UIType type)
    {
      // Example: a request for Tablet|Landscape with keys Phone|Portrait and Tablet|Portrait.
      // There is no exact key and no key holds both Tablet and Landscape, so the device step
      // returns the Tablet|Portrait view. When several keys qualify, First picks by dictionary
      // enumeration order.
      if (mapping.ContainsKey(viewModelType))
      {
        // look for exact match.
        if (mapping[viewModelType].ContainsKey(type))
          return mapping[viewModelType][type];

        // look for something that can support this request - note that this can jump orientations or devices.

        if (mapping[viewModelType]
          .Any(x => (type & x.Key) == type))
          return mapping[viewModelType]
            .First(x => (type & x.Key) == type).Value;

        // Try searching to see if we properly support this device by matching the device in the view-model set... phone/phone
        if (mapping[viewModelType].Any(x =>
          (JustDeviceType(type) & x.Key) == JustDeviceType(type)))
          return mapping[viewModelType].First(x =>
            (JustDeviceType(type) & x.Key) ==
            JustDeviceType(type)).Value;
      }
      // Reached for an unknown view model or when no key holds all requested device flags.
      return null;
    }

    public static string String(this UIType t)
    {
      // Gives text such as "Phone Portrait" or "Phone|Tablet Landscape". Flags outside the four
      // named ones are ignored, and none of them gives an empty string.
      return (t.HasPhone() && t.HasTablet() ? "Phone|Tablet " :
               t.HasPhone() ? "Phone " :
               t.HasTablet() ? "Tablet " : "") +
             (t.HasPortrait() && t.HasLandscape() ? "Portrait|Landscape" :
               t.HasPortrait() ? "Portrait" :
               t.HasLandscape() ? "Landscape" : "");
    }
  }
}
