/*
 * Each frame pushes alpha to the global _CheeseAlpha property and, when hasCheese is set, both
 * cheese textures to global shader slots; without cheese both slots are set to null.
 */
using UnityEngine;
 
public sealed class CheeseAdjustmentSlider : MonoBehaviour {
    [SerializeField] private Texture mozzarellaCheeseTexture;
    [SerializeField] private Texture mozzarellaCheeseNormal;

    [SerializeField, Range(0f,1f)] private float alpha = 1f;
    [SerializeField] private bool hasCheese = true;

    private void Update() 
    {
        // send the new values to the shader
        Shader.SetGlobalFloat("_CheeseAlpha", alpha);
        Shader.SetGlobalTexture("_CheeseTex", (hasCheese) ? mozzarellaCheeseTexture : null);
        Shader.SetGlobalTexture("_CheeseNormal", (hasCheese) ? mozzarellaCheeseNormal : null);
    }
}
