/*
 * Steps the sibling Image's override sprite through a list of sprites, pausing between swaps.
 * Begin restarts a single coroutine, and OnEnable calls Begin when beginOnEnable is set. The
 * coroutine counts up on each step, and SetSprite wraps that count into the list, so the sequence
 * loops until End is called, the component is disabled or the object is deactivated.
 */
namespace JalroLix.UI.Animation {
    using JalroLix.Core.Unity;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UI = UnityEngine.UI;

    [RequireComponent(typeof(UI.Image))]
    [AddComponentMenu(ComponentMenu.AnimationPath + "Image Cycle")]
    public class ImageCycle : MonoBehaviour {
        /// <summary>
        /// The sprites that make up the cycle
        /// </summary>
        [SerializeField]
        private List<Sprite> sprites;

        /// <summary>
        /// If Enabled, the cycle will begin in <see cref="OnEnable"/>.
        /// </summary>
        [SerializeField] private bool beginOnEnable = true;

        /// <summary>
        /// How long to pause between cycles
        /// </summary>
        [SerializeField] private Range delay = new Range(0.25f, 0.25f);


        private UI.Image _image;
        private ReusableWaitForSeconds _wait;
        private Coroutine _cycleRoutine;

        #region [ Life Cycle ]

        private void OnEnable() {
            if (beginOnEnable) Begin();
        }

        #endregion

        #region [ Controls ]

        public void Begin() {
            // Stopping any running cycle first keeps at most one coroutine driving the image, and
            // each restart begins again at the first sprite.
            End();

            _cycleRoutine = StartCoroutine(CycleRoutine());
        }

        public void End() {
            if (_cycleRoutine != null) StopCoroutine(_cycleRoutine);
        }

        #endregion

        #region [ Image ]

        private void SetSprite(int index) {
            // The Image is looked up on first use and cached; if none is found, that step only
            // logs a warning and the loop goes on.
            if (_image == null) {
                if (!TryGetComponent(out _image)) {
                    Debug.LogWarning("Image component could not be found. Cannot set sprite.", this);
                    return;
                }
            }

            // The count wraps around the list: with three sprites, a count of 4 gives 4 % 3 = 1,
            // the second sprite.
            int current = index % sprites.Count;
            _image.overrideSprite = sprites[current];
        }

        #endregion

        #region [ Coroutines ]

        private IEnumerator CycleRoutine() {
            // One wait object is created on the first run and reused for every pause.
            _wait ??= new ReusableWaitForSeconds();

            int cycleCount = 0;
            while (enabled && gameObject.activeInHierarchy) {
                SetSprite(cycleCount);
                yield return _wait.Wait(delay.GetValue());
                cycleCount++;
            }
        }

        #endregion
    }
}
