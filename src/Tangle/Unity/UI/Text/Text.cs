/*
 * A TextMeshPro text whose content comes from its own text or from a LocalizedString it follows at
 * runtime. While enabled it is its own preprocessor, so assigned text passes through optional
 * markdown rendering, which also records link URLs. Link clicks open the URL and notify
 * IPointerClickLinkHandler listeners; other clicks go to the parent.
 */
using System;
using JalroLix.UI;
using JalroLix.UI.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.EventSystems;

namespace Tangle.Unity.UI.Text
{
    public enum TextSource
    {
        Self,
        LocalizedString
    }

    public class Text : TextMeshProUGUI, ITextPreprocessor, IPointerClickHandler, ICanvasRaycastFilter
    {
        [SerializeField] LocalizedString localizedText;

        [SerializeField]
        TextSource textSource = TextSource.LocalizedString;

        [SerializeField]
        bool useMarkdown;

        [SerializeField]
        MarkdownSettings markdownSettings;

        /// <summary>
        /// Reused for every render, so it holds only the latest text's URL table, which TryGetUrl
        /// reads.
        /// </summary>
        RichText _richTextOutput = new RichText();

        [SerializeField]
        RaycastFilter raycastFilter;

        public LocalizedString LocalizedString
        {
            get => localizedText;

            set
            {
                localizedText = value;
                // Copies the new string's current value into text at once.
                SetTextFromLocalizedString();
            }
        }

        public TextSource TextSource
        {
            get => textSource;

            set
            {
                if (value == textSource)
                    return;

                // Outside play mode only the field changes; switching to LocalizedString at
                // runtime copies the current value and subscribes, switching away unsubscribes.
                if (Application.isPlaying)
                {
                    if (value == TextSource.LocalizedString)
                    {
                        SetTextFromLocalizedString();
                        BindTextToLocalizedString(true);
                    }
                    else
                        BindTextToLocalizedString(false);
                }

                textSource = value;
            }
        }

        protected override void Start()
        {
            base.Start();

            if (Application.isPlaying && TextSource == TextSource.LocalizedString)
                BindTextToLocalizedString(true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            textPreprocessor = this;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Cleared only if still this component, so a preprocessor set by other code is kept.
            if (textPreprocessor == this)
                textPreprocessor = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribes so the LocalizedString stops calling into a destroyed component.
            if (Application.isPlaying)
                BindTextToLocalizedString(false);
        }

        public string PreprocessText(string text)
        {
            // The casts use Unity's overloaded equality, so a destroyed component returns the text
            // unchanged.
            if (!useMarkdown || (UnityEngine.Object)this == (UnityEngine.Object)null)
                return text;
            else
            {
                Markdown.Render(text, ref _richTextOutput, markdownSettings);

                return _richTextOutput.Text;
            }
        }

        void SetText(string newValue)
        {
            text = newValue;
        }

        public void SetTextFromLocalizedString()
        {
            if (localizedText == null)
                return;

            text = GetLocalizedString();
        }

        public bool TextDifferentFromLocalizedString()
        {
            var locString = GetLocalizedString();

            return locString != text;
        }

        string GetLocalizedString()
        {
            return localizedText.GetLocalizedString();
        }

        void BindTextToLocalizedString(bool bind)
        {
            // Removing first means binding twice leaves one subscription, and false just removes.
            localizedText.StringChanged -= SetText;
            if (bind)
                localizedText.StringChanged += SetText;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (TMP_TextEx.PointerOverLink(this, eventData, out TMP_LinkInfo linkInfo))
            {
                // The URL opens only if the link ID resolves; listeners are notified either way,
                // with url null when it did not.
                if (TryGetUrl(linkInfo.GetLinkID(), out string url))
                    Application.OpenURL(url);

                Events.Notify<IPointerClickLinkHandler>(gameObject, (handler) => handler.OnPointerClickLink(eventData, url, linkInfo));
            }
            else if (transform.parent != null)
                ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            switch (raycastFilter)
            {
                case RaycastFilter.All:
                    return true;

                // Link mode lets raycasts hit only over a link, and nowhere while markdown links
                // are disabled.
                case RaycastFilter.Link:
                {
                    if (markdownSettings.Link.Enabled == false) return false;
                    return PointerIsOverURL(sp, eventCamera, out _);
                }
            }

            return true;
        }

        public bool TryGetUrl(string linkId, out string url)
        {
            // Link IDs are indices into the latest URL table: "3" looks up entry 3, while a
            // non-numeric ID gives false and null.
            if (Int32.TryParse(linkId, out var index))
                return _richTextOutput.UrlInfo.TryGetUrl(index, out url);
            else
            {
                url = null;

                return false;
            }
        }

        public bool PointerIsOverURL(Vector2 screenPosition, Camera camera, out int linkIndex)
        {
            linkIndex = TMP_TextUtilities.FindIntersectingLink(this, screenPosition, camera);

            // FindIntersectingLink returns -1 when no link is under the point.
            return linkIndex != -1;
        }

        public enum RaycastFilter
        {
            All,
            Link
        }
    }
}
