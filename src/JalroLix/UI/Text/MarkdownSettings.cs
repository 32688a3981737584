/*
 * Holds the switches that Markdown.Render's processors check before rewriting text. Nothing here
 * has a setter, so the values change only through Unity serialization.
 */
namespace JalroLix.UI.Text {
    using System;
    using UnityEngine;

    /// <summary>
    /// Which markdown features are rendered; each is on unless turned off.
    /// </summary>
    [Serializable]
    public class MarkdownSettings {
        [SerializeField] Feature underline = new Feature();
        [SerializeField] Feature strikethrough = new Feature();
        /// <summary>
        /// When this is off, LinkProcessor returns at once and leaves markdown links and bare urls
        /// as plain text.
        /// </summary>
        [SerializeField] Feature link = new Feature();

        public Feature Underline => underline;
        public Feature Strikethrough => strikethrough;
        public Feature Link => link;

        [Serializable]
        public class Feature {
            [SerializeField] bool enabled = true;
            public bool Enabled => enabled;
        }
    }
}
