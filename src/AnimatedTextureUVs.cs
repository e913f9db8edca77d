using UnityEngine;

/// <summary>
/// Plays a sprite sheet of _uvTieX columns by _uvTieY rows at _fps cells per second.
/// </summary>
public class AnimatedTextureUVs : MonoBehaviour
{
    private Vector2 _size;
    private Renderer _myRenderer;

    public int _uvTieX = 1;
    public int _uvTieY = 1;
    public int _fps = 10;
    private int _lastIndex = -1;

    // Use this for initialization
    void Start()
    {
        _size = new Vector2(1.0f / _uvTieX, 1.0f / _uvTieY);
        _myRenderer = GetComponent<Renderer>();
        if (_myRenderer == null)
        {
            this.enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {       
        // Uses elapsed time, so dropped frames skip cells; the modulo loops the sheet.
        var index = (int)(Time.timeSinceLevelLoad * _fps) % (_uvTieX * _uvTieY);
        
        // Adjust if different.
        if (index != _lastIndex)
        {
            // x is trivial.
            var x = index % _uvTieX;

            var y = index / _uvTieX;

            // Rows count down from the top; in a 4x2 sheet, index 5 gives offset (0.25, 0).
            var offset = new Vector2(x * _size.x, 1.0f - _size.y - y * _size.y);

            _myRenderer.material.SetTextureOffset("_MainTex", offset);

            // Seems redundant to reset the size, but you may have more going on than this script. This is harmless either way.
            _myRenderer.material.SetTextureScale("_MainTex", _size);

            _lastIndex = index;
        }
    }
}
