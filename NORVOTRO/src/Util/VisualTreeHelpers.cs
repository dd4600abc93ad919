namespace NORVOTRO.Util
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    public class VisualTreeHelpers
    {
        /// Use this method to get the a parent of a give type
        /// 
        public static T FindAncestor<T>(DependencyObject current)
                       where T : DependencyObject
        {
            // The search starts at the parent, so current itself is never returned even if it is a
            // T.
            current = VisualTreeHelper.GetParent(current);

            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            };

            return null;
        }

        /// <summary>
        /// Finds a Parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The Type of Parent to find</typeparam>
        /// <param name="current">A direct or indirct child of the needed parent.</param>
        /// <param name="lookupItem">The Child Item to look for must be of Type T</param>
        /// <returns>The first parent item that matches the submitted type parameter. If not matching item can be found, a null reference being returned.</returns>
        public static T FindAncestor<T>(DependencyObject current, T lookupItem)
                where T : DependencyObject
        {
            // Unlike the other overload this checks current itself first; it returns lookupItem
            // only if that exact object is current or one of its ancestors.
            while (current != null)
            {
                if ((current is T) && Equals(current, lookupItem))
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            };
            return null;
        }
        public static T FindAncestor<T>(DependencyObject current, string parentName)
                        where T : DependencyObject
        {
            while (current != null)
            {
                // An empty or null name matches the first ancestor of type T, including current
                // itself.
                if (!string.IsNullOrEmpty(parentName))
                {
                    //This check is added so that in a recursive method can be used to find a parent with a given name
                    var frameworkElement = current as FrameworkElement;
                    // Elements that are T but not FrameworkElement have no Name and can never
                    // match a given name.
                    if ((current is T) && frameworkElement != null && frameworkElement.Name == parentName)
                    {
                        return (T)current;
                    }
                }
                else if (current is T)
                {
                    return (T)current;
                }

                current = VisualTreeHelper.GetParent(current);
            };

            return null;
        }
        /// <summary>
        /// Finds a Child of a given item in the visual tree.
        /// </summary>
        /// <param name="parent">A direct parent of the queried item.</param>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="childName">x:Name or Name of child. </param>
        /// <returns>The first parent item that matches the submitted type parameter. If not matching item can be found,a null parent is being returned.</returns>
        public static T FindChild<T>(DependencyObject parent, string childName)
               where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            // Depth-first search: each child subtree is fully searched before the next sibling.
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // A child that is not a T is searched into, but a T child with the wrong name is
                // also searched into below, so a named T nested inside another T is found.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    //This check is added so that in a recursive method can be used to find a child with a given name
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null) break;
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }

        public static T FindChild<T>(DependencyObject parent)
               where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // Returns the first T found depth-first, never parent itself.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }

    }
}
