using System.Collections.Generic;
using System.Windows;

namespace Privemex.Framework
{
    /// <summary>Walks the logical tree of a window or canvas to find its controls.</summary>
    public class IdeaChildControls
    {
        /// <summary>The logical children of parent down to the given depth (1 = direct children only).</summary>
        public List<object> GetChildren(DependencyObject parent, int depth)
        {
            var result = new List<object>();
            if (parent == null || depth <= 0) return result;
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                result.Add(child);
                if (child is DependencyObject dependencyChild) result.AddRange(GetChildren(dependencyChild, depth - 1));
            }
            return result;
        }

        /// <summary>Adds every logical descendant of parent that is a T to logicalCollection.</summary>
        public void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject dependencyChild)
                {
                    if (child is T typed) logicalCollection.Add(typed);
                    GetLogicalChildCollection(dependencyChild, logicalCollection);
                }
            }
        }
    }
}
