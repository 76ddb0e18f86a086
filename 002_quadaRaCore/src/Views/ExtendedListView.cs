/*
 * ListView that turns taps into command calls. Each tapped item goes through an Rx pipeline to
 * SelectItem, which runs SelectedCommand when the command allows it and then clears the selection
 * unless KeepSelected is set. The view owns a CompositeDisposable holding the tap subscription and
 * a disposable that undoes bindings. Dispose, which the finalizer also calls, releases them
 * together.
 */
using System;
using Xamarin.Forms;
using System.Reactive.Linq;
using quadaRa.Core.Utils;
using System.Reactive.Disposables;

namespace quadaRa.Core.Views
{
    public class ExtendedListView : ListView, IDisposer
    {
        public static readonly BindableProperty SelectedCommandProperty = BindableProperty.Create(nameof(SelectedCommand), typeof(System.Windows.Input.ICommand), typeof(ExtendedListView), null);

        public System.Windows.Input.ICommand SelectedCommand { get => (System.Windows.Input.ICommand)GetValue(SelectedCommandProperty); set => SetValue(SelectedCommandProperty, value); }

        public static readonly BindableProperty SelectedCommandParameterProperty = BindableProperty.Create(nameof(SelectedCommandParameter), typeof(object), typeof(ExtendedListView), null);

        public object SelectedCommandParameter { get => GetValue(SelectedCommandParameterProperty); set => SetValue(SelectedCommandParameterProperty, value); }

        public static readonly BindableProperty KeepSelectedProperty = BindableProperty.Create(nameof(KeepSelectedProperty), typeof(bool), typeof(ExtendedListView), false);

        public bool KeepSelected { get => (bool)GetValue(KeepSelectedProperty); set => SetValue(KeepSelectedProperty, value); }

        #region construction and destructor

        /// <summary>
        /// Cells are reused through RecycleElement. The disposables container has to exist before
        /// the subscriptions below are tied to this view.
        /// </summary>
        public ExtendedListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            _disposables = new CompositeDisposable();

            // Tapped events become a stream of items, which is scheduled through CreateOn.TaskPool
            // before SelectItem runs.
            Observable.FromEventPattern<ItemTappedEventArgs>(
                    h => ItemTapped += h,
                    h => ItemTapped -= h)        
                .Select(x => x.EventArgs.Item)
                .Schedule(CreateOn.TaskPool)
                .Subscribe(SelectItem)
                .DependsOn(this);

            // UnapplyBindings runs once this wrapper is disposed.
            System.Reactive.Disposables.Disposable.Create(() => UnapplyBindings())
                .DependsOn(this);
        }

        ~ExtendedListView()
        {
            Dispose();
        }

        /// <summary>
        /// The command runs only for a non-null item, with a command set, whose CanExecute accepts
        /// it. The selection is cleared afterwards whether or not the command ran.
        /// </summary>
        private void SelectItem(object item)
        {
            if (item != null)
                if (SelectedCommand != null)
                    if (SelectedCommand.CanExecute(item))
                        SelectedCommand.Execute(item);

            if (!KeepSelected)
                SelectedItem = null;
        }

        public void DisposeMeToo(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        /// <summary>
        /// Disposes every registered item. After this, an Add on the disposed CompositeDisposable
        /// disposes the new item at once.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }

        public bool IsDisposed => _disposables.IsDisposed;

        private readonly CompositeDisposable _disposables;

        #endregion

        private object FirstOrDefault(System.Collections.IEnumerable e)
        {
            if (e == null)
                return null;
            System.Collections.IEnumerator enumerator = e.GetEnumerator();

            if (enumerator.MoveNext())
                return enumerator.Current;

            return null;
        }

        private object LastOrDefault(System.Collections.IEnumerable e)
        {
            if (e == null)
                return null;

            System.Collections.IEnumerator enumerator = e.GetEnumerator();
            object lastItem = null;
            while (enumerator.MoveNext())
                lastItem = enumerator.Current;

            return lastItem;
        }
    }   
}
