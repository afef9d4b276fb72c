// Stand-in for MvvmCross 5's view-model layer (MvvmCross.Core.ViewModels): property change
// notification raised on the main thread, view models with their lifecycle, commands, the
// application with its navigation app start, and view-model requests.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform.Platform
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }
}

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
            => RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => InvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));

        /// <summary>
        /// Runs the action through the platform's dispatcher, or at once when no platform is there.
        /// </summary>
        protected void InvokeOnMainThread(Action action)
        {
            if (Mvx.CanResolve<IMvxMainThreadDispatcher>())
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(action);
            else
                action();
        }
    }

    public interface IMvxViewModel
    {
        void Start();
        void ViewAppeared();
        void ViewDisappearing();
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void Start() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }

        protected bool Close(IMvxViewModel viewModel)
        {
            Mvx.Resolve<IMvxNavigationService>().Close(viewModel);
            return true;
        }
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public interface IMvxCommand : ICommand
    {
        void Execute();
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// In this stub CanExecute is always true and CanExecuteChanged drops its handlers, unlike
        /// MvvmCross, whose MvxCommand takes an optional canExecute function and can raise the
        /// event.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => Execute();

        public void Execute() => _execute();
    }

    /// <summary>
    /// The parameter is converted to T, so a view may pass an int to a float command.
    /// </summary>
    public class MvxCommand<T> : IMvxCommand
    {
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// As above, the generic command here drops CanExecuteChanged handlers and always answers
        /// true, where MvvmCross's MvxCommand&lt;T&gt; consults its optional canExecute function.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute() => Execute(null);

        public void Execute(object parameter)
        {
            if (parameter == null || parameter is T)
                _execute(parameter == null ? default(T) : (T)parameter);
            else if (typeof(T).IsEnum)
                _execute((T)Enum.ToObject(typeof(T), parameter));
            else
                _execute((T)Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture));
        }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(IMvxViewModel viewModel) : base(viewModel.GetType())
        {
            ViewModelInstance = viewModel;
        }

        public IMvxViewModel ViewModelInstance { get; }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public class MvxNavigationServiceAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null)
        {
            Mvx.Resolve<IMvxNavigationService>().Navigate<TViewModel>().Wait();
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        protected System.Collections.Generic.IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

        protected void RegisterNavigationServiceAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.RegisterSingleton<IMvxAppStart>(new MvxNavigationServiceAppStart<TViewModel>());
    }
}
