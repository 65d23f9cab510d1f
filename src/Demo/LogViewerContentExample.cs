using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Demo
{
    /// <summary>
    /// Demo content that fills a vertically scrolling list with fixed sample log lines.
    /// </summary>
    public class LogViewerContentExample : ScrollView
    {
        public LogViewerContentExample()
        {
            name = "LogViewerExample";
            style.backgroundColor = new StyleColor(UnityEngine.Color.white);
            style.flexGrow = 1;
            // Set flex wrap to prevent horizontal scrolling
            style.flexWrap = Wrap.Wrap;
            style.whiteSpace = WhiteSpace.PreWrap;
            // Set flex direction to column
            style.flexDirection = FlexDirection.Column;
            // Set padding to remove any default padding
            style.paddingTop = 0;
            style.paddingBottom = 0;
            style.paddingLeft = 0;
            style.paddingRight = 0;
            // Set border to create a visible boundary
            style.borderTopColor = UnityEngine.Color.gray;
            style.borderTopWidth = 1;
            style.borderBottomColor = UnityEngine.Color.gray;
            style.borderBottomWidth = 1;
            style.borderLeftColor = UnityEngine.Color.gray;
            style.borderLeftWidth = 1;
            style.borderRightColor = UnityEngine.Color.gray;
            style.borderRightWidth = 1;
            // Disable horizontal scrolling
            horizontalScrollerVisibility = ScrollerVisibility.Hidden;
            verticalScrollerVisibility = ScrollerVisibility.AlwaysVisible;
            // Initialize with some example content (50 labels for testing)
            for (int i = 0; i < 50; i++)
            {
                // Margins and padding are zeroed so the lines pack tightly at 14 point text.
                var label = new Label($"Example of a Log Entry: {i + 1}")
                {
                    style =
                    {
                        fontSize = 14,
                        color = UnityEngine.Color.black,
                        marginBottom = 0,
                        marginTop = 0,
                        paddingBottom = 0,
                        paddingTop = 0,
                    },                    
                };
                Add(label);
            }
            // Mark this element as dirty to ensure it is re-rendered
            MarkDirtyRepaint();
        }
    }
}
