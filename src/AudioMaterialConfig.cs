/*
 * Builds two lookups keyed by physic material from the serialized Materials array each time the
 * asset is enabled. One lookup holds occlusion multipliers and the other holds reverb absorption
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Audio Material Config", menuName = "Audio/Material Config", order = 255)]
public class AudioMaterialConfig : AudioAsset {
    public Dictionary<PhysicMaterial, float> OcclusionLookup { get; private set; } = new Dictionary<PhysicMaterial, float>();
    public Dictionary<PhysicMaterial, float> ReverbLookup { get; private set; } = new Dictionary<PhysicMaterial, float>();

    public AudioMaterial[] Materials;

    void OnEnable() {
        // Clearing first lets a repeated OnEnable rebuild the lookups instead of failing on keys
        // that are already present.
        OcclusionLookup.Clear();
        ReverbLookup.Clear();

        if (Materials != null) {
            for (int i = 0; i < Materials.Length; ++i) {
                // Entries without a material are skipped, because a null dictionary key would
                // throw.
                if (Materials[i] != null && Materials[i].Material != null) {
                    // Add throws ArgumentException if two entries share the same material.
                    OcclusionLookup.Add(Materials[i].Material, Materials[i].OcclusionMultiplier);
                    ReverbLookup.Add(Materials[i].Material, Materials[i].ReverbAbsorption);
                }
            }
        }
    }
}

[Serializable]
public class AudioMaterial {
    public PhysicMaterial Material;
    /// <summary>
    /// Both values are limited to 0–1 in the inspector.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float OcclusionMultiplier;
    [Range(0.0f, 1.0f)]
    public float ReverbAbsorption;
}
