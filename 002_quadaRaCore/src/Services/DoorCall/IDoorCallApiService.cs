/*
 * Declares the door station calls made to the gateway. They cover paged call history with delete
 * and viewed marks, triggers that can be fired with an optional value, and cameras with selection
 * and a preview picture. They also cover early media SDP for an account, IP and port, demo call
 * requests, and raw bytes fetched by relative path.
 */
using IPClient.Interfaces;
using quadaRa.Core.Services.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;

namespace quadaRa.Core.Services.DoorCall
{
    public interface IDoorCallApiService
    {
        IObservable<List<IEscapedCall>> GetDoorCalls(int count, int page = 0); // --> GetSettingsDoorCall, GetEscapedDoorCallList
        IObservable<Unit> DeleteDoorCall(int id);
        IObservable<Unit> SetCallViewed(int id);
        IObservable<IEnumerable<ITrigger>> GetTriggers(); // --> EGetSettingsTriggers
        IObservable<string> GetEarlyMediaSdp(IAccount account, string ip, int port);
        IObservable<Unit> CallTrigger(string id, bool? value = null); // --> StartTrigger
        IObservable<Stream> GetPreviewPicture();
        IObservable<List<ICameraData>> GetCameras(); // --> GetSettingsGeneral.cameras
        IObservable<Unit> SelectCamera(string id); // --> SetSettingsGeneral.text
        IObservable<Unit> RequestDemoModeCall(int delay, string domain);
        IObservable<byte[]> GetBinaryFromHttp(string relativePath);
    }
}
