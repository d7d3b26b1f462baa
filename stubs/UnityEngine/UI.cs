// Engine stand-in (Unity is not rebuilt): UnityEvent and the UI components that the program uses.
// Nothing is drawn; the state is what Host.Dump shows.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    public class UnityEvent<T0, T1, T2>
    {
        readonly List<UnityAction<T0, T1, T2>> calls = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke(T0 a, T1 b, T2 c) { foreach (UnityAction<T0, T1, T2> x in calls.ToArray()) x(a, b, c); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        /// <summary>The canvas renderer's alpha, which CrossFadeAlpha tweens.</summary>
        [NonSerialized] internal float crossFadeAlpha = 1;
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// ignoreTimeScale is ignored, and the fade always steps by Time.deltaTime.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Host.StopCoroutines(c => c.owner == this);
            if (duration <= 0 || !gameObject.activeInHierarchy) { crossFadeAlpha = alpha; return; }
            StartCoroutine(Fade(crossFadeAlpha, alpha, duration));
        }

        IEnumerator Fade(float from, float to, float duration)
        {
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                crossFadeAlpha = from + (to - from) * t / duration;
                yield return null;
            }
            crossFadeAlpha = to;
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font = new Font("Arial");
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic;
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        /// <summary>
        /// This does nothing here, while Unity makes the object the EventSystem's current
        /// selection.
        /// </summary>
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public Text textComponent;
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? "";
                if (textComponent != null) textComponent.text = m_Text;
            }
        }

        /// <summary>
        /// This does nothing here, while Unity gives the field focus for typing.
        /// </summary>
        public void ActivateInputField() { }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }
}
