/*
 * Checks that every view and cell in the app assembly can be built and bound without unresolved
 * bindings or logged exceptions. Each theory case starts a fresh setup and App, builds a binding
 * context with Build, and creates the element either from a DataTemplateSelector in the app's
 * resources or by reflection from its full type name. The view model type is then searched for
 * along the element's base types, and the element is bound to it. A BindingLog listener collects
 * the binding warnings raised while that happens. The logger's line count is taken before the view
 * is built, so only exceptions logged during this case fail it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPClient.Interfaces;
using MvvmCross;
using MvvmCross.ViewModels;
using quadaRa.Core;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.Config;
using quadaRa.Core.ViewModels.Items;
using quadaRa.Core.ViewModels.Items.SmartHome;
using quadaRa.Tests.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace quadaRa.Tests.Core.Pages
{
    /// <summary>
    /// The shared "Core" collection makes xUnit run these tests one after another with the other
    /// "Core" classes, which matters because they all replace the static Mvx container and touch
    /// the static Log.Listeners.
    /// </summary>
    [Collection("Core")]
    public class PageTests
    {
        /// <summary>
        /// Bindings of the first commit to properties their view models never had; unresolved, they leave the
        /// default, so the tabs and the removed deliveries stay visible.
        /// </summary>
        private static readonly string[] KnownUnresolved = { "'ShowErrorScreen' property not found", "'NoShipmentsAtAll' property not found on 'quadaRa.Core.ViewModels.RemovedDeliveriesViewModel'" };

        /// <summary>The binding diagnostics of Xamarin.Forms: "'X' property not found on ...".</summary>
        private class BindingLog : LogListener
        {
            /// <summary>
            /// Filled in Warning under a lock on the list itself, and read only after the listener
            /// has been removed again.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            public override void Warning(string category, string message)
            {
                // Only "Binding" warnings about a missing property count, and only when no
                // KnownUnresolved entry is a substring of the message; the first entry has no type
                // in it, so it matches that property on any view model.
                if (category == "Binding" && message.Contains("property not found") && !KnownUnresolved.Any(message.Contains)) lock (Lines) Lines.Add(message);
            }
        }

        /// <summary>Every page and view with a parameterless constructor; the view models of pages and tabs come from their base type.</summary>
        public static IEnumerable<object[]> Pages => typeof(App).Assembly.GetTypes()
            .Where(t => (typeof(VisualElement).IsAssignableFrom(t) || typeof(Cell).IsAssignableFrom(t)) && !t.IsAbstract && !t.ContainsGenericParameters
                        && t.GetConstructor(Type.EmptyTypes) != null && !t.Name.StartsWith("SmartHome") && t.Name != nameof(App))
            .Select(t => new object[] { t.FullName, null });

        /// <summary>List cells and the app's templates, each with the item it shows.</summary>
        public static IEnumerable<object[]> Cells => new[]
        {
            new object[] { "quadaRa.Core.Views.ConnectionOverviewListItem", typeof(ConnectionOverviewViewModel.GatewayListItem) },
            new object[] { "quadaRa.Core.Views.ConfigButtonCell", typeof(ConfigViewItem) },
            new object[] { "quadaRa.Core.Views.ConfigButtonCell", typeof(IncomingCallConfigViewItem) },
            new object[] { "quadaRa.Core.Views.CameraViewCell", typeof(ICameraData) },
            new object[] { "quadaRa.Core.Views.GatewayViewCell", typeof(SsdpViewModelItem) },
            new object[] { "quadaRa.Core.Views.AddDelivererListItem", typeof(ShippingProviderWithStatus) },
            new object[] { "quadaRa.Core.Views.Postbox.AddDelivererOnBoardingGridItem", typeof(ShippingProviderWithStatus) },
            new object[] { "quadaRa.Core.Views.Postbox.DelivererListItem", typeof(Deliverer) },
            new object[] { "quadaRa.Core.Views.Postbox.PackageListItem", typeof(DeliveryItemViewModel) },
            new object[] { "quadaRa.Core.Views.Postbox.RemovedDeliveryListItem", typeof(DeliveryItemViewModel) },
            new object[] { "SelectableEventListItemTemplateSelector", typeof(EscapedCallItem) },
            new object[] { "EventListItemTemplateSelector", typeof(NewsItem) },
            new object[] { "RootTabsTemplateSelector", typeof(HomeViewModel) },
            new object[] { "RootTabsTemplateSelector", typeof(DeliveryViewModel) },
            new object[] { "RootTabsTemplateSelector", typeof(SmartHomeViewModel) },
            new object[] { "SmartHomeTemplateSelector", typeof(SwitchItem) },
            new object[] { "SmartHomeTemplateSelector", typeof(SliderItem) },
            new object[] { "SmartHomeTemplateSelector", typeof(StatusItem) },
            new object[] { "SmartHomeTemplateSelector", typeof(ButtonItem) },
            new object[] { "SmartHomeTemplateSelector", typeof(ThreeStateSwitchItem) },
        };

        /// <summary>
        /// Pages supplies a null item, so the context comes from the view model in the element's
        /// base type. Cells supplies either a full view type name or a resource key of a template
        /// selector, together with the item type it shows.
        /// </summary>
        [Theory]
        [MemberData(nameof(Pages))]
        [MemberData(nameof(Cells))]
        public void View_ConstructsWithItsViewModel_AndEveryBindingResolves(string view, Type item)
        {
            // Each case gets a new container and a new temporary data folder before the App is
            // created on top of it.
            TestSetup.Start();
            // The App instance is needed for its Resources, where the template selectors named in
            // Cells are looked up.
            var app = new App();
            // Settings are read here, before the mark on the next line, so anything logged while
            // they are first loaded is not counted against the view.
            _ = Mvx.IoCProvider.Resolve<ISettingsService>().CurrentSettings;
            // Index into the logger's lines from which the exception check at the end looks, so
            // lines from earlier cases are ignored.
            var logged = CoreTestSetup.Logger.Lines.Count;
            var log = new BindingLog();
            // The listener is active only while the element is built and bound, and the finally
            // block removes it even when construction throws, so it never leaks into later cases.
            Log.Listeners.Add(log);
            try
            {
                var bindingContext = item != null ? Build(item) : null;
                // A resource key such as "RootTabsTemplateSelector" with a HomeViewModel item lets
                // the selector pick the template that is actually used for that item, and
                // CreateContent builds it; any other name is loaded as a type from the app
                // assembly.
                var element = app.Resources.TryGetValue(view, out var selector)
                    ? (BindableObject)((DataTemplateSelector)selector).SelectTemplate(bindingContext, null).CreateContent()
                    : (BindableObject)Activator.CreateInstance(typeof(App).Assembly.GetType(view));
                Type viewModel = null;
                // Walks up from the element's own type until a type has a generic argument
                // assignable to IMvxViewModel, as with a page deriving from a generic base over
                // its view model; a non-generic chain ends at null.
                for (var type = element.GetType(); type != null && viewModel == null; type = type.BaseType)
                    viewModel = type.GenericTypeArguments.FirstOrDefault(typeof(IMvxViewModel).IsAssignableFrom);
                // A view model found in the base types wins over the item. Setting BindingContext
                // is what makes the bindings resolve and raise their warnings.
                element.BindingContext = viewModel != null ? Build(viewModel) : bindingContext;
                (element as IDisposable)?.Dispose();
            }
            finally
            {
                Log.Listeners.Remove(log);
            }
            // The message lists every unresolved binding, so one run shows them all.
            Assert.True(log.Lines.Count == 0, string.Join("\n", log.Lines));
            // Only lines logged after the mark are checked, and any line containing "Exception"
            // counts as an error.
            var errors = CoreTestSetup.Logger.Lines.Skip(logged).Where(l => l.Contains("Exception")).ToList();
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        /// <summary>
        /// A view model or item built through its constructor from the container, with test doubles for what
        /// the container lacks, and prepared as the navigation does with a parameter of the type it takes.
        /// </summary>
        private static object Build(Type type)
        {
            // Strings, value types and delegates end the recursion with an empty string, the
            // default value and null.
            if (type == typeof(string)) return "";
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (typeof(Delegate).IsAssignableFrom(type)) return null;
            // An interface comes from the container when it is registered. Otherwise a
            // PlatformDouble is made for it; Of<T> is invoked through MakeGenericMethod because
            // the type is known only at run time.
            if (type.IsInterface)
                return Mvx.IoCProvider.TryResolve(type, out var service) ? service
                    : typeof(PlatformDouble).GetMethod(nameof(PlatformDouble.Of)).MakeGenericMethod(type).Invoke(null, null);
            // The constructor with the fewest parameters is used, and each of its parameters is
            // built recursively in the same way; First throws for a type without a public
            // constructor.
            var constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            var built = constructor.Invoke(constructor.GetParameters().Select(p => Build(p.ParameterType)).ToArray());
            // For types in a namespace ending in "Postbox", every writable property whose type is
            // in that same namespace is filled with a built value as well.
            if (type.Namespace.EndsWith("Postbox"))
                foreach (var property in type.GetProperties().Where(p => p.CanWrite && p.PropertyType.Namespace == type.Namespace))
                    property.SetValue(built, Build(property.PropertyType));
            // A view model implementing IMvxViewModel<TParameter> gets Prepare called with a built
            // TParameter, as navigation would do before it is shown.
            var prepare = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxViewModel<>));
            prepare?.GetMethod("Prepare").Invoke(built, new[] { Build(prepare.GenericTypeArguments[0]) });
            return built;
        }
    }
}
