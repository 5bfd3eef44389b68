using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RenlaNor
{
    /// <summary>
    /// Hosts a single ResizeChrome over the adorned item and gives it the item's full bounds.
    /// </summary>
    public class ResizeAdorner : Adorner
    {
        // To store and manage the adorner’s visual children.
        VisualCollection visuals;

        // Initialize the ResizingAdorner.
        // 初始化调整对象
        public ResizeAdorner(ContentControl designerItem)
            : base(designerItem)
        {
            // The chrome is bound to the adorned item through its DataContext.
            chrome = new ResizeChrome(designerItem);
            // Create the VisualCollection.
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
        }

        public ResizeChrome chrome { get; protected set; }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        // Arrange the Adorners.
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The chrome always fills the whole adorned area.
            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        // Override the VisualChildrenCount and GetVisualChild properties to interface with 

        // the adorner’s visual collection.

        protected override Visual GetVisualChild(int index) { return visuals[index]; }



    }

}
