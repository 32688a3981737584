/*
 * Switches the app between three view scenes, Login, Server Select and Session, loading each
 * additively through Zenject with at most one view scene kept as current. Every Load method first
 * records its target view, so a repeated request returns early and the disconnect handlers can
 * tell what is showing. It replaces the previous load's token source and links it with the dispose
 * token and the caller's token. A failed step falls back down the chain: session goes to server
 * select while the client is connected, and server select goes to login. Client and session
 * disconnect events start the same fallbacks. Dispose cancels its token, unsubscribes and unloads
 * the current scene.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using OneOf;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Tangle.App.Unity
{
    public class UnityAppViewController : IAppViewController, IDisposable
    {
        /// <summary>
        /// Only LoadView sets this. It holds the view found in the scene loaded most recently.
        /// </summary>
        public IView CurrentView { get; private set; }

        public event Action<IView> ViewOpened;
        public event Action<IView> ViewClosing;

        /// <summary>
        /// The default Scene is invalid, so IsValid being false marks the first load, when no
        /// transition is played.
        /// </summary>
        private Scene _currentViewScene;
        /// <summary>
        /// This is set as soon as a load starts, before any await, so a second request for the same
        /// view is turned away while the first is still running.
        /// </summary>
        private TargetView _targetView;
        private CancellationTokenSource _disposeCts;
        /// <summary>
        /// It is released and replaced at the start of every Load call, and each load's linked
        /// token includes it.
        /// </summary>
        private CancellationTokenSource _loadCts;

        private readonly ITangleLogger _logger;
        private readonly ITransition _transition;
        private readonly ZenjectSceneLoader _sceneLoader;
        private readonly IClient _client;
        private readonly Session _session;
        private readonly TangleEnvironmentSettings _tangleEnvironmentSettings;

        public UnityAppViewController(IClient client, Session session, TangleEnvironmentSettings tangleEnvironmentSettings, ITangleLogger logger, ITransition transition, ZenjectSceneLoader sceneLoader)
        {
            _client = client;
            _session = session;
            _tangleEnvironmentSettings = tangleEnvironmentSettings;
            _logger = logger;
            _sceneLoader = sceneLoader;
            _transition = transition;

            _targetView = TargetView.None;
            _disposeCts = new CancellationTokenSource();

            _client.Disconnected += OnClientDisconnected;
            _session.Disconnected += OnSessionDisconnected;
        }

        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _disposeCts);
            _targetView = TargetView.None;

            _client.Disconnected -= OnClientDisconnected;
            _session.Disconnected -= OnSessionDisconnected;

            // Dispose is synchronous, so the unload is started here and not awaited.
            if (_currentViewScene.IsValid())
                SceneManager.UnloadSceneAsync(_currentViewScene);
        }

        /// <summary>
        /// The handler is async void, so nothing could observe a cancellation thrown after Dispose;
        /// it is suppressed. It does nothing while login is already the target.
        /// </summary>
        private async void OnClientDisconnected(ClientDisconnectReason reason)
        {
            if (_targetView != TargetView.Login)
                await LoadLogin(_disposeCts.Token).SuppressCancellationThrow();
        }

        private async void OnSessionDisconnected(SessionDisconnectReason reason)
        {
            // Only a session drop that happens while the session view is the target leads back to
            // server select.
            if (_targetView == TargetView.Session)
                await LoadServerSelect(_client.Context.User, _disposeCts.Token).SuppressCancellationThrow();
        }

        public async UniTask LoadLogin(CancellationToken cancellationToken)
        {
            if (_targetView == TargetView.Login)
            {
                _logger.Warning("Login is already loading/loaded");
                return;
            }

            CancellationTokenSourceUtility.Release(ref _loadCts);
            _loadCts = new CancellationTokenSource();

            // This runs before _targetView changes, so a cancelled call or a disposed controller
            // leaves the recorded target as it was.
            ThrowIfCancelledOrDisposed(cancellationToken);

            // The linked token is cancelled by a newer load, by Dispose or by the caller,
            // whichever comes first.
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_loadCts.Token, _disposeCts.Token, cancellationToken))
            {
                _targetView = TargetView.Login;
                var newViewScene = !_currentViewScene.IsValid();

                if (!newViewScene)
                    await _transition.Begin(linkedCts.Token);

                if (CurrentView != null)
                    ViewClosing?.Invoke(CurrentView);

                // The session is disconnected before the client, so no session is left running
                // over a closed client.
                if (_session.ConnectionState != SessionConnectionState.Disconnected)
                    await _session.Disconnect(new RequestedDisconnect());

                if (_client.ConnectionState != ClientConnectionState.Disconnected)
                    await _client.Disconnect(new RequestedDisconnect());

                var loginView = await LoadView<LoginView>("Login", linkedCts.Token);
                await loginView.Load(linkedCts.Token);

                ViewOpened.SafeInvoke(CurrentView, _logger.Exception);
                if (!newViewScene)
                    await _transition.End(linkedCts.Token);
            }
        }

        public async UniTask LoadServerSelect(User user, CancellationToken cancellationToken)
        {
            if (_targetView == TargetView.ServerSelect)
            {
                _logger.Warning("Server Select is already loading/loaded");
                return;
            }

            CancellationTokenSourceUtility.Release(ref _loadCts);
            _loadCts = new CancellationTokenSource();

            ThrowIfCancelledOrDisposed(cancellationToken);

            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_loadCts.Token, _disposeCts.Token, cancellationToken))
            {
                _targetView = TargetView.ServerSelect;
                var newViewScene = !_currentViewScene.IsValid();

                if (!newViewScene)
                    await _transition.Begin(linkedCts.Token);

                if (_session.ConnectionState != SessionConnectionState.Disconnected)
                    await _session.Disconnect(new RequestedDisconnect());

                ViewClosing?.SafeInvoke(CurrentView, _logger.Exception);

                // When this is set, the catch treats the failure as an expected connection error
                // and logs it as info, not as an exception.
                ServiceConnectionErrorWithContext clientServiceConnectionError = null;
                try
                {
                    var context = new ClientContext(user, _tangleEnvironmentSettings);

                    if (_client.ConnectionState == ClientConnectionState.Disconnected)
                    {
                        var connectionResult = await _client.Connect(context, linkedCts.Token);
                        // The fifth type of the OneOf result carries the connection error. The
                        // empty throw sends the flow into the shared catch below.
                        if (connectionResult.TryPickT4(out var error, out _))
                        {
                            clientServiceConnectionError = error;
                            throw new Exception();
                        }
                    }

                    // These extra bindings let the Server Select scene's installers inject the
                    // same user and context that were used to connect.
                    var serverSelectView = await LoadView<ServerSelectView>("Server Select", linkedCts.Token, container =>
                    {
                        container.BindInstance(user);
                        container.BindInstance(context);
                    });

                    await serverSelectView.Load(linkedCts.Token);
                } catch (Exception e) when (e is not OperationCanceledException)
                {
                    if (clientServiceConnectionError == null)
                        _logger.Exception(e);
                    else
                        _logger.Info(clientServiceConnectionError);

                    // The caller's token is used here and not the linked one, because LoadLogin
                    // builds its own and releases _loadCts. _targetView is ServerSelect at this
                    // point, so LoadLogin's early-return check passes.
                    await LoadLogin(cancellationToken);
                    return;
                }

                ViewOpened?.SafeInvoke(CurrentView, _logger.Exception);
                if (!newViewScene)
                    await _transition.End(linkedCts.Token);
            }
        }

        public async UniTask LoadSession(User user, Server serverInfo, CancellationToken cancellationToken)
        {
            if (_targetView == TargetView.Session)
            {
                _logger.Warning("Session is already loading/loaded");
                return;
            }

            CancellationTokenSourceUtility.Release(ref _loadCts);
            _loadCts = new CancellationTokenSource();

            ThrowIfCancelledOrDisposed(cancellationToken);

            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_loadCts.Token, _disposeCts.Token, cancellationToken))
            {
                _targetView = TargetView.Session;
                var newViewScene = !_currentViewScene.IsValid();

                if (!newViewScene)
                    await _transition.Begin(linkedCts.Token);

                ViewClosing?.Invoke(CurrentView);

                // Opened straight from sign-in (a --server start) the client is not connected yet;
                // as for server select, a client that cannot connect sends the flow to login.
                if (_client.ConnectionState == ClientConnectionState.Disconnected
                    && (await _client.Connect(new ClientContext(user, _tangleEnvironmentSettings), linkedCts.Token)).TryPickT4(out var clientError, out _))
                {
                    _logger.Info(clientError);
                    await LoadLogin(cancellationToken);
                    return;
                }

                SessionView sessionView;
                try
                {
                    // A new session ID is made on every load. It is used to connect and is also
                    // bound into the Session scene.
                    var sessionID = Guid.NewGuid();
                    var context = new SessionContext(user, serverInfo, _tangleEnvironmentSettings, sessionID);

                    var connectionResult = await _session.Connect(context, linkedCts.Token);
                    // Any connect result other than Success counts as failure.
                    if (!connectionResult.IsT0)
                    {
                        throw new Exception(connectionResult.Value.ToString());
                    }

                    sessionView = await LoadView<SessionView>("Session", linkedCts.Token, container =>
                    {
                        container.BindInstance(user);
                        container.BindInstance(serverInfo);
                        container.Bind<Guid>().FromInstance(sessionID);

                        // Binding with AsSingle and no instance makes the scene container build
                        // its own SessionContext from its bindings. It does not reuse the instance
                        // passed to Connect.
                        container.Bind<SessionContext>().AsSingle();
                    });

                    await sessionView.Load(linkedCts.Token);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    _logger.Exception(e);

                    // If the client is no longer connected, the method returns without loading
                    // another view.
                    if (_client.ConnectionState == ClientConnectionState.Connected)
                        await LoadServerSelect(user, cancellationToken);
                    return;
                }

                ViewOpened.SafeInvoke(CurrentView, _logger.Exception); // note: still do ViewOpened first; from what I can tell, most things rely on that rather than on SetupComplete
                if (!newViewScene)
                    await _transition.End(linkedCts.Token);

                // SetupComplete is called only after ViewOpened and the closing transition have
                // finished.
                sessionView.SetupComplete();
            }
        }

        private async UniTask<TView> LoadView<TView>(string viewScene, CancellationToken cancellationToken, Action<DiContainer> extraBindings = null) where TView : IView
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The old scene is unloaded before the new one loads, so at most one view scene is
            // present. UnloadUnusedAssets then frees what it left behind.
            if (_currentViewScene.IsValid())
                await SceneManager.UnloadSceneAsync(_currentViewScene);
            await Resources.UnloadUnusedAssets();

            await _sceneLoader.LoadSceneAsync(viewScene, LoadSceneMode.Additive, extraBindings);

            // This assumes the scene just loaded additively is the last one in the scene manager's
            // list.
            var loadedScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);

            // If we're canceled or something happens, clean up and leave.
            if (cancellationToken.IsCancellationRequested)
            {
                await SceneManager.UnloadSceneAsync(loadedScene);
                cancellationToken.ThrowIfCancellationRequested();
            }

            _currentViewScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
            // The new scene is made active so that objects created later are placed in it.
            SceneManager.SetActiveScene(_currentViewScene);

            var sceneContext = _currentViewScene.FindObjectOfTypeInScene<SceneContext>();
            // The scene context is run here so its installers bind before the view is looked up. A
            // failure is logged with the scene name and rethrown, so the caller's fallback catch
            // handles it.
            if (sceneContext != null)
            {
                try
                {
                    sceneContext.Run();
                }
                catch (Exception)
                {
                    _logger.Error($"{_currentViewScene.name}'s scene context failed to run. Check for installer errors.\n");
                    throw;
                }
            }

            // CurrentView is set before the view's own Load runs, so the ViewClosing raised by a
            // later switch sees this view.
            CurrentView = _currentViewScene.FindObjectOfTypeInScene<TView>();
            var typedView = (TView)CurrentView;

            return typedView;
        }

        private enum TargetView
        {
            /// <summary>
            /// The target is None at construction and again after Dispose, so any first request is
            /// accepted.
            /// </summary>
            None,

            Login,
            ServerSelect,
            Session,
        }

        /// <summary>
        /// A default token is never cancelled, so a call without an argument checks only for
        /// disposal.
        /// </summary>
        private void ThrowIfCancelledOrDisposed(CancellationToken other = default)
        {
            other.ThrowIfCancellationRequested();
            if (_disposeCts == null || _disposeCts.Token.IsCancellationRequested)
                throw new OperationCanceledException();
        }
    }
}
