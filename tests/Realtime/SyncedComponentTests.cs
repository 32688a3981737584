using jalrolix.net;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SyncedComponentTests
{
    // One client: its own scene with a Realtime and the synced view, connected to the shared room.
    static (StringComponent text, GenericMessageQueue messages) Client(string name)
    {
        var scene = SceneManager.CreateScene(name);
        var realtime = new GameObject("Realtime").AddComponent<Realtime>();
        var view = new GameObject("Synced", typeof(RealtimeView));
        SceneManager.MoveGameObjectToScene(realtime.gameObject, scene);
        SceneManager.MoveGameObjectToScene(view, scene);
        var text = view.AddComponent<StringComponent>();
        text.OnValueChanged = new UnityEngine.Events.UnityEvent<string>();
        var messages = view.AddComponent<GenericMessageQueue>();
        realtime.Connect("synced components");
        Frames.Until(() => realtime.connected && text.model != null, name + " connects");
        return (text, messages);
    }

    [Fact]
    public void ValueSetOnOneClientRaisesItsEventOnTheOther()
    {
        EngineLoop.Reset();
        var first = Client("first");
        var second = Client("second");
        string seen = null;
        first.text.OnValueChanged.AddListener(value => seen = value);
        second.text.Value = "hello";
        Frames.Until(() => seen == "hello", "the first client hears the value");
        Assert.Equal("hello", first.text.Value); // its model was new, and it reads the value it heard

        // Messages travel both ways, also to the client whose models seeded the room.
        second.messages.TransmitMessage("to first");
        Frames.Until(() => first.messages.queue.Contains("to first"), "the first client gets the message");
        first.messages.TransmitMessage("to second");
        Frames.Until(() => second.messages.queue.Contains("to second"), "the second client gets the message");
    }
}
