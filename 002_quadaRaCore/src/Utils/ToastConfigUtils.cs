/*
 * Builds Acr.UserDialogs toast configurations styled from the current Xamarin.Forms application's
 * resources. Error and info toasts differ only in their background colour resource. Both use white
 * text, appear at the bottom and last three seconds unless a duration is given.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace quadaRa.Core.Utils
{
  public static class ToastConfigUtils
  {
    public static ToastConfig CreateErrorConfig(string message,
      TimeSpan?                        duration = null)
    {
      var resources = Application.Current.Resources;
      // The key must exist and hold a Color. A missing key or a value of another type throws here.
      var backgroundColor =
        (Color) resources["ToastErrorBackgroundColor"];
      var messageTextColor = (Color) resources["TextWhiteColor"];

      return new ToastConfig(message)
      {
        BackgroundColor = backgroundColor
          .ConvertToSystemDrawingColor(),
        MessageTextColor =
          messageTextColor.ConvertToSystemDrawingColor(),
        Duration =
          duration ??
          TimeSpan.FromSeconds(3),
        Position = ToastPosition.Bottom
      };
    }

    public static ToastConfig CreateInfoConfig(
      string message,
      TimeSpan? duration = null)
    {
      var resources = Application.Current.Resources;
      var backgroundColor =
        (Color) resources["ToastInfoBackgroundColor"];
      var messageTextColor = (Color) resources["TextWhiteColor"];

      return new ToastConfig(message)
      {
        BackgroundColor = backgroundColor
          .ConvertToSystemDrawingColor(),
        MessageTextColor =
          messageTextColor.ConvertToSystemDrawingColor(),
        Duration =
          duration ??
          TimeSpan.FromSeconds(3),
        Position = ToastPosition.Bottom
      };
    }
  }
}
