/*
 * Exposes viewport zoom controls and a zoom readout as SRDebugger options, adding itself as an
 * option container in the constructor and removing itself in Dispose. The preset methods refocus
 * the viewport with a view size derived from the screen size, so a smaller view means a higher
 * zoom. Toggling the visualize option starts a GUI callback that recomputes the zoom, publishes it
 * through ZoomAmount and PropertyChanged, and draws a faint rectangle. Toggling it again cancels
 * that callback through the shared token source.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalroLix.Core;
using JalroLix.Tasks;
using SRDebugger;
using Tangle.App.Preferences;
using UnityEngine;

namespace Tangle.App.Unity
{
    class ViewportDebugGUI : INotifyPropertyChanged, IDisposable
    {
        public bool Visualize100Percent;
        
        public event PropertyChangedEventHandler PropertyChanged;
        [Category("Viewport")]
        [DisplayName("Zoom Amount : ")]
        public string ZoomAmount
		{
            get => _zoomAmount;
            set
			{
                _zoomAmount = value;
                OnPropertyChanged();
			}
        }

        [Category("Viewport")]
        [DisplayName("Track Pad Navigation")]
        public bool TrackPadNavigation
        {
            get => _preferences.TrackpadNavigationEnabled.GetValue();
            set => _preferences.TrackpadNavigationEnabled.SetValue(value);
        }

        [Category("Viewport")]
        [DisplayName("50%")]
        public void FiftyPercent()
        {
            // A view twice the screen size in each axis shows the content at half scale; on a
            // 1920x1080 screen the view becomes 3840x2160.
            _viewport.Focus(_viewport.CurrentView
            .WithSize(Screen.width * 2, Screen.height * 2));
        }

        [Category("Viewport")]
        [DisplayName("100%")]
        public void OneHundredPercent()
        {
            _viewport.Focus(_viewport.CurrentView
                .WithSize(Screen.width, Screen.height));
        }

        [Category("Viewport")]
        [DisplayName("200%")]
        public void TwoHundredPercent()
        {
            // A view half the screen size gives 2x zoom; 1920x1080 yields a 960x540 view.
            _viewport.Focus(_viewport.CurrentView
            .WithSize(Screen.width / 2f, Screen.height / 2f));
        }


        [Category("Viewport")]
        [DisplayName("Visualize 100%")]
        public void VisualizeOneHundredPercent()
        {
            // The GUI callback reads this flag, so flipping it here also decides whether the
            // overlay is drawn.
            Visualize100Percent = !Visualize100Percent;

            if (Visualize100Percent) {

                _visualizeCancellationTokenSource = new CancellationTokenSource();
                AsyncGUI.From((complete) =>
                {
                    // With no viewport, complete() is called so the callback does not go on
                    // without one.
                    if (_viewport == null) {
                        complete();
                        return;
                    }

                    // Zoom is screen width over view width; 1920 / 3840 = 0.5, shown as "50 %".
                    float zoomAmount = Screen.width / _viewport.CurrentView.Size.x;
					
					ZoomAmount = (zoomAmount * 100f).ToString() + " %";
					
                    if (!Visualize100Percent) {
                        return;
                    }

                    Vector2 viewSize = new Vector2(Screen.width, Screen.height);

                    // Restoring the previous colour keeps the translucent tint from affecting
                    // later GUI drawing.
                    Color previousColor = GUI.color;
                    GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.1f);
                    // The centred rectangle is the screen scaled by zoom; at 0.5 on 1920x1080 it
                    // starts at (480, 270) and is 960x540.
                    GUI.DrawTexture(
                        new Rect(viewSize / 2 - viewSize * zoomAmount / 2, viewSize * zoomAmount),
                        Texture2D.whiteTexture
                    );
                    GUI.color = previousColor;
                }, _visualizeCancellationTokenSource.Token).Forget();
            }
            else {
                // Cancelling the token ends the callback started above, and the null checks cover
                // a source that does not exist.
                _visualizeCancellationTokenSource?.Cancel();
                _visualizeCancellationTokenSource?.Dispose();
                _visualizeCancellationTokenSource = null;
            }
        }

		CancellationTokenSource _visualizeCancellationTokenSource;
        Viewport _viewport;
        IPreferencesProvider _preferences;
        string _zoomAmount;

        public ViewportDebugGUI(Viewport viewport, IPreferencesProvider preferences)
        {
            _viewport = viewport;
            _preferences = preferences;
            SRDebug.Instance.AddOptionContainer(this);
		}

        [IgnoreAttribute]
        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _visualizeCancellationTokenSource);
            SRDebug.Instance?.RemoveOptionContainer(this);
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
