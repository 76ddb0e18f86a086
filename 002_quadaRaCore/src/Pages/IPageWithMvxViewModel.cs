/*
 * Disposable page that carries a settable MvvmCross view model.
 */
using System;
using MvvmCross.ViewModels;

namespace quadaRa.Core.Pages
{
    public interface IPageWithMvxViewModel : IDisposable
    {
        IMvxViewModel PageViewModel { get; set; }
    }
}
