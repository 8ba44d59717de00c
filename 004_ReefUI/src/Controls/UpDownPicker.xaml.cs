/*
 * Holds a TimeSpan that two click handlers step up or down by Step seconds, keeping the result
 * between zero and Maximum. PickerValue binds two-way by default, so each clamped result is
 * written back to whatever it is bound to. Step defaults to 30 and Maximum to 00:59:59.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ReefUI.Controls {
    /// <summary>
    /// Interaction logic for UpDownPicker.xaml
    /// </summary>
    public partial class UpDownPicker : UserControl {
        public UpDownPicker() {
            InitializeComponent();
        }

        public static DependencyProperty StepProperty =
            DependencyProperty.Register(
            "Step",
            typeof(int),
            typeof(UpDownPicker),
            new PropertyMetadata(30));

        public int Step {
            get { return (int)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        public static DependencyProperty MaximumProperty =
            DependencyProperty.Register(
            "Maximum",
            typeof(TimeSpan),
            typeof(UpDownPicker),
            new PropertyMetadata(new TimeSpan(0, 59, 59)));

        public TimeSpan Maximum {
            get { return (TimeSpan)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static DependencyProperty PickerValueProperty =
            DependencyProperty.Register(
            "PickerValue",
            typeof(TimeSpan),
            typeof(UpDownPicker),
            new FrameworkPropertyMetadata(new TimeSpan(0, 0, 0),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TimeSpan PickerValue {
            get { return (TimeSpan)GetValue(PickerValueProperty); }
            set { SetValue(PickerValueProperty, value); }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e) {
            // Step is counted in seconds. For example, 00:59:40 plus 30 s gives 01:00:10, which is
            // above the default Maximum of 00:59:59, so the value is set to 00:59:59.
            TimeSpan postTime = PickerValue + new TimeSpan(0, 0, Step);

            if(postTime > Maximum) {
                PickerValue = Maximum;
            } else {
                PickerValue = postTime;
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e) {
            TimeSpan postTime = PickerValue - new TimeSpan(0, 0, Step);

            // Only the zero floor is checked here. For example, 00:00:10 minus 30 s would be
            // -00:00:20, so the value becomes 00:00:00. A value already above Maximum stays above
            // it after stepping down.
            if(postTime < new TimeSpan(0, 0, 0)) {
                PickerValue = new TimeSpan(0, 0, 0);
            } else {
                PickerValue = postTime;
            }
        }
    }
}
