// Namespaces that the services and models name in `using` lines and that hold no type of their own.
namespace quadaRa.Core.Events { }
namespace quadaRa.Core.Models.DoorCam { }
namespace quadaRa.Core.Models.Settings.Generic { }
namespace quadaRa.Core.Services.Android { }
namespace quadaRa.Core.Services.Api.Exceptions { }
