/*
 * Carries what a patch-notes popup needs: the release-notes link, version and release date, plus
 * an optional cancel callback. Title and Message are always null, so the three strings are the
 * popup's only content.
 */
using System;
using Tangle.App.Localization;
using Tangle.App.UI;

namespace Tangle.App
{
    public struct PatchNotesPopupData : IPopUpData
    {
        public ILocalizedResult Title { get; }
        public ILocalizedResult Message {get; }
        public IPopUpData.PopUpType Type { get; }
        /// <summary>
        /// This is a public field, unlike the other members, so it can be reassigned after
        /// construction. It is null when not given.
        /// </summary>
        public Action CancelAction;
        public string ReleaseNotesLink { get; }
        public string VersionNumber { get; }
        public string ReleaseDate { get; }

        public PatchNotesPopupData(string releaseNotesLink, string releaseDate, string versionNumber, Action cancelAction = null)
        {
            Title = null;
            Message = null;
            Type = IPopUpData.PopUpType.PatchNotes;
            ReleaseNotesLink = releaseNotesLink;
            VersionNumber = versionNumber;
            ReleaseDate = releaseDate;
            CancelAction = cancelAction;
        }
    }
}
