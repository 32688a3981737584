/*
 * Displays one video stream inside a UI panel by copying each received frame's raw bytes into a
 * Texture2D shown on a RawImage. Initialize binds a single stream, sets visibility from its
 * published or visible state, subscribes to its lifecycle and frame events, and replays any
 * preparing or first-frame progress already made. Frame events create or resize the texture and
 * upload the data. Stop and unrecoverable error events hide the panel, destroy the texture and
 * leave full screen. Cleanup, also run from OnDestroy, unsubscribes and releases the texture, so a
 * panel must be cleaned up before it can take another stream.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Streaming;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using ITangleLogger = Tangle.ITangleLogger;

public class UserPanelVideo : MonoBehaviour, IVideoRenderTarget
{
    [SerializeField] private GameObject streamContainer;
    [SerializeField] private RawImage streamGraphic;
    private IVideoStream _stream;
    /// <summary>
    /// Created lazily by the frame handler and destroyed on stop, unrecoverable error or cleanup.
    /// </summary>
    private Texture2D _texture;

    private ITangleLogger _logger;
    /// <summary>
    /// Format of the last frame that went through the setup branch; a different format forces that
    /// branch to run again.
    /// </summary>
    private VideoFrameData.FrameTextureFormat _lastTextureFormat;

    public Tangle.App.Unity.FullScreenToggleDebug fsdt;

    public event Action OnFirstFrameReceived;

    [Inject]
    private void Construct(Tangle.ITangleLogger logger)
    {
        _logger = logger;
    }

    private void Awake()
    {
        streamContainer.SetActive(false);
        gameObject.SetActive(false);
    }

    public void Initialize(IVideoStream stream)
    {
        // Only one stream can be bound; a second call is logged as a warning and ignored until
        // Cleanup clears _stream.
        if (_stream != null)
        {
            _logger.Warning(new Tangle.ErrorCodeException(Tangle.ErrorCode.Exception, "UserPanelVideo: " + this.gameObject.name));
            return;
        }
      

        _stream = stream;
        // Makes the container's vertical scale negative, e.g. localScale.y 1 becomes -1, which
        // flips the image vertically; the horizontal sign comes from UpdateFlip below.
        SetVerticalFlipTo(false);
        // Awake hid the panel, so it shows only for an outgoing stream that is already published
        // or an incoming one that is already visible; otherwise it stays hidden until
        // VideoPrepping.
        if (_stream is IVideoStreamOut videoStreamOut)
        {
            bool hasStarted = videoStreamOut.IsPublished();
            streamContainer.SetActive(hasStarted);
            gameObject.SetActive(hasStarted);
        }
        if (_stream is IVideoStreamIn videoStreamIn)
        {
            bool hasStarted = videoStreamIn.IsVisible;
            streamContainer.SetActive(hasStarted);
            gameObject.SetActive(hasStarted);
        }
        UpdateFlip();
        if (stream != null)
        {
            _stream.Prepping += VideoPrepping;
            _stream.Started += VideoStarted;
            _stream.Stopped += VideoStopped;
            _stream.Error += VideoError;
            _stream.VideoFrameDataReceived += OnVideoFrameDataReceived;
        }
        // Catch up on any progress the stream made before it was bound to this panel.
        if (_stream.Streaming())
            VideoPrepping();
        if (_stream.FirstFrameReceived())
            VideoStarted();
    }

    private async void OnDestroy()
    {
        await Cleanup();
    }
    
    public async UniTask Cleanup(CancellationToken cancellationToken = default)
    {
        try
        {
            if (_stream != null)
            {
                _stream.VideoFrameDataReceived -= OnVideoFrameDataReceived;
                _stream.Prepping -= VideoPrepping;
                _stream.Started -= VideoStarted;
                _stream.Stopped -= VideoStopped;
                _stream.Error -= VideoError;
                _stream = null;
            }

            if (_texture)
            {
                Destroy(_texture);
                // Waits one frame after Destroy before dropping the reference; if the token is
                // cancelled during the wait, the catch below logs it and _texture and _textureSet
                // keep their values.
                await UniTask.NextFrame(cancellationToken);
                _texture = null;
                _textureSet = false;
            }
        }
        catch (OperationCanceledException)
        {
            _logger.Warning("Cancelled cleanup of preview video texture");
        }
        catch (Exception e)
        {
            _logger.Exception(e);
        }
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void UpdateFlip()
    {
        if (_stream != null)
        {
            SetHorizontalFlipTo(_stream.NeedToFlipStream());
        }
    }

    private void VideoPrepping()
    {
        // Unity's null check skips activation when the object has already been destroyed.
        if (gameObject) gameObject.SetActive(true);
        OnFirstFrameReceived?.Invoke();
    }

    private void VideoStarted()
    {
        streamContainer.SetActive(true);
    }

    private void VideoStopped()
    {
        streamContainer.SetActive(false);
        gameObject.SetActive(false);
        Destroy(_texture);
        _texture = null;
        _textureSet = false;

        // Searches the scene for the full-screen toggle on each stop, overwriting the public
        // field, and leaves full screen only if a toggle exists.
        fsdt = FindAnyObjectByType<Tangle.App.Unity.FullScreenToggleDebug>();
        if (fsdt) fsdt.DisableFullScreen();
    }

 
    private void VideoError(bool unrecoverable)
    {
        streamContainer.SetActive(false);

        // Recoverable errors only hide the container, keeping the texture and the panel so that
        // frames can resume.
        if (unrecoverable)
        {
            VideoStopped();
        }
    }

    private bool _textureSet = false;
    private void OnVideoFrameDataReceived(VideoFrameData videoFrameData)
    {
        // Runs while _textureSet is false or when the frame format differs from the last one; the
        // texture itself is created only when none exists.
        if (!_textureSet || videoFrameData.textureFormat != _lastTextureFormat)
        {
            _lastTextureFormat = videoFrameData.textureFormat;

            TextureFormat textureFormat = TextureFormat.RGBA32;

            switch (videoFrameData.textureFormat)
            {
                case VideoFrameData.FrameTextureFormat.RGBA32:
                    textureFormat = TextureFormat.RGBA32;
                    break;
                case VideoFrameData.FrameTextureFormat.YUV420:
                    // YUV420 frames are uploaded into a BGRA32 texture, four bytes per pixel,
                    // taken from yDataOrRGBData.
                    textureFormat = TextureFormat.BGRA32;
                    break;
                default:
                    Debug.LogError("Unknown texture format:" + textureFormat);
                    break;
            }

            // Create texture only when undefined 
            if (_texture == null)
                _texture = new Texture2D(videoFrameData.width, videoFrameData.height, textureFormat, false);

            _texture.name = "User Panel Video Texture";
            streamGraphic.texture = _texture;
        }

        // Resizes in place when the frame size changes, e.g. a 640x480 texture that receives a
        // 1280x720 frame is reinitialized to 1280x720 before the upload.
        if (_texture.width  != videoFrameData.width || 
            _texture.height != videoFrameData.height)
        {
            _texture.Reinitialize(videoFrameData.width, videoFrameData.height);
        }

        // The byte array has to match the texture's width, height and format; Apply then pushes
        // the data to the GPU.
        _texture.LoadRawTextureData(videoFrameData.yDataOrRGBData);

        _texture.Apply();
    }

    /// <summary>
    /// Sets the flip state of the video container.
    /// </summary>
    /// <param name="flipped">When <c>true</c> flip the video horizontally (mirror it). Otherwise, pass it through.</param> 
    private void SetHorizontalFlipTo(bool flipped) {
        Vector3 scale = streamContainer.transform.localScale;
        // Keeps the magnitude and sets only the sign, e.g. x of -2 becomes 2 when flipped is false
        // and -2 when it is true, so repeated calls never compound.
        scale.x = Mathf.Abs(scale.x) * (flipped ? -1 : 1);
        streamContainer.transform.localScale = scale;
    }
    
    /// <summary>
    /// Sets the vertical scale sign of the video container.
    /// </summary>
    /// <param name="flipped">When <c>true</c> keep the vertical scale positive. Otherwise, flip the video vertically.</param> 
    private void SetVerticalFlipTo(bool flipped) {
        Vector3 scale = streamContainer.transform.localScale;
        // Same sign-only rule on y, with true giving a positive scale and false a negative one.
        scale.y = Mathf.Abs(scale.y) * (flipped ? 1 : -1);
        streamContainer.transform.localScale = scale;
    }
}
