// Namespaces that callers import while using nothing from them; the library has no types there.
namespace LanteVio.Media.Recording { }
namespace LanteVio.SIP.Codecs.AAC { }
namespace LanteVio.SIP.Codecs.GSM { }
namespace LanteVio.SIP.Codecs.iLBC { }
namespace LanteVio.SIP.Codecs.PCM { }
namespace LanteVio.SIP.Codecs.Speex { }
