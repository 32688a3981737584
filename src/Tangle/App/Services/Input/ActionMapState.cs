/*
 * Serializable struct pairing an action map's name with a flag for whether that map is enabled.
 */
using Tangle.App.Services.Input;
using System;

namespace Tangle.App.Services.Input
{
    [Serializable]
    public struct ActionMapState
    {
        public string ActionMapName;
        public bool Enabled;
    }
}
