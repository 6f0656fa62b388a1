// Stand-in for the SpriteColorFX outline effect: only its colour, no drawing.
using UnityEngine;

namespace SpriteColorFX
{
    public class SpriteColorOutline : MonoBehaviour
    {
        public Color outlineColor = new Color(1f, 1f, 1f, 0f);
    }
}
