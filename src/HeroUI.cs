/*
 * Shows energy as "current / max" text, for example "70 / 90".
 */
using TMPro;
using UnityEngine;

public class HeroUI : MonoBehaviour
{
    public TMP_Text energyText;

    public void SetEnergy(int energy, int maxEnergy)
    {
        energyText.text = energy + " / " + maxEnergy;
    }
}
