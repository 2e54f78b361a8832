namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// An item of a tree view, the item that the tree view event data carry.
    /// </summary>
    public class TreeViewItem
    {
    }
}
