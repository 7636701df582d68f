/*
 * Invisible XAML element that feeds a placeholder value into a translated text: it names a
 * translation Key, a Placeholder string and a Value, and whenever one of them changes it asks
 * TranslationObjectManager to substitute Value for Placeholder in the matching TranslationObject.
 * Inside a Panel only the siblings' translations are searched; otherwise the first registered
 * translation with that key anywhere is used. Nothing happens until both Key and Placeholder are
 * non-blank.
 */
using System.Windows;

namespace Ash_Lang2.Interop
{
    public class _ParameterProxy : FrameworkElement
    {
        public static readonly DependencyProperty KeyProperty
            = DependencyProperty.Register("Key", typeof(string), typeof(_ParameterProxy), new PropertyMetadata(null, OnUpdateTranslation));

        public static readonly DependencyProperty PlaceholderProperty
            = DependencyProperty.Register("Placeholder", typeof(string), typeof(_ParameterProxy), new PropertyMetadata(null, OnUpdateTranslation));

        /// <summary>
        /// Value starts as 0, so once Key and Placeholder are set without a Value the placeholder
        /// is replaced by "0".
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(object), typeof(_ParameterProxy), new PropertyMetadata(0, OnUpdateTranslation));

        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            // SetValue already runs OnUpdateTranslation when the value changes; the explicit call
            // here also runs when it does not.
            set { SetValue(KeyProperty, value); updateTranslation(); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); updateTranslation(); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); updateTranslation(); }
        }

        #region DependencyProperty

        private static void OnUpdateTranslation(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            _ParameterProxy proxy = (_ParameterProxy)d;
            proxy.updateTranslation();
        }
        #endregion DependencyProperty

        #region Constructor
        public _ParameterProxy()
        {
            
        }
        #endregion Constructor

        private void updateTranslation()
        {
            DependencyObject parent = this.Parent;
            if (parent is System.Windows.Controls.Panel)
            {
                foreach (UIElement item in ((System.Windows.Controls.Panel)parent).Children)
                {
                    // Stops at the first sibling whose translation accepted the value, so only one
                    // element per panel is updated.
                    if (TranslationObjectManager.Instance.updateParameterizedTranslation(item, this.Key, this.Placeholder, this.Value))
                    {
                        break;
                    }
                }
            }
            else
            {
                TranslationObjectManager.Instance.updateParameterizedTranslation(null, this.Key, this.Placeholder, this.Value);
            }
        }
    }
}
