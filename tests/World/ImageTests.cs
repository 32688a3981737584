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

// Job 10 with job 29's texture cache: files chosen in ImageFactory's dialog (as ImageToolItem opens it) are
// uploaded, stored as image bits, downloaded from the default backend address (its host pointed at the stand-in's
// file server as the player points it) through the HTTP queue and shown at their aspect ratio; a client coming
// later gets the texture from the cache, the upload being gone from the server by then.
public class ImageTests
{
    static readonly byte[] Jpeg = System.Convert.FromBase64String("/9j/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAAEAAIBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z"); // 2x4

    [Fact]
    public void ChosenImagesAreUploadedShownAndLaterServedFromTheCache()
    {
        Reset();
        var alice = Join("alice");
        var png = Choose(alice, "photo.png", Png);
        var jpeg = Choose(alice, "photo.jpg", Jpeg);
        Until(() => Texture(png)?.width == 4 && Texture(jpeg)?.width == 2, "the images show");
        Assert.Equal(2f, ((AspectRatioFitter)Wiring.Get(png, "aspectRatioFitter")).aspectRatio);
        Assert.Equal(0.5f, ((AspectRatioFitter)Wiring.Get(jpeg, "aspectRatioFitter")).aspectRatio);

        Await(AbsurdServer.DeleteUpload(Backend, alice.User.authToken, png.Bit.data.Upload.uploadId));
        var bob = Join("bob");
        Until(() => bob.Entities.OfType<ImageEntity>().Count(i => Texture(i)?.width == 4) == 1, "bob's image shows from the cache");
    }

    static ImageEntity Choose(WorldClient client, string name, byte[] bytes)
    {
        FileBrowser.PickedFile = Path.Combine(Application.persistentDataPath, name);
        File.WriteAllBytes(FileBrowser.PickedFile, bytes);
        Assert.True(AppSupport.Wait(client.Get<ImageFactory>().TryCreateFromFileSelection(new Float3(0, 500, 0), default)));
        return client.Entities.OfType<ImageEntity>().Single(i => i.Bit.data.Upload.originalFilename == name);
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
