/*
 * XAML markup extension that resolves a translated string for the property it is set on. Without a
 * Key the ID is built from the default text, e.g. Default "Open" gives "xaml.Open". When the
 * target is a dependency property on a DependencyObject outside design mode, a TranslationObject
 * is created so the property follows later language changes; the value returned now is the current
 * translation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Ash_Lang2.Interop
{
    public class _Extension : MarkupExtension
    {
        [ConstructorArgument("key")]
        public string Key { get; set; }

        [ConstructorArgument("default")]
        public string Default { get; set; }
        public string Comment { get; set; }

        #region Constructor
        public _Extension()
        {
            construct("", "", "");
        }

        public _Extension(string Key, string Default)
        {
            construct(Key, Default, "");
        }

        private void construct(string Key, string Default, string Comment)
        {
            this.Key = Key;
            this.Default = Default;
            this.Comment = Comment;
        }
        #endregion Constructor

        private string getKey()
        {
            if (string.IsNullOrEmpty(Key))
            {
                // The "xaml." prefix differs from the "cs." prefix used by Lang._, so IDs derived
                // from XAML text and from code text do not collide.
                return "xaml." + Default;
            }
            else
            {
                return Key;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // provideValueTarget Info: http://blogs.msdn.com/wpfsdk/archive/2006/10/26/Uncommon-Techniques-for-Implementing-a-MarkupExtension.aspx

            IProvideValueTarget provideValue = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (provideValue != null)
            {
                // Design Time
                if (provideValue.TargetObject.GetType().FullName == "System.Windows.SharedDp")
                {
                    return Lang._(getKey(), Default);
                }

                // Run Time
                DependencyObject target = provideValue.TargetObject as DependencyObject;
                if (target != null)
                {
                    DependencyProperty property = provideValue.TargetProperty as DependencyProperty;
                    if (property == null)
                    {
                        throw new NotSupportedException(
                            string.Format("some of the properties are not valid for the translation MarkupExtension property: {0}", provideValue.TargetProperty));
                    }

                    if (!DesignerProperties.GetIsInDesignMode(target))
                    {
                        // The instance is not stored here; its constructor registers it with
                        // TranslationObjectManager, whose list keeps it alive.
                        new TranslationObject(getKey(), Default, target, property);
                        return Lang._(getKey(), Default);
                    }

                    return Default;
                }

                throw new NotSupportedException(
                    string.Format("some of the properties are not valid for the translation MarkupExtension property: {0}", provideValue.TargetObject));
            }

            // Without an IProvideValueTarget service there is no target to bind, so null is
            // provided.
            return null;
        }
    }
}
