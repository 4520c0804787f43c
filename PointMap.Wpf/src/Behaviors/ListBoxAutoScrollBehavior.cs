/*
 * Defines an attached Boolean property that, once turned on for a ListBox, keeps the current item
 * and scroll position on an item near the latest change. Turning it on subscribes two local
 * handlers: one to the items' source collection, which must implement INotifyCollectionChanged
 * when the property changes, and one to the ListBox's Loaded event. Each ListBox's handler pair is
 * kept in a weak table so that turning the property off can unsubscribe those same delegate
 * instances. Setting the property on anything other than a ListBox, or on a ListBox whose source
 * collection gives no change notifications, does nothing.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PointMap.Wpf.Behaviors
{
    /// <summary>
    /// To support MVVM when adding items to a <see cref="ListBox"/> this behavior will enable auto scrolling
    /// to the last added item.
    /// </summary>
    public static class ListBoxAutoScrollBehavior
    {
        /// <summary>
        /// Reads the attached value, which is false until it is set.
        /// </summary>
        public static bool GetAutoScroll(DependencyObject obj) => (bool)obj.GetValue(AutoScrollProperty);

        public static void SetAutoScroll(DependencyObject obj, bool value) => obj.SetValue(AutoScrollProperty, value);

        /// <summary>
        /// Every change to the value is handled by OnAutoScrollPropertyChanged, which subscribes or
        /// unsubscribes the handlers.
        /// </summary>
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.RegisterAttached("AutoScroll",
                                                typeof(bool),
                                                typeof(ListBoxAutoScrollBehavior),
                                                new UIPropertyMetadata(false, OnAutoScrollPropertyChanged));

        /// <summary>
        /// Keyed weakly by ListBox, so an entry does not keep its ListBox alive. It stores the
        /// exact delegates that were subscribed, because unsubscribing needs the same instances and
        /// each call builds new local-function delegates.
        /// </summary>
        private static readonly ConditionalWeakTable<ListBox, Tuple<NotifyCollectionChangedEventHandler, RoutedEventHandler>> Handlers =
            new ConditionalWeakTable<ListBox, Tuple<NotifyCollectionChangedEventHandler, RoutedEventHandler>>();

        /// <summary>
        /// The source collection is read once, here; a collection assigned later is not watched
        /// until the property changes again.
        /// </summary>
        private static void OnAutoScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ListBox listBox &&
                e.NewValue is bool enabled)
            {
                if (listBox.Items.SourceCollection is INotifyCollectionChanged collection)
                {
                    // Captures the listBox from the enclosing call, so each subscription is bound
                    // to its own ListBox.
                    void CollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
                    {
                        object lastItem = null; // applies also for Reset and Replace
                        switch (args.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                            case NotifyCollectionChangedAction.Move:
                            case NotifyCollectionChangedAction.Reset:
                                // For an Add, the last of the new items is chosen, e.g. adding a
                                // and b in one event picks b.
                                if (args.NewItems != null)
                                {
                                    lastItem = args.NewItems[args.NewItems.Count - 1];
                                }
                                break;
                            case NotifyCollectionChangedAction.Remove:
                                // For a Remove, the item just before the removed position is
                                // chosen, e.g. a removal at index 3 picks Items[2]. A removal at
                                // index 0 falls back to the first remaining item, and an emptied
                                // list leaves lastItem null. The Count check keeps the index in
                                // range.
                                if (args.OldStartingIndex > 0 && args.OldStartingIndex <= listBox.Items.Count)
                                {
                                    lastItem = listBox.Items[args.OldStartingIndex - 1];
                                }
                                else if (listBox.Items.Count > 0)
                                {
                                    lastItem = listBox.Items[0];
                                }
                                break;
                        }

                        if (lastItem != null)
                        {
                            // Makes the item the current item of the items view, then scrolls the
                            // ListBox until it is visible.
                            listBox.Items.MoveCurrentTo(lastItem);
                            listBox.ScrollIntoView(lastItem);
                        }
                    }

                    // Subscribed to Loaded, so each time the ListBox loads it moves to and shows
                    // its last item; an empty list is left as it is.
                    void ListBoxOnUnloaded(object sender, RoutedEventArgs args)
                    {
                        if (listBox.Items.Count > 0)
                        {
                            var lastItem = listBox.Items[listBox.Items.Count - 1];
                            listBox.Items.MoveCurrentTo(lastItem);
                            listBox.ScrollIntoView(lastItem);
                        }
                    }

                    if (enabled)
                    {
                        var added = Tuple.Create<NotifyCollectionChangedEventHandler, RoutedEventHandler>(CollectionOnCollectionChanged, ListBoxOnUnloaded);
                        // ConditionalWeakTable.Add throws when the key is already present, so any
                        // earlier entry is removed before the new pair is stored.
                        Handlers.Remove(listBox);
                        Handlers.Add(listBox, added);
                        collection.CollectionChanged += added.Item1;
                        listBox.Loaded += added.Item2;
                    }
                    else if (Handlers.TryGetValue(listBox, out var stored))
                    {
                        collection.CollectionChanged -= stored.Item1;
                        listBox.Loaded -= stored.Item2;
                        Handlers.Remove(listBox);
                    }
                }
            }
        }
    }
}
