/*
 * Stand-in for Xceed.Wpf.Toolkit's ButtonSpinner: a content control with an up and a down button
 * that raise Spin with the direction pressed. Only the members the REEF program uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(RoutedEvent routedEvent, SpinDirection direction) : base(routedEvent)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public class ButtonSpinner : ContentControl
    {
        public static readonly RoutedEvent SpinEvent = EventManager.RegisterRoutedEvent("Spin", RoutingStrategy.Bubble, typeof(EventHandler<SpinEventArgs>), typeof(ButtonSpinner));

        private ButtonBase increaseButton;
        private ButtonBase decreaseButton;

        static ButtonSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(typeof(ButtonSpinner)));
        }

        public event EventHandler<SpinEventArgs> Spin
        {
            add { AddHandler(SpinEvent, value); }
            remove { RemoveHandler(SpinEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (increaseButton != null)
                increaseButton.Click -= IncreaseClick;
            if (decreaseButton != null)
                decreaseButton.Click -= DecreaseClick;

            increaseButton = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
            decreaseButton = GetTemplateChild("PART_DecreaseButton") as ButtonBase;

            if (increaseButton != null)
                increaseButton.Click += IncreaseClick;
            if (decreaseButton != null)
                decreaseButton.Click += DecreaseClick;
        }

        /// <summary>
        /// Here the buttons are the only way to spin and both are always enabled. The toolkit
        /// control also spins on the Up and Down keys and the mouse wheel, and it disables a button
        /// whose direction ValidSpinDirection excludes.
        /// </summary>
        private void IncreaseClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new SpinEventArgs(SpinEvent, SpinDirection.Increase));
        }

        private void DecreaseClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new SpinEventArgs(SpinEvent, SpinDirection.Decrease));
        }
    }
}
