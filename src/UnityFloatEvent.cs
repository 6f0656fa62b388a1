using UnityEngine.Events;

namespace TemplateExtensions
{
    [System.Serializable]
    public class UnityFloatEvent : UnityEvent<float>
    {
    }
}
