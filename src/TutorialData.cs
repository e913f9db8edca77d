/// <summary>
/// Serializable pairing of instruction text with an instruction sprite.
/// </summary>
[System.Serializable]
public class TutorialData
{
    public string instructionText;
    public UnityEngine.Sprite instructionSprite;
}
