using System.Collections.Generic;

namespace CALRERA.WindowFramework
{
    /// <summary>
    /// The controller's settings and the remembered windows, as written to and read from its data file.
    /// </summary>
    [System.Serializable]
    public class WindowFrameworkData
    {
        public float TooltipShowDelay;
        public float TooltipHideDelay;
        public TooltipFadeType TooltipFadeType;
        public float TooltipFadeTime;
        public bool TooltipActive;
        public float ContentMenuDelay;
        public float ContentMenuFadeTime;
        public int ActiveThemeIndex;
        public bool WindowMemoryEnabled;
        public List<WindowFrameData> WindowFrameDataList = new List<WindowFrameData>();

        public void FromDictionary(Dictionary<string, WindowFrameData> dictionary)
        {
            WindowFrameDataList = new List<WindowFrameData>(dictionary.Values);
        }

        /// <summary>
        /// Keyed as WindowFrame.SaveWindowData keys it, type|parent|id, so a window finds its data again.
        /// </summary>
        public Dictionary<string, WindowFrameData> ToDictionary()
        {
            var dictionary = new Dictionary<string, WindowFrameData>();
            foreach (var data in WindowFrameDataList)
            {
                dictionary[data.windowType + "|" + data.parentObjectId + "|" + data.windowId] = data;
            }
            return dictionary;
        }
    }
}
