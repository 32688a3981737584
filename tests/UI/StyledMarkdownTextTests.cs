/*
 * Builds a markdown-enabled label and checks how it is styled, how markdown is preprocessed and
 * how links are clicked. NewText creates the object inactive, adds Text and Stylable, sets the
 * private markdown flag and only then activates it, so the components initialise with that setting
 * in place. The first test adds a red colour property and a binding to the Stylable's style and
 * forces a change. The second renders a markdown link and a bare URL and clicks at the label's
 * top-left corner.
 */
using System.Reflection;
using JalroLix.Style;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Xunit;
using Text = Tangle.Unity.UI.Text.Text;

// Job 26: a Stylable applies its Style to a component; the project's Text (Tangle.Unity.UI.Text) renders markdown,
// and a click on a link opens its url.
public class StyledMarkdownTextTests
{
    // Serialized fields that a scene would hold and the classes expose no other way.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static Text NewText(out Stylable stylable)
    {
        EngineLoop.Reset();
        var go = new GameObject("Label", typeof(RectTransform));
        // While the object is inactive, Unity defers the added components' Awake and OnEnable
        // until SetActive(true), after the fields are set.
        go.SetActive(false);
        var text = go.AddComponent<Text>();
        stylable = go.AddComponent<Stylable>();
        text.TextSource = TextSource.Self;
        text.rectTransform.sizeDelta = new Vector2(600, 100);
        Set(text, "useMarkdown", true);
        go.SetActive(true);
        return text;
    }

    [Fact]
    public void StylableColoursTextAndMarkdownBecomesUnderlineAndStrikethrough()
    {
        var text = NewText(out var stylable);
        var red = new ColorProperty();
        Set(red, "value", Color.red);
        ((StyleProperties)typeof(Style).GetField("properties", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stylable.Style)).Add(red);
        var binding = new ColorBinding();
        var onColor = new UnityEvent<Color>();
        onColor.AddPersistentListener(new UnityAction<Color>(c => text.color = c));
        Set(binding, "binding", onColor);
        stylable.Bindings.Add(binding);
        // Forcing a style change pushes the colour through the binding into text.color.
        Style.ForceOnChanged();

        text.text = "__u__ and ~~s~~, snake__case__";
        EngineLoop.RunFrame();

        Assert.Equal(Color.red, text.color);
        // Double markers around a whole word become tags, but inside "snake__case__" they stay
        // literal.
        Assert.Equal("<u>u</u> and <s>s</s>, snake__case__", text.textPreprocessor.PreprocessText(text.text));
    }

    [Fact]
    public void ClickOnLinkOpensItsUrl()
    {
        var text = NewText(out _);
        text.text = "[site](https://example.com/a_b) or https://tangle.example.";
        EngineLoop.RunFrame();

        // The trailing period is not part of the bare URL's link text.
        Assert.Equal(new[] { "site", "https://tangle.example" }, System.Array.ConvertAll(text.textInfo.linkInfo, l => l.GetLinkText()));
        // A point 5 units in from the rect's top-left corner falls on the first link, "site".
        var topLeft = text.rectTransform.rect.min + new Vector2(5, text.rectTransform.rect.height - 5);
        ExecuteEvents.Execute(text.gameObject, new PointerEventData(null) { position = topLeft }, ExecuteEvents.pointerClickHandler);
        // The opened URL is the link's target, not its text, with the underscore kept.
        Assert.Equal("https://example.com/a_b", Application.openedUrls[^1]);
    }
}
