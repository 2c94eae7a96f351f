/*
 * Pairs an effect type number with the prefab that shows it.
 */
using UnityEngine;

public class EffectUI : MonoBehaviour
{
    public GameObject effectPrefab;
    public int effectType;

    public int GetEffectType()
    {
        return effectType;
    }
}
