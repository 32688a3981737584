/*
 * Button whose label is underlined only while the pointer highlights it. Every other selection
 * state, including any unlisted one, resets the label to the normal style.
 */
using Tangle.Unity.UI.Text;
using TMPro;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
	/// <summary>
	/// A simple subclass of <see cref="Button"/> that uses different font styles depending on the state.
	/// </summary>
	public class OpenURLButton : Button
	{
		[UnityEngine.SerializeField] private Tangle.Unity.UI.Text.Text labelText;

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			// Calling the base first keeps the button's configured transition, and the font change
			// is applied on top of it.
			base.DoStateTransition(state, instant);

			switch (state)
			{
				case SelectionState.Normal:
					labelText.fontStyle = FontStyles.Normal;
					break;
				
				case SelectionState.Highlighted:
					labelText.fontStyle = FontStyles.Underline;
					break;

				case SelectionState.Pressed:
					labelText.fontStyle = FontStyles.Normal;
					break;
				
				case SelectionState.Selected:
					labelText.fontStyle = FontStyles.Normal;
					break;
				
				case SelectionState.Disabled:
					labelText.fontStyle = FontStyles.Normal;
					break;
				
				default:
					labelText.fontStyle = FontStyles.Normal;
					break;
			}
		}
	}
}
