using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CALRERA.WindowFramework
{
    [System.Serializable]
    public class WindowFrameData
    {
        public string windowId;
        public string parentObjectId;
        public string name;
        public string title;
        public string windowType;
        public Vector2 location;
        public bool locked;
        public float opacity;
        public Vector2 size;
        public bool visible;
        public bool wasOpen = false;
        public bool lockedToStartPosition;
        public WindowFramePosition windowFrameStartPosition;
    }
}
