using System.Threading.Tasks;
using System.Windows;
using Core.Common;
using Core.Contract.Data.IO;
using Core.Contract.DependencyInjection;
using Core.Contract.Interfaces.Mvvm;
using Prism.Mvvm;

namespace GARLELIO.RequirementsInstaller
{
    /// <summary>
    /// Base of the installer's view models: it owns its window (View), is its data context, and
    /// hears when the window is loaded and closed. Busy/Free mark a running command.
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
        private bool _isBusy;

        protected ViewModelBase(Window view)
        {
            DependencyInjectionService = AutofacDependencyInjector.ResolveService<IDependencyInjectionService>();
            DisplayMessageService = DependencyInjectionService.Resolve<IDisplayMessageService>();
            FileService = DependencyInjectionService.Resolve<IFileService>();
            SetView(view);
        }

        public Window View { get; private set; }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        protected IDependencyInjectionService DependencyInjectionService { get; }

        protected IDisplayMessageService DisplayMessageService { get; }

        protected IFileService FileService { get; }

        /// <summary>
        /// Takes a window as the view, keeping the data context the previous one had.
        /// </summary>
        protected void SetView(Window view)
        {
            view.DataContext = View?.DataContext;
            View = view;
            view.Loaded += async (s, e) => await OnViewLoaded();
            view.Closed += (s, e) =>
            {
                OnViewClosed();
                RegisterViewWhenClosed();
            };
        }

        protected void SetViewDataContext(object dataContext) => View.DataContext = dataContext;

        protected void Busy() => IsBusy = true;

        protected void Free() => IsBusy = false;

        protected virtual Task OnViewLoaded() => Task.CompletedTask;

        protected virtual void OnViewClosed()
        {
        }

        /// <summary>
        /// A closed window can't be shown again: a view model shown more than once sets a new view here.
        /// </summary>
        protected virtual void RegisterViewWhenClosed()
        {
        }
    }
}
