using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// The template must contain both ContentPresenters, or OnApplyTemplate throws.
    /// </summary>
    [TemplatePart(Name = View1String, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = View2String, Type = typeof(ContentPresenter))]
    public class ViewSwitcher : Control
    {
        public Visual View1
        {
            get { return (Visual)GetValue(View1Property); }
            set { SetValue(View1Property, value); }
        }
        public static readonly DependencyProperty View1Property =
            DependencyProperty.Register("View1", typeof(Visual), typeof(ViewSwitcher), new FrameworkPropertyMetadata());

        public Visual View2
        {
            get { return (Visual)GetValue(View2Property); }
            set { SetValue(View2Property, value); }
        }
        public static readonly DependencyProperty View2Property =
            DependencyProperty.Register("View2", typeof(Visual), typeof(ViewSwitcher), new FrameworkPropertyMetadata());

        public bool IsSwitched
        {
            get { return (bool)GetValue(IsSwitchedProperty); }
            set { SetValue(IsSwitchedProperty, value); }
        }
        public static readonly DependencyProperty IsSwitchedProperty =
            DependencyProperty.Register("IsSwitched", typeof(bool), typeof(ViewSwitcher), new FrameworkPropertyMetadata(false));

        private const string View1String = "PART_View1";
        private const string View2String = "PART_View2";

        static ViewSwitcher()
        {
            // Makes the default theme style for ViewSwitcher supply its template, which must
            // define both named parts.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewSwitcher), new FrameworkPropertyMetadata(typeof(ViewSwitcher)));
        }

        private ContentPresenter _presenter1 = null;
        private ContentPresenter _presenter2 = null;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _presenter1 = GetTemplateChild(View1String) as ContentPresenter;
            if (_presenter1 == null)
                throw new InvalidOperationException("PART_View1 is not found!");

            _presenter2 = GetTemplateChild(View2String) as ContentPresenter;
            if (_presenter2 == null)
                throw new InvalidOperationException("PART_View2 is not found!");

            // View1 and View2 are copied into the presenters only when the template is applied.
            // The properties have no change callback, so later assignments don't reach the
            // presenters until the template is applied again.
            _presenter1.Content = View1;
            _presenter2.Content = View2;
        }
    }
}
