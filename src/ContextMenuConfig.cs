using System.Collections.Generic;

namespace CALRERA.WindowFramework
{
    /// <summary>
    /// What a context menu shows: its title and its items, in order.
    /// </summary>
    public class ContextMenuConfig
    {
        public string Title;
        public List<ContextMenuItem> Items = new List<ContextMenuItem>();
    }
}
