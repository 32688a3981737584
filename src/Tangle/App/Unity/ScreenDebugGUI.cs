/*
 * Registers itself with SRDebugger as an option container when constructed and removes itself on
 * Dispose. It keeps a preferences provider but exposes no options of its own. OnPropertyChanged
 * raises PropertyChanged using the calling member's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tangle.App.Preferences;

namespace Tangle.App.Unity
{
    /// <summary>
    /// SRDebugger settings for opening the debug drawer comfy: 
    ///  http://debug.comfy.tools/doc/details/customize
    /// </summary>
    internal class ScreenDebugGUI : INotifyPropertyChanged, System.IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly IPreferencesProvider _preferences;

        public ScreenDebugGUI(IPreferencesProvider preferences)
        {
            _preferences = preferences;
            global::SRDebug.Instance.AddOptionContainer(this);
        }

        /// <summary>
        /// The SRDebugger Ignore attribute keeps Dispose out of the debugger's option list.
        /// </summary>
        [SRDebugger.Ignore]
        public void Dispose()
        {
            global::SRDebug.Instance?.RemoveOptionContainer(this);
        }


        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
