/*
 * Builds a placeholder inventory grid for demo windows. SlotSimulator returns a flex container
 * that lays its children out in a row and wraps them onto new lines. It holds count slots, each
 * 50×50 pixels with a 3-pixel margin on every side, named "Slot" and carrying the inventory-slot
 * class so that a style sheet can restyle it. A count of zero or less gives an empty container.
 */
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Demo
{
    public static class Extensions
    {
        /// <summary>
        /// A row-wrapping container of empty inventory slots, each named "Slot".
        /// </summary>
        public static VisualElement SlotSimulator(int count)
        {
            var container = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    flexWrap = Wrap.Wrap
                }
            };
            for (int i = 0; i < count; i++)
            {
                // With its margins each slot takes 50 + 3 + 3 = 56 pixels across, so a
                // 560-pixel-wide container fits ten slots a row before wrapping.
                var slot = new VisualElement
                {
                    name = "Slot",
                    style =
                    {
                        width = 50,
                        height = 50,
                        marginLeft = 3, marginRight = 3,
                        marginTop = 3, marginBottom = 3
                    }
                };
                slot.AddToClassList("inventory-slot");
                container.Add(slot);
            }
            return container;
        }
    }
}
