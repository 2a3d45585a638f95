/*
 * A WPF tooltip that looks up a localized tooltip object each time it opens and fills its
 * templated header, body, id and description parts. It collapses the whole border when there is
 * nothing to show. While open, it listens for key-up on the active window, where F1 sends the
 * shown tooltip's help object through the messenger. The listener is removed on close.
 * OnApplyTemplate must have run before the tooltip opens, because the update code writes to the
 * template parts it looks up.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;
using UI.Core.Localization;
using Jalterex.Wpf.Localization;

namespace NORBETRA.Configurator.Tooltip.CustomControl
{
    [TemplatePart(Name = "MainBorder", Type = typeof(Border))]
    [TemplatePart(Name = "HeaderTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "IdTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "BodyTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "Line", Type = typeof(Line))]
    [TemplatePart(Name = "DescriptionPanel", Type = typeof(DockPanel))]
    public class ToolTipControl : ToolTip
    {
        /// <summary>
        /// When set, Localizable takes priority over ToolTipLocalizableString and DefaultString.
        /// </summary>
        public static readonly DependencyProperty LocalizableProperty =
            DependencyProperty.Register("Localizable", typeof(ILocalizable), typeof(ToolTipControl),
                new PropertyMetadata(null));
        public static readonly DependencyProperty ToolTipLocalizableStringProperty =
            DependencyProperty.Register("ToolTipLocalizableString", typeof(string), typeof(ToolTipControl),
                new PropertyMetadata(null));
        public static readonly DependencyProperty DefaultStringProperty =
            DependencyProperty.Register("DefaultString", typeof(string), typeof(ToolTipControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Written by UpdateControls and read by OnKeyUp when F1 is pressed.
        /// </summary>
        private HelpObject _helpObject;
        /// <summary>
        /// The window that received the key-up handler, kept so Closed detaches from that same
        /// window.
        /// </summary>
        private Window _keyUpWindow;

        public ToolTipControl()
        {
            DefaultStyleKey = typeof(ToolTipControl);
            Opened += ToolTipControl_Opened;
            Closed += ToolTipControl_Closed;
        }

        private void ToolTipControl_Opened(object sender, RoutedEventArgs e)
        {
            // With no localization source, the tooltip is collapsed and no F1 handler is attached.
            if (Localizable == null && string.IsNullOrEmpty(ToolTipLocalizableString))
            {
                MainBorderElement.Visibility = Visibility.Collapsed;
                return;
            }
            // When Localizable is set, the key, the default text and the parameters all come from
            // it, and DefaultString is ignored. Otherwise there are no parameters.
            var tipLocalization = Localizable != null
                ? Localizable.TooltipLocalizationKey
                : ToolTipLocalizableString;

            var defaultValue = Localizable != null
                ? Localizable.UnlocalizedValue
                : DefaultString;

            var parameters = Localizable != null ?
                Localizable.Params : null;

            var toolTipObject = LanguageDictionary.Current
                .Translate<ToolTipObject>(tipLocalization, defaultValue, parameters);
            // The sender is this control. The id line is hidden when its DataContext is a
            // ListControl.
            var shouldHideControlId = ShouldHideControlId(sender as ToolTipControl);
            UpdateControls(toolTipObject, shouldHideControlId);

            // If no window is active, F1 is not handled for this tooltip.
            var activeWindow = System.Windows.Application.Current.Windows.OfType<Window>()
                .SingleOrDefault(x => x.IsActive);
            if (activeWindow != null)
            {
                Keyboard.AddKeyUpHandler(activeWindow, OnKeyUp);
                _keyUpWindow = activeWindow;
            }
        }

        private bool ShouldHideControlId(ToolTipControl toolTipControl)
        {
            return toolTipControl.DataContext is ListControl;
        }

        private void ToolTipControl_Closed(object sender, RoutedEventArgs e)
        {
            // The handler is removed from the window it was added to on open, even if another
            // window is active now.
            var window = _keyUpWindow;
            _keyUpWindow = null;
            if (window != null)
            {
                Keyboard.RemoveKeyUpHandler(window, OnKeyUp);
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F1)
            {
                return;
            }
            // _helpObject holds the help of the last UpdateControls call; a tooltip that collapsed
            // has none.
            if (_helpObject != null)
            {
                Messenger.Instance.Send(new ToolTipEventArgs(_helpObject));
            }
        }

        private void UpdateControls(ToolTipObject toolTipObject, bool shouldHideControlId)
        {
            // Cleared first, so a tooltip that ends up collapsed leaves no help for F1 to send.
            _helpObject = null;
            if (toolTipObject == null)
            {
                MainBorderElement.Visibility = Visibility.Collapsed;
                return;
            }
            if (!toolTipObject.InfoAvailable)
            {
                MainBorderElement.Visibility = Visibility.Collapsed;
                return;
            }
            MainBorderElement.Visibility = Visibility.Visible;

            HeaderTextBlockElement.Text = toolTipObject.ToolTipHeader;
            BodyTextBlockElement.Text = toolTipObject.ToolTipBody;
            // The non-short-circuit | evaluates both flags. The id is hidden when the translation
            // has no parameters or the control's data is a list control. Otherwise it shows "Id: "
            // followed by the id.
            if (toolTipObject.Parameterless | shouldHideControlId)
            {
                IdTextBlockElement.Visibility = Visibility.Collapsed;
            }
            else
            {
                IdTextBlockElement.Visibility = Visibility.Visible;
                IdTextBlockElement.Text = string.Format("Id: {0}", toolTipObject.Id);
            }
            // The separator line and the description panel are always shown or hidden together.
            if (toolTipObject.HaveDescription)
            {
                LineElement.Visibility = Visibility.Visible;
                DescriptionPanelElement.Visibility = Visibility.Visible;
            }
            else
            {
                LineElement.Visibility = Visibility.Collapsed;
                DescriptionPanelElement.Visibility = Visibility.Collapsed;
            }
            _helpObject = toolTipObject.HelpObject;
        }

        public override void OnApplyTemplate()
        {
            // Parts are found by the names declared in the TemplatePart attributes. A missing
            // part, or one of another type, leaves the property null.
            MainBorderElement = GetTemplateChild("MainBorder") as Border;
            HeaderTextBlockElement = GetTemplateChild("HeaderTextBlock") as TextBlock;
            IdTextBlockElement = GetTemplateChild("IdTextBlock") as TextBlock;
            BodyTextBlockElement = GetTemplateChild("BodyTextBlock") as TextBlock;
            LineElement = GetTemplateChild("Line") as Line;
            DescriptionPanelElement = GetTemplateChild("DescriptionPanel") as DockPanel;
        }

        public Border MainBorderElement { get; set; }
        public TextBlock HeaderTextBlockElement { get; set; }
        public TextBlock IdTextBlockElement { get; set; }
        public TextBlock BodyTextBlockElement { get; set; }
        public Line LineElement { get; set; }
        public DockPanel DescriptionPanelElement { get; set; }

        public ILocalizable Localizable
        {
            get { return (ILocalizable)GetValue(LocalizableProperty); }
            set { SetValue(LocalizableProperty, value); }
        }
        public string ToolTipLocalizableString
        {
            get { return (string)GetValue(ToolTipLocalizableStringProperty); }
            set { SetValue(ToolTipLocalizableStringProperty, value); }
        }
        public string DefaultString
        {
            get { return (string)GetValue(DefaultStringProperty); }
            set { SetValue(DefaultStringProperty, value); }
        }
    }
}
