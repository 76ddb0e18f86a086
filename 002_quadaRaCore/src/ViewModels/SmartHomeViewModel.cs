/*
 * Runs a smart home tab: it loads compartments from the smart home service, flattens each
 * compartment tree into named groups of components, turns each component into an item through the
 * factory, and publishes the groups through Items. Each item is wired both ways, so incoming value
 * updates are written into the item and the item's own changes are sent back to the service.
 * Reload disposes all per-item subscriptions before loading again. Compartment display names live
 * in settings, keyed by the formatted path. The edit dialog fills OldName and NewName, and saving
 * writes the name to settings, persists it and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Resources;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.SmartHome;
using quadaRa.Core.Services.SmartHome.Factories;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Items.SmartHome;
using quadaRa.Core.ViewModels.Popups;
using quadaRa.Core.ViewModels.Config;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Core.ViewModels
{
    public class SmartHomeViewModel : BaseNavigationViewModel, ITabViewModel
    {
        private readonly ILogger _logger;
        private readonly ISmartHomeService _smartHomeService;
        private readonly ISmartHomeItemFactory _smartHomeItemFactory;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Parent of one Disposer per tracked item, registered under the item's topic path; Reload
        /// clears it, and it is itself tied to this view model's lifetime.
        /// </summary>
        private readonly Disposer _componentSubscriptions = new Disposer();

        public ReactiveProperty<string> BadgeText { get; }
        public ReactiveProperty<bool> IsTabSelected { get; }
        public ReactiveProperty<bool> IsConnected { get; }
        public ReactiveProperty<bool> IsLoading { get; }
        public ReactiveProperty<bool> ShowEditDialog { get; }

        /// <summary>
        /// Replaced with a fresh list on every successful load rather than edited in place.
        /// </summary>
        public ReactiveProperty<List<GroupedSmartHomeBaseModel>> Items { get; }
        public ReactiveCommand ToConnectionsCommand { get; }
        public ReactiveCommand ReloadCommand { get; }
        public ReactiveCommand EditCommand { get; }
        public ReactiveCommand SetNewName { get; }
        public ReactiveCommand CancelEdit { get; }

        /// <summary>
        /// Holds the compartment's settings key (its formatted path), not its display name.
        /// </summary>
        public ReactiveProperty<String> OldName { get; set; }
        public ReactiveProperty<String> NewName { get; set; }

        public SmartHomeViewModel(
            IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            ILogger logger,
            ISmartHomeService smartHomeService,
            ISmartHomeItemFactory smartHomeItemFactory,
            ISettingsService settingsService)
            : base(logProvider, navigationService)
        {
            _logger = logger;
            _smartHomeService = smartHomeService;
            _smartHomeItemFactory = smartHomeItemFactory;
            _settingsService = settingsService;

            BadgeText = new ReactiveProperty<string>(this, nameof(BadgeText), "");
            IsTabSelected = new ReactiveProperty<bool>(this, nameof(IsTabSelected), false);
            IsConnected = new ReactiveProperty<bool>(this, nameof(IsConnected), false);
            IsLoading = new ReactiveProperty<bool>(this, nameof(IsLoading), false);
            ShowEditDialog = new ReactiveProperty<bool>(this, nameof(ShowEditDialog), false);

            Items = new ReactiveProperty<List<GroupedSmartHomeBaseModel>>(this, nameof(Items), new List<GroupedSmartHomeBaseModel>());
            // The action is empty; navigation happens through the subscription made in
            // NavigateToConnectionsPageWhenButtonIsPressed.
            ToConnectionsCommand = new ReactiveCommand(() => { });
            ReloadCommand = new ReactiveCommand(Reload);
            SetNewName = new ReactiveCommand(SaveNewName);
            CancelEdit = new ReactiveCommand(CancelNameEdit);
            OldName = new ReactiveProperty<string>(this, nameof(OldName), "");
            NewName = new ReactiveProperty<string>(this, nameof(NewName), "");
            EditCommand = new ReactiveCommand(() => { });
            
            // Dispose all Compartments, when ViewModel is disposed
            _componentSubscriptions.DependsOn(this);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The navigation subscription is attached before the first load starts.
            NavigateToConnectionsPageWhenButtonIsPressed();

            Reload();
        }

        private void NavigateToConnectionsPageWhenButtonIsPressed()
        {
            // Each execution starts Navigate on the task pool through SelectMany, and the
            // subscription ends with ViewModelLifeTime.
            ToConnectionsCommand
                .SelectMany(_ => Observable.FromAsync(() => Navigate<ConnectionOverviewViewModel>(), Schedulers.TaskPool))
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        private void LoadCompartments()
        {
            _smartHomeService.GetCompartments()
                .Prepare(() => { IsConnected.Value = true; IsLoading.Value = true; })
                .Select(
                    compartments => compartments
                        .Select(compartment => GetGroupedComponents(compartment, (c, subPath) => string.IsNullOrEmpty(subPath) ? c.Label : c.Label + " - " + subPath))
                        .SelectMany(a => 
                        {
                            List<GroupedSmartHomeBaseModel> b = new List<GroupedSmartHomeBaseModel>();
                            foreach ((string, IEnumerable<IComponent>) compartment in a)
                            {
                                // Must run before the lookup below, otherwise indexing
                                // compartmentNames with a new key would throw; a new key starts
                                // out named after itself.
                                CacheCompartmentInSettings(compartment.Item1);

                                Dictionary<string, string> compartmentNames = _settingsService.CurrentSettings.CurrentGeneralSettings.CompartmentNames;
                                var group = new GroupedSmartHomeBaseModel
                                {
                                    Name = compartmentNames[compartment.Item1],
                                    EditName = () => ShowEditCompartmentDialog(compartmentNames[compartment.Item1], compartment.Item1),
                                    OriginalName = compartment.Item1
                                };
                                compartment.Item2.ForEach(component =>
                                {
                                    // A component the factory or tracking rejects is logged and
                                    // skipped, so it does not drop the rest of its group.
                                    try
                                    {
                                        ISmartHomeBaseItem item = _smartHomeItemFactory.Create(component);

                                        TrackComponentItem(item);

                                        group.Add(item);
                                    }
                                    catch (Exception e)
                                    {
                                        _logger.LogException(e);
                                    }
                                });
                                // Groups left empty, either because every component failed or
                                // because the compartment's component list was empty, are not
                                // shown.
                                if (group.Count > 0)
                                {
                                    b.Add(group);
                                }
                            }
                            return b;
                        }))
                .DoError(err => { _logger.LogException(err); IsConnected.Value = false; IsLoading.Value = true; })
                .Retry(TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(10), Schedulers.TaskPool)
                .Subscribe(
                    groups => Items.Value = groups.ToList(),
                    err => { _logger.LogException(err); IsConnected.Value = false; IsLoading.Value = false; },
                    () => { IsLoading.Value = false; IsConnected.Value = true; }
                )
                .DependsOn(this, "loading compartments");
        }

        private void TrackComponentItem(ISmartHomeBaseItem item)
        {
            // Both subscriptions below depend on this disposer, so clearing
            // _componentSubscriptions ends an item's incoming and outgoing traffic together.
            var disposer = new Disposer().DependsOn(_componentSubscriptions, item.Component.TopicPath);

            // The callback passed here writes connection-state reports into IsConnected.
            _smartHomeService.OnValueUpdate(item.Component, x => IsConnected.Value = x)
                .LogError(_logger)
                .Subscribe(
                    u =>
                    {
                        try
                        {
                            // A payload the item cannot accept is logged with the item's label and
                            // topic path instead of escaping the handler.
                            item.SetSerializedValue(u.Payload);
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(item.Component.Label + " (" + item.Component.TopicPath + ") could not set value", LogLevel.Info);
                            _logger.LogException(ex);
                        }
                    },
                    err => _logger.LogException(err)
                ).DependsOn(disposer);

            // Each serialized change from the item is wrapped in a ValueUpdate for its component;
            // the empty onNext only keeps the send pipeline subscribed.
            _smartHomeService.SendValueUpdates(
                    item.GetSerializedValueChanges().Select(data =>
                        new ValueUpdate {Component = item.Component, Payload = data}))
                .LogError(_logger)
                .Subscribe(
                    _ => { },
                    err => _logger.LogException(err)
                ).DependsOn(disposer);
        }

        private void Reload()
        {
            // Clearing first makes sure items from the previous load stop receiving and sending
            // before new items are created.
            _componentSubscriptions.Clear();
            LoadCompartments();
        }

        /// <summary>
        /// Collects the components of a compartment and of its subcompartments, grouped by their formatted path.
        /// Subcompartment groups with the same path are merged; groups without components are skipped.
        /// </summary>
        /// <param name="compartment"></param>
        /// <param name="pathFormatter"></param>
        /// <returns>All groups or an empty List, if the compartment has neither components nor compartments</returns>
        private IEnumerable<(String, IEnumerable<IComponent>)> GetGroupedComponents(
            ICompartment compartment,
            Func<ICompartment, string, string> pathFormatter)
        {
            // Own components come first under the compartment's own formatted name, followed by
            // the merged subcompartment groups; a non-null but empty Components list still adds an
            // empty group, which parents filter out and LoadCompartments drops.
            List<(String, IEnumerable<IComponent>)> components = new List<(String, IEnumerable<IComponent>)>();

            if (compartment.Components != null)
            {
                components.Add((pathFormatter(compartment, string.Empty), compartment.Components));
            }

            if (compartment.Compartments != null)
            {
                Dictionary<String, List<IComponent>> temp = new Dictionary<String, List<IComponent>>();
                foreach (ICompartment subcomponent in compartment.Compartments)
                {
                    foreach ((string, IEnumerable<IComponent>) group in GetGroupedComponents(subcomponent, pathFormatter)
                        .Where(x => x.Item2 != null && x.Item2.Any()))
                    {
                        // Prefixing the parent's label means two child compartments with the same
                        // label share a key; for example two "Lights" children under "Hall" both
                        // map to "Hall - Lights" and their components are concatenated.
                        string key = pathFormatter(compartment, group.Item1);

                        // Add or generate group
                        if (temp.ContainsKey(key))
                        {
                            temp[key].AddRange(group.Item2);
                        }
                        else
                        {
                            // ToList copies the components, so a later AddRange for the same key
                            // extends this copy rather than the compartment's own collection.
                            temp.Add(key, group.Item2.ToList());
                        }
                    }
                }
                components.AddRange(
                    temp.Select(kv => ((String)kv.Key, (IEnumerable<IComponent>)kv.Value))
                    .ToList()
                );
            }

            // Only a warning is logged; the returned list is empty in this case.
            if (compartment.Compartments == null && compartment.Components == null)
            {
                _logger.LogException(new Exception("compartment " + compartment.Label + " (" + compartment.Id + ") has neither Compartments nor Components"), logLevel: LogLevel.Warning);
            }

            return components;
        }

        private void CacheCompartmentInSettings(string compartment)
        {
            // An identity mapping is added only when the key is absent, so a rename made earlier
            // survives reloads; these additions are persisted only when Save runs elsewhere.
            if(!(_settingsService.CurrentSettings.CurrentGeneralSettings.CompartmentNames.Keys.Contains(compartment)))
            {
                _settingsService.CurrentSettings.CurrentGeneralSettings.CompartmentNames.Add(compartment, compartment);
            }
        }

        private void ShowEditCompartmentDialog(String currentName, String originalName)
        {
            this.OldName.Value = originalName;
            // An unrenamed compartment opens with an empty field instead of its key.
            this.NewName.Value = (originalName == currentName) ? string.Empty : currentName;
            this.ShowEditDialog.Value = true;
        }

        private void SaveNewName()
        {
            // A blank or whitespace-only entry resets the display name to the key itself.
            if (NewName.Value.Trim().Length == 0)
            {
                _settingsService.CurrentSettings.CurrentGeneralSettings.CompartmentNames[OldName.Value] = OldName.Value;
            }
            else
            {
                _settingsService.CurrentSettings.CurrentGeneralSettings.CompartmentNames[OldName.Value] = NewName.Value;
            }
            // Persists the change, then closes the dialog and reloads so the groups are rebuilt
            // with the new name.
            _settingsService.Save();
            this.ShowEditDialog.Value = false;
            Reload();
        }

        private void CancelNameEdit()
        {
            // Settings are left untouched; only the entry field and the dialog flag are reset.
            this.NewName.Value = "";
            this.ShowEditDialog.Value = false;
        }

        /// <summary>
        /// One display group: Name is what is shown, while OriginalName is the settings key used
        /// for renaming.
        /// </summary>
        public class GroupedSmartHomeBaseModel : ObservableCollection<ISmartHomeBaseItem>
        {
            public string Name { get; set; }
            public string OriginalName { get; set; }
            public ReactiveCommand EditCommand { get; set; }
            public Action EditName { get; set; }

            public GroupedSmartHomeBaseModel()
            {
                // The command reads EditName when it runs, so the delegate may be assigned after
                // construction, as LoadCompartments does.
                EditCommand = new ReactiveCommand(() => { EditName(); });
            }

        }

    }
}
