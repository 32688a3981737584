using UnityEngine;
using UnityEngine.UI;
using Tangle.App.Preferences;
using Zenject;

/// <summary>
/// This class handles the setting of settings in the audio sub menu
/// </summary>
  
namespace Tangle.App.Unity
{
	/// <summary>
	/// Start and Update are empty, so attaching this component changes no audio settings.
	/// </summary>
	public class AudioSubmenu : MonoBehaviour 
	{
		// Start is called before the first frame update
		void Start()
		{
		}
	
		// Update is called once per frame
		void Update()
		{
		}
	}
}
