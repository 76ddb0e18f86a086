/*
 * Warns about an active account whose gateway reports a version below MinVersion and that has no
 * recorded answer to the warning yet. ValidateGatewayVersion takes the first such account, shows a
 * translated confirm dialog and returns its handle so the caller can dismiss it. With no matching
 * account it returns Disposable.Empty. Picking the cancel button saves the choice through the
 * account manager.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Acr.UserDialogs;
using MvvmCross.Localization;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Utils;
using Version = System.Version;

namespace quadaRa.Core.Services
{
  public class CompatibilityService : ICompatibilityService
  {
    /// <summary>
    /// A gateway reporting 1.8.5 triggers the warning; 1.9.0 itself does not.
    /// </summary>
    private static readonly Version MinVersion = new(1, 9, 0);
    
    private readonly IUserDialogs    _userDialogs;
    private readonly IMvxTextProvider _mvxTextProvider;
    private readonly IGalreRo           _galreRo;
    private readonly IAccountManager  _accountManager;

    public CompatibilityService(
      IUserDialogs     userDialogs,
      IMvxTextProvider mvxTextProvider,
      IGalreRo           galreRo,
      IAccountManager accountManager)
    {
      _userDialogs     = userDialogs;
      _mvxTextProvider = mvxTextProvider;
      _galreRo           = galreRo;
      _accountManager  = accountManager;
    }

    public IDisposable ValidateGatewayVersion()
    {
      // Skips accounts with no gateway version and accounts whose flag already holds either true
      // or false.
      var oldVersionAccount = _galreRo.ActiveAccounts.Value
        .FirstOrDefault(a =>
          a.GatewayVersion != null &&
          a.GatewayVersion < MinVersion &&
          a.DidConfirmOldSoftwareVersion == null
        );
      if (oldVersionAccount == null) return Disposable.Empty;
      return _userDialogs.Confirm(new ConfirmConfig
      {
        Title = _mvxTextProvider.Translate("GatewayHasOldVersionTitle"),
        Message = _mvxTextProvider
          .Translate("GatewayHasOldVersionMessage"),
        OkText = _mvxTextProvider.Translate("Ok"),
        CancelText = _mvxTextProvider.Translate("NotAgain"),
        OnAction = showAgain =>
        {
          ((Api.Account) oldVersionAccount).DidConfirmOldSoftwareVersion =
            !showAgain;
          // showAgain is the Confirm result: true for Ok, false for NotAgain. The flag is set on
          // both paths, so Ok stores false and the account no longer matches the in-memory filter.
          // Only NotAgain persists it through UpdateAccount.
          if (showAgain)
            return;
          _accountManager.UpdateAccount(oldVersionAccount);
        }
      });
    }
  }
}
