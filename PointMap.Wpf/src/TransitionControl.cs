using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using PointMap.Wpf.Controls.Transitions;

namespace PointMap.Wpf
{
    /// <summary>
    /// Shows its items one at a time. Each item comes in with ShowTransition and stays for
    /// RestDuration, or until a MediaElement item finishes playing. It then leaves with
    /// HideTransition as the current item moves on, wrapping to the first item after the last. The
    /// template must contain a Grid named PART_ItemsContainer, or none of this is wired up.
    /// </summary>
    [TemplatePart(Name = ItemsContainer, Type = typeof(Grid))]
    public class TransitionControl : ItemsControl
    {
        /// <summary>
        /// The storyboard to begin to show elements/content
        /// </summary>
        public Storyboard Storyboard { get; set; }

        /// <summary>
        /// Boolean determining whether to start the transition automatically
        /// </summary>
        public bool AutoStart { get; set; }

        /// <summary>
        /// Boolean determining whether to repeat the transition after showing all elements/content 
        /// </summary>
        public bool Repeat { get; set; }

        /// <summary>
        /// Length of time the element stays visible
        /// </summary>
        public Duration RestDuration { get; set; }

        /// <summary>
        /// Default Transition for showing elements.
        /// </summary>
        public Transition ShowTransition { get; set; }

        /// <summary>
        /// Default Transition for hiding elements.
        /// </summary>
        public Transition HideTransition { get; set; }

        /// <summary>
        /// The name of the ItemsPanelContainer
        /// </summary>
        private const string ItemsContainer = "PART_ItemsContainer";

        /// <summary>
        /// The watcher
        /// </summary>
        private DispatcherTimer timer;

        static TransitionControl()
        {
            // Points the default style key at this type so the theme template is found. Without a
            // template, the container check in OnApplyTemplate fails.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitionControl), new FrameworkPropertyMetadata(typeof(TransitionControl)));
        }

        /// <summary>
        /// Stops the rest timer so no further Next fires from it after the control leaves the tree.
        /// </summary>
        private void TransitionControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
                timer.Stop();
        }

