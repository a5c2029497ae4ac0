// Stand-in for Unity's API: UI, audio and asset types that only hold what the scripts set. Nothing
// is drawn and no sound is played; PlayOneShot logs the clip's name.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Debug.Log("PlayOneShot " + clip.name);
        }
    }

    // Named placeholder for a sound asset.
    public class AudioClip : Object
    {
    }

    // Named placeholder for an image asset.
    public class Sprite : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
    }

    public class Button : MonoBehaviour
    {
        public ColorBlock colors;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }
}
