/*
 * Unity component that, when Start runs, logs the values returned by a Color and a float style
 * property reference.
 */
using UnityEngine;

namespace JalroLix.Style.Samples
{
	
	public class StylePropertyReferenceSample : MonoBehaviour 
	{
		public StylePropertyReference<Color>	colorReference;
		public StylePropertyReference<float>	floatReference;
		void Start()
		{
			print(colorReference.Value());
			print(floatReference.Value());
		}
	}
}
