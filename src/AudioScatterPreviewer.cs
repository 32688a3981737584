/*
 * Component that holds a reference to one scatter container asset.
 */
using UnityEngine;

public class AudioScatterPreviewer : MonoBehaviour
{
    public AudioScatterContainer ScatterContainer;
}
