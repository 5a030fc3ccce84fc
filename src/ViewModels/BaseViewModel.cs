using AppService.Component;
using AppService.Core;
using AppService.VVM;

namespace GarlaRel.ViewModels
{
    /// <summary>
    /// Base of GarlaRel's view models: the analytics manager, the view they were loaded with and
    /// the current language's strings.
    /// </summary>
    public class BaseViewModel : ViewModelBase
    {
        protected IGAManager _gAManager;
        protected IView _view;

        public BaseViewModel()
        {
            _gAManager = IoC.Get<IGAManager>();
        }

        public override void OnViewLoaded(IView view)
        {
            _view = view;
            base.OnViewLoaded(view);
        }

        public string GetLanguageString(string key)
        {
            return IoC.Get<ILanguageService>().GetString(key);
        }

        public virtual void OnBackToMain(ref bool isCancel)
        {
        }
    }
}
