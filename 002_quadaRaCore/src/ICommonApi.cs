/*
 * Rx-style client API where each call returns an observable: features from a base URL, an
 * account's log stream, notification registration and receipt, news from a URL or the account's
 * API, password reset, and demo-mode login credentials for a guid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using IPClient.Interfaces;
using IPClient.Model;
using quadaRa.Core.Services.Api;

public interface ICommonApi
{
    IObservable<List<Feature>> GetFeatures(string baseUrl);
    IObservable<Stream> GetLog(IAccount account);
    IObservable<Unit> UpdateNotificationInfo(IAccount account, NotificationInfoRequest info);
    IObservable<Unit> NotificationReceived(IAccount account, string callGuid);
    IObservable<List<INews>> GetNewsFromUrl(string url);
    IObservable<List<INews>> GetNewsFromApi(IAccount account);
    IObservable<bool?> ResetPassword(string email, IAccount account);
    IObservable<(string domain, string user, string pass)> RequestDemoModeLogin(string guid);
}
