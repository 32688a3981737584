/*
 * Debug IMGUI for avatar customization. The MonoBehaviour draws a draggable window that now only
 * reads "Deprecated". Its private row helpers are not called from OnGUI. The static AvatarDebug
 * draws one row per customization category with previous, next and randomize buttons. Each press
 * stores the chosen item through SetData and applies that category. A global Randomize instead
 * makes every row pick and store an item, then applies everything once at the end. Reset loads the
 * default avatar JSON and applies it.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public class AvatarCustomizationDebugGUI : MonoBehaviour
    {
        public TextAsset itemDataJson;
        public AvatarCustomization customization;

        /// <summary>
        /// Kept across frames because GUI.Window returns the rect after the user drags it.
        /// </summary>
        private Rect windowRect = new(0, 0, 400, 720);
        private void OnGUI()
        {
            // The instance ID keeps window IDs distinct when several of these components are
            // active.
            windowRect = GUI.Window(GetInstanceID(), windowRect, _ =>
            {
                GUILayout.Label("Deprecated");

                // Calling DragWindow after the contents makes the whole window a drag handle.
                GUI.DragWindow();
            }, name + " Customization");
        }

        /// <summary>
        /// Draws one row labelled with the item type's name. Buttons are checked in order, so
        /// Randomize (or simulateRandomizeClick) overrides an arrow pressed in the same frame. If
        /// nothing was chosen, the row returns without touching the customization. Otherwise the
        /// choice is stored and applied at once.
        /// </summary>
        private void CategoryGUI<T>(
            T[] items,
            T currentItem,
            bool skipFirstIndex,
            bool simulateRandomizeClick = false) where T : CustomizationData
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label(typeof(T).Name);

                T selected = default;
                if (GUILayout.Button("◀", GUILayout.ExpandWidth(false)))
                    selected = GetPreviousItemData<T>(items, currentItem, skipFirstIndex);
                if (GUILayout.Button("▶", GUILayout.ExpandWidth(false)))
                    selected = GetNextItemData<T>(items, currentItem, skipFirstIndex);
                if (GUILayout.Button("Randomize", GUILayout.ExpandWidth(false)) || simulateRandomizeClick)
                    selected = GetRandomItemData<T>(items, skipFirstIndex);

                if (selected is null) return;

                customization.SetData(selected);
                customization.Apply<T>(true).Forget();
            }
        }

        /// <summary>
        /// CategoryID is used as an index. With skipFirstIndex the candidates are data[1..], so for
        /// 5 items and CategoryID 2 the result is candidates[3], which is data[4].
        /// </summary>
        private T GetNextItemData<T>(Span<T> data, T current, bool skipFirstIndex) where T : CustomizationData
        {
            var candidates = skipFirstIndex ? data[1..] : data;
            return candidates[(current.CategoryID + 1) % candidates.Length];
        }

        /// <summary>
        /// Indexes data directly and wraps to the last element below the lowest allowed index. For
        /// example, CategoryID 1 with skipFirstIndex gives previous 0, which is below 1, so it
        /// returns data[Length - 1].
        /// </summary>
        private T GetPreviousItemData<T>(Span<T> data, T current, bool skipFirstIndex) where T : CustomizationData
        {
            var lowestIndex = skipFirstIndex ? 1 : 0;
            var previous = current.CategoryID - 1;
            return previous < lowestIndex ? data[data.Length - 1] : data[previous];
        }

        private T GetRandomItemData<T>(Span<T> data, bool skipFirstIndex) where T : CustomizationData
        {
            var candidates = skipFirstIndex ? data[1..] : data;
            // The integer Random.Range excludes its maximum, so every candidate can be picked.
            // With skipFirstIndex, the first element never is.
            return candidates[UnityEngine.Random.Range(0, candidates.Length)];
        }
    }
    
    public static class AvatarDebug
    {
        /// <summary>
        /// Intended to be called from inside an OnGUI pass. The Randomize result is read before any
        /// rows are drawn, so every row sees the same flag. The applies are fire-and-forget, with
        /// cancellation tied to the customization's destruction.
        /// </summary>
        public static void CustomizationGUI(AvatarCustomization avatarCustomization, CustomizationDataIndex dataIndex)
        {
            GUILayout.BeginHorizontal();
            var randomize = GUILayout.Button("Randomize", GUILayout.ExpandWidth(false));
            if (GUILayout.Button("Reset", GUILayout.ExpandWidth(false)))
            {
                // Reset replaces all data with the default avatar JSON before the rows draw, so
                // the rows already show the reset values this frame.
                avatarCustomization.SetData(AvatarData.DefaultAvatarDataJson);
                avatarCustomization.Apply(avatarCustomization.GetCancellationTokenOnDestroy()).Forget();
            }

            GUILayout.EndHorizontal();

            CategoryGUI(avatarCustomization, dataIndex.BodyType, avatarCustomization.Data.BodyType, randomize);
            CategoryGUI(avatarCustomization, dataIndex.SkinColor, avatarCustomization.Data.SkinColor, randomize);
            CategoryGUI(avatarCustomization, dataIndex.AccessoryBody, avatarCustomization.Data.AccessoryBody, randomize);
            GUILayout.Space(10);

            CategoryGUI(avatarCustomization, dataIndex.Head, avatarCustomization.Data.Head, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Hair, avatarCustomization.Data.Hair, randomize);
            CategoryGUI(avatarCustomization, dataIndex.HairColor, avatarCustomization.Data.HairColor, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Headwear, avatarCustomization.Data.Headwear, randomize);
            CategoryGUI(avatarCustomization, dataIndex.AccessoryEars, avatarCustomization.Data.AccessoryEars, randomize);
            CategoryGUI(avatarCustomization, dataIndex.AccessoryFace, avatarCustomization.Data.AccessoryFace, randomize);
            GUILayout.Space(10);
            
            CategoryGUI(avatarCustomization, dataIndex.Eyes, avatarCustomization.Data.Eyes, randomize);
            CategoryGUI(avatarCustomization, dataIndex.EyeColor, avatarCustomization.Data.EyeColor, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Eyebrows, avatarCustomization.Data.Eyebrows, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Eyewear, avatarCustomization.Data.Eyewear, randomize);
            GUILayout.Space(10);
            
            CategoryGUI(avatarCustomization, dataIndex.Nose, avatarCustomization.Data.Nose, randomize);
            CategoryGUI(avatarCustomization, dataIndex.AccessoryNose, avatarCustomization.Data.AccessoryNose, randomize);
            GUILayout.Space(10);
            
            CategoryGUI(avatarCustomization, dataIndex.Mouth, avatarCustomization.Data.Mouth, randomize);
            CategoryGUI(avatarCustomization, dataIndex.AccessoryMouth, avatarCustomization.Data.AccessoryMouth, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Wrinkles, avatarCustomization.Data.Wrinkles, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Freckles, avatarCustomization.Data.Freckles, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Blush, avatarCustomization.Data.Blush, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Beard, avatarCustomization.Data.Beard, randomize);
            CategoryGUI(avatarCustomization, dataIndex.Moustache, avatarCustomization.Data.Moustache, randomize);
            CategoryGUI(avatarCustomization, dataIndex.AccessoryNeck, avatarCustomization.Data.AccessoryNeck, randomize);
            GUILayout.Space(10);
            
            CategoryGUI(avatarCustomization, dataIndex.Apparel, avatarCustomization.Data.Apparel, randomize);
            CategoryGUI(avatarCustomization, dataIndex.ApparelColor, avatarCustomization.Data.ApparelColor, randomize);
            GUILayout.Space(10);
            
            CategoryGUI(avatarCustomization, dataIndex.Background, avatarCustomization.Data.Background, randomize);
            CategoryGUI(avatarCustomization, dataIndex.BgColor, avatarCustomization.Data.BgColor, randomize);
            
            // During a global randomize the rows only store their picks. This single Apply then
            // applies all categories together instead of one per row.
            if (randomize)
                avatarCustomization.Apply(avatarCustomization.GetCancellationTokenOnDestroy()).Forget();
        }

        /// <summary>
        /// Same row logic as the instance version, but with no first-index skipping. When
        /// simulateRandomizeClick is set, the per-category Apply is left to the caller's bulk
        /// Apply.
        /// </summary>
        private static void CategoryGUI<T>(
            AvatarCustomization avatarCustomization,
            T[] items,
            T currentItem,
            bool simulateRandomizeClick = false) where T : CustomizationData
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label(typeof(T).Name);

                T item = default;
                if (GUILayout.Button("◀", GUILayout.ExpandWidth(false))) item = GetPreviousItemData(items, currentItem);
                if (GUILayout.Button("▶", GUILayout.ExpandWidth(false))) item = GetNextItemData(items, currentItem);

                if (GUILayout.Button("Randomize", GUILayout.ExpandWidth(false)) || simulateRandomizeClick)
                    item = GetRandomItemData<T>(items);
                // The item is null when no button fired or the category array was empty or null.
                if (item is not null)
                {
                    avatarCustomization.SetData(item);
                    if (!simulateRandomizeClick)
                        avatarCustomization.Apply<T>(true).Forget();
                }
            }
        }

        /// <summary>
        /// A null array converts to an empty span, so null and empty both return default, and the
        /// row does nothing.
        /// </summary>
        private static T GetNextItemData<T>(Span<T> data, T current) where T : CustomizationData
        {
            if (data == null || data.Length == 0) return default;
            // The index wraps forward. With 4 items and CategoryID 3, it is (3 + 1) % 4 = 0.
            var i = (current.CategoryID + 1) % data.Length;
            return data[i];
        }

        private static T GetPreviousItemData<T>(Span<T> data, T current) where T : CustomizationData
        {
            if (data == null || data.Length == 0) return default;
            var i = current.CategoryID - 1;
            // The index wraps backward. CategoryID 0 gives -1, which becomes the last index,
            // Length - 1.
            if (i < 0) i = data.Length - 1;
            return data[i];
        }

        private static T GetRandomItemData<T>(Span<T> data) where T : CustomizationData
        {
            if (data == null || data.Length == 0) return default;
            // The maximum is exclusive, so the result is in 0..Length - 1.
            var i = UnityEngine.Random.Range(0, data.Length);
            return data[i];
        }
    }
}
