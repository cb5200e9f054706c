// Stand-in for the WpfControls assembly's auto-complete editor (namespace WpfControls.Editors), written for
// this project because the package is not served. It holds only what WpfCClient uses: ISuggestionProvider, and
// an AutoCompleteTextBox with Provider, DisplayMember and SelectedItem; typing asks the provider and lists
// its suggestions below the box by their DisplayMember, and picking one sets SelectedItem.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WpfControls.Editors
{
  public interface ISuggestionProvider
  {
    /// <summary>
    /// The items matching the typed text, or null for none.
    /// </summary>
    IEnumerable GetSuggestions(string filter);
  }

  public class AutoCompleteTextBox : TextBox
  {
    public static readonly DependencyProperty ProviderProperty =
      DependencyProperty.Register("Provider", typeof(ISuggestionProvider), typeof(AutoCompleteTextBox));

    public static readonly DependencyProperty DisplayMemberProperty =
      DependencyProperty.Register("DisplayMember", typeof(string), typeof(AutoCompleteTextBox));

    public static readonly DependencyProperty SelectedItemProperty =
      DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteTextBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    private readonly ListBox _list = new ListBox { MaxHeight = 200 };
    private readonly Popup _popup;
    private bool _choosing;

    public AutoCompleteTextBox()
    {
      _popup = new Popup { Child = _list, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
      _list.MouseUp += (s, e) => Choose();
      _list.KeyDown += (s, e) => { if (e.Key == Key.Enter) Choose(); };
    }

    public ISuggestionProvider Provider
    {
      get { return (ISuggestionProvider)GetValue(ProviderProperty); }
      set { SetValue(ProviderProperty, value); }
    }

    /// <summary>
    /// The name of the suggestions' member shown in the list and in the box (the item itself when unset).
    /// </summary>
    public string DisplayMember
    {
      get { return (string)GetValue(DisplayMemberProperty); }
      set { SetValue(DisplayMemberProperty, value); }
    }

    /// <summary>
    /// The suggestion picked in the list.
    /// </summary>
    public object SelectedItem
    {
      get { return GetValue(SelectedItemProperty); }
      set { SetValue(SelectedItemProperty, value); }
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);
      if (_choosing || Provider == null)
        return;
      IEnumerable suggestions = Provider.GetSuggestions(Text);
      _list.DisplayMemberPath = DisplayMember;
      _list.ItemsSource = suggestions;
      _popup.IsOpen = suggestions != null && _list.HasItems;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);
      if (e.Key == Key.Down && _popup.IsOpen)
      {
        _list.SelectedIndex = 0;
        _list.Focus();
      }
    }

    private void Choose()
    {
      if (_list.SelectedItem == null)
        return;
      _choosing = true;
      SelectedItem = _list.SelectedItem;
      object item = _list.SelectedItem;
      Text = string.IsNullOrEmpty(DisplayMember) ? item.ToString() : Convert.ToString(item.GetType().GetProperty(DisplayMember).GetValue(item));
      _choosing = false;
      _popup.IsOpen = false;
      Focus();
    }
  }
}
