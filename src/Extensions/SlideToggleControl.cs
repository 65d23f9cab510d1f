using UnityEngine.UIElements;

namespace CALRERA.Extensions
{
    /// <summary>
    /// An on/off switch with a label.
    /// </summary>
    public class SlideToggleControl : Toggle
    {
        public SlideToggleControl(string label) : base(label)
        {
            AddToClassList("slide-toggle");
        }
    }
}
