/*
 * A ToggleButton whose checked state tracks an attached ContextMenu: OnClick opens or closes the
 * menu and sets IsChecked, while the menu's Closed event, hooked during initialization, clears
 * IsChecked later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Reef.Utilities;

namespace Reef.Controls
{
  public class DropDownButton : ToggleButton
  {
    public DropDownButton()
    {
    }

    /// <summary>
    /// Defaults to null, so the menu must already be set when initialization runs, since
    /// OnInitialized checks it then.
    /// </summary>
    public static readonly DependencyProperty DropDownProperty =
      DependencyProperty.Register("DropDown",
        typeof(ContextMenu),
        typeof(DropDownButton),
        new UIPropertyMetadata(null));

    public ContextMenu DropDown
    {
      get { return (ContextMenu)GetValue(DropDownProperty); }
      set { SetValue(DropDownProperty, value); }
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      if (DropDown != null)
      {
        DropDown.Closed += new RoutedEventHandler(DropDown_Closed);
      }
      else if (!DesignerProperties.GetIsInDesignMode(this))
      {
        throw new InvalidOperationException("DropDownButton requires a DropDown");
      }
    }

    void DropDown_Closed(object sender, RoutedEventArgs e)
    {
      TimingUtils.NextTick(()=>IsChecked = false);      
    }

    protected override void OnClick()
    {
      // A null IsChecked is not equal to false, so it takes the closing branch.
      if (IsChecked == false)
      {
        // Target and placement are set before IsOpen so the menu opens positioned against this
        // button.
        DropDown.PlacementTarget = this;
        DropDown.Placement = PlacementMode.Bottom;
        DropDown.IsOpen = true;
        IsChecked = true;
      }
      else
      {
        DropDown.IsOpen = false;
        IsChecked = false;
      }
    }
  }
}
