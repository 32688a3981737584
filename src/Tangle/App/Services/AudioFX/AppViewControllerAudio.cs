/*
 * Plays the server-join sound at full volume whenever the app view controller opens a view that is
 * an ISessionView; other views play nothing.
 */
namespace Tangle.App.Services.AudioFX
{
    public class AppViewControllerAudio
    {
        private readonly IAppViewController _appViewController;
        private readonly IAudioFXService _fx;

        public AppViewControllerAudio(IAppViewController appViewController, IAudioFXService fx)
        {
            _appViewController = appViewController;
            _fx = fx;

            _appViewController.ViewOpened += OnViewOpened;
        }

        private void OnViewOpened(IView view)
        {
            if (view is ISessionView)
                _fx.Play(AudioKey.SERVER_JOIN, 1f);
        }
    }
}
