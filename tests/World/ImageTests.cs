using System.IO;
using System.Linq;
using Crosstales.FB;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static WorldClient;

// Job 10 with job 29's texture cache: a file chosen in ImageFactory's dialog (as ImageToolItem opens it) is
// uploaded, stored as an image bit, downloaded through the HTTP queue and shown at its aspect ratio; a client
// coming later gets the texture from the cache, the upload being gone from the server by then.
public class ImageTests
{
    [Fact]
    public void AChosenImageIsUploadedShownAndLaterServedFromTheCache()
    {
        Reset();
        var alice = Join("alice");
        FileBrowser.PickedFile = Path.Combine(Application.persistentDataPath, "photo.png");
        File.WriteAllBytes(FileBrowser.PickedFile, Png);
        Assert.True(AppSupport.Wait(alice.Get<ImageFactory>().TryCreateFromFileSelection(new Float3(0, 500, 0), default)));
        var image = alice.Entities.OfType<ImageEntity>().Single();
        Until(() => Texture(image)?.width == 4, "the image shows");
        Assert.Equal(2f, ((AspectRatioFitter)Wiring.Get(image, "aspectRatioFitter")).aspectRatio);

        Await(AbsurdServer.DeleteUpload(Backend, alice.User.authToken, image.Bit.data.Upload.uploadId));
        var bob = Join("bob");
        Until(() => Texture(bob.Entities.OfType<ImageEntity>().Single())?.width == 4, "bob's image shows from the cache");
    }

    [Fact]
    public void AFileOfAnotherTypeIsRefusedWithAToast()
    {
        Reset();
        var alice = Join("alice");
        FileBrowser.PickedFile = Path.Combine(Application.persistentDataPath, "notes.txt");
        File.WriteAllText(FileBrowser.PickedFile, "not an image");
        Assert.False(AppSupport.Wait(alice.Get<ImageFactory>().TryCreateFromFileSelection(new Float3(0, 500, 0), default)));
        EngineLoop.RunFrame();
        Assert.IsType<ErrorToast>(Assert.Single(alice.Toasts));
        Assert.Empty(alice.Store.BitCache.GetBits<ImageBitModel>());
    }

    static Texture Texture(ImageEntity image) => ((RawImage)Wiring.Get(image, "image")).texture;
}
