// Stand-in for the Unity engine: the UI components as plain state holders, without layout or rendering.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : UIBehaviour
    {
        public string text;
    }

    public class Image : UIBehaviour
    {
        public Sprite sprite;
        /// <summary>
        /// This is a plain field, so values outside 0 to 1 are kept, whereas Unity clamps
        /// fillAmount.
        /// </summary>
        public float fillAmount = 1f;
    }

    public class RawImage : UIBehaviour
    {
        public Texture2D texture;
    }

    public class Button : UIBehaviour
    {
        public bool interactable = true;
    }

    public class InputField : UIBehaviour
    {
        public string text;
    }

    public class Toggle : UIBehaviour
    {
        [SerializeField] private bool isOnValue;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (value != isOnValue)
                {
                    isOnValue = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public class ToggleEvent
        {
            private readonly List<UnityAction<bool>> listeners = new List<UnityAction<bool>>();

            public void AddListener(UnityAction<bool> call)
            {
                listeners.Add(call);
            }

            internal void Invoke(bool value)
            {
                foreach (var call in listeners.ToArray())
                {
                    call(value);
                }
            }
        }
    }

    /// <summary>
    /// Both layout methods are empty, so children are never sized or placed, whereas Unity's layout
    /// group does both.
    /// </summary>
    public class VerticalLayoutGroup : UIBehaviour
    {
        public void CalculateLayoutInputVertical()
        {
        }

        public void SetLayoutVertical()
        {
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public struct UIVertex
    {
        public Vector3 position;
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();

        public int currentVertCount
        {
            get { return vertices.Count; }
        }

        public void AddVert(UIVertex v)
        {
            vertices.Add(v);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            vertices[i] = vertex;
        }
    }
}