        private void TransitionControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs on every Loaded event, so a reloaded control starts again from the first
                // item.
                Initialise();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets defaults before the first show. RestDuration becomes 4 s when left as Automatic,
        /// and missing transitions become zero-length fades, so show and hide always have a
        /// transition to run.
        /// </summary>
        private void Initialise()
        {
            //Stop the watcher
            if (timer != null)
                timer.Stop();

            // Verify the RestDuration and set the default
            if (RestDuration == Duration.Automatic)
                RestDuration = new Duration(TimeSpan.FromSeconds(4));

            //Verify the ShowTransition, if default, then set to prevent errors
            if (ShowTransition == null)
                ShowTransition = new FadeTransition { Duration = TimeSpan.FromSeconds(0) };

            //Verify the HideTransition, if default, then set to prevent errors
            if (HideTransition == null)
                HideTransition = new FadeTransition { Duration = TimeSpan.FromSeconds(0) };

            // Direction is forced here, so a transition assigned to either property animates the
            // matching way.
            ShowTransition.Direction = TransitionDirection.Show;
            HideTransition.Direction = TransitionDirection.Hide;

            // Containers exist only after generation. Before that, the hiding pass is skipped.
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in Items)
                {
                    // Items added as elements are their own containers. A MediaElement is switched
                    // to Manual so it plays only when WaitForMediaElement calls Play.
                    var container = item as FrameworkElement;

                    if (container is MediaElement)
                        ((MediaElement)container).LoadedBehavior = System.Windows.Controls.MediaState.Manual;

                    var element = (FrameworkElement)ItemContainerGenerator.ContainerFromItem(item);

                    // Every container except the first item's starts Hidden, so only the first is
                    // on screen when the cycle begins.
                    if (element == null || element == Items[0])
                        continue;

                    element.Visibility = Visibility.Hidden;
                }
            }

            //Show First Element
            First();
        }

        /// <summary>
        /// Shows the containing UIElement
        /// </summary>
        private void ShowElement()
        {
            //Set the container
            var element = Items.CurrentItem as FrameworkElement;

            //If the element is a media element
            if (element is MediaElement)
            {
                //Play the media and wait until it finishes
                WaitForMediaElement((MediaElement)element);
            }
            else
            {
                //Just leave the element on screen for the rest duration
                WaitForRest();
            }

            //Animate In, then Hide after the rest duration
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                //Set the container
                FrameworkElement e = (FrameworkElement)ItemContainerGenerator.ContainerFromItem(Items.CurrentItem);

                //prevent an error where the container is null
                if (e != null)
                {
                    //Create Show transition
                    ShowTransition.Create(e);

                    //Run the Show transition
                    ShowTransition.Begin();
                }
            }
        }

        /// <summary>
        /// Hides the containing UIElement
        /// </summary>
        private void HideElement()
        {
            // This runs from CurrentChanging, so CurrentItem is still the outgoing item here.
            var element = Items.CurrentItem;

            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                //Set the container
                var container = (FrameworkElement)ItemContainerGenerator.ContainerFromItem(Items.CurrentItem);

                //prevent an error where the container is null
                if (container != null)
                {
                    //Create Hide transition
                    HideTransition.Create(container);

                    //Run the Hide transition
                    HideTransition.Begin();
                }
            }
        }

        /// <summary>
        /// Event fired when CurrentItem is changing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemsCurrentChanging(object sender, System.ComponentModel.CurrentChangingEventArgs e)
        {
            //Hide the currently showing element
            HideElement();
        }

        /// <summary>
        /// Event fired when CurrentItem is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemsCurrentChanged(object sender, EventArgs e)
        {
            //Show the current element
            ShowElement();
        }

        /// <summary>
        /// Wait for the MediaElement to finish playing
        /// </summary>
        /// <param name="media"></param>
        private void WaitForMediaElement(MediaElement media)
        {
            //Play the media
            media.Play();

            //When the media ends figure out what to do next
            media.MediaEnded -= MediaEnded;
            media.MediaEnded += MediaEnded;
        }

        /// <summary>
        /// Stops the finished media and moves on to the next element
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MediaEnded(object sender, RoutedEventArgs e)
        {
            // This handler is attached only to MediaElement items, so sender is the media that
            // ended. Unhooking it before Next stops a later replay from advancing twice.
            var media = sender as MediaElement;

            //Stop the Media
            media.Stop();

            //Remove the eventhandler
            media.MediaEnded -= MediaEnded;

            //Move to the Next element
            Next();
        }

        /// <summary>
        /// Waits for a rest duration to pass before moving on
        /// </summary>
        private void WaitForRest()
        {
            //Is an element is already waiting then cancel it
            if (timer != null)
                timer.Stop();

            //Instantiate the timer
            timer = new DispatcherTimer();

            //Set the interval
            timer.Interval = RestDuration.TimeSpan + ShowTransition.Duration.TimeSpan + HideTransition.Duration.TimeSpan;

            //Stop and then figure out the next step on Tick.
            timer.Tick += (d, e) =>
            {
                // One-shot: the timer is stopped on its first tick so each item advances once. Its
                // interval is RestDuration plus both transition lengths. For example, 4 s + 0.5 s
                // + 0.5 s gives 5 s from the start of the show.
                timer.Stop();

                // Moving the current item raises CurrentChanging, which hides the old item, and
                // then CurrentChanged, which shows the new one and starts the next wait.
                Next();
            };

            //Start the timer
            timer.Start();
        }

        /// <summary>
        /// Loaded, Unloaded and current-item handlers are attached only when the template holds the
        /// items Grid.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Verify the template has the items container
            if ((Grid)Template.FindName(ItemsContainer, this) != null)
            {
                //Loaded and Unloaded Event Handlers
                Loaded += TransitionControl_Loaded;
                Unloaded += TransitionControl_Unloaded;

                //Initialise the CurrentItem ICollectionView Events
                Items.CurrentChanging += OnItemsCurrentChanging;
                // With these two handlers, every move through Items, including First, Next,
                // Previous and Last, drives the hide and show transitions.
                Items.CurrentChanged += OnItemsCurrentChanged;
            }
        }

        /// <summary>
        /// With a View, Go to the First Element.
        /// </summary>
        public void First()
        {
            var position = Items.CurrentPosition;

            //Move to the first item in the collection
            Items.MoveCurrentToFirst();

            //Show the first element when the move raised no CurrentChanged to show it
            if (Items.CurrentPosition == position)
                ShowElement();
        }

        /// <summary>
        /// Go to the next element
        /// </summary>
        public void Next()
        {
            //If the current element is the last of the collection, start again from the first
            if (Items.CurrentPosition == Items.Count - 1)
            {
                //Move to the first item of the collection
                Items.MoveCurrentToFirst();
            }
            else
            {
                //Move to next element
                Items.MoveCurrentToNext();
            }
        }

        /// <summary>
        /// Go to the previous element
        /// </summary>
        public void Previous()
        {
            // On the first item this wraps to the last. Like Next, the move raises the
            // current-change events that run the transitions.
            if (Items.CurrentPosition == 0)
            {
                //Move to the last item of the collection
                Items.MoveCurrentToLast();
            }
            else
            {
                //Move to previous element
                Items.MoveCurrentToPrevious();
            }
        }

        /// <summary>
        /// With a View, Go to the Last Element.
        /// </summary>
        public void Last()
        {
            //Move to the last item in the collection
            Items.MoveCurrentToLast();
        }

    }
}
