// Namespaces that the view models name in `using` lines and that hold no type of their own.
namespace quadaRa.Resources.Localization { }
namespace quadaRa.Core.Models.Ssdp.Setup { }
namespace quadaRa.Core.Navigation.Destinations { }
namespace quadaRa.Core.Utils.Extensions { }
namespace quadaRa.Core.ViewModels.Popups { }
