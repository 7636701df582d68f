/*
 * Keeps one dependency property of one WPF element showing the current translation of a string ID,
 * with placeholder parameters substituted. Target and property are held only through weak
 * references, so this object does not keep the element alive. Outside design mode the constructor
 * subscribes through LanguageChangedEventManager and registers with TranslationObjectManager; a
 * language change then reaches ReceiveWeakEvent and a parameter change reaches updateParameter,
 * and both end in updateTranslation, which writes the text into the property. Dispose undoes both
 * registrations; otherwise the manager's cleanup timer drops the object once its target is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;

namespace Ash_Lang2.Interop
{
    public class TranslationObject : IWeakEventListener, IDisposable
    {
        string key;
        string def;

        WeakReference weakTarget;
        WeakReference weakProperty;

        /// <summary>
        /// Fixed at construction; with a null target, design mode is checked on a fresh
        /// DependencyObject instead. Dispose reads it again to decide whether there is anything to
        /// unregister.
        /// </summary>
        bool isTargetInDesignMode;

        /// <summary>
        /// Maps placeholder text to its value; setting the same placeholder again overwrites the
        /// earlier value.
        /// </summary>
        Dictionary<string, object> parameter = new Dictionary<string, object>();

        public TranslationObject(string Key, string Default, DependencyObject target, DependencyProperty property)
        {
            this.key = Key;
            this.def = Default;

            if (target != null)
            {
                this.isTargetInDesignMode = DesignerProperties.GetIsInDesignMode(target);
                this.weakTarget = new WeakReference(target);
            }
            else
            {
                this.isTargetInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
            }

            if (property != null)
            {
                this.weakProperty = new WeakReference(property);
            }

            // Registration puts a strong reference into TranslationObjectManager's list, which
            // keeps this object reachable even when the caller discards it, as _Extension does.
            if (!this.isTargetInDesignMode) // note: dot produce side effects when in Design mode
            {
                LanguageChangedEventManager.AddListener(null, this);
                TranslationObjectManager.Instance.registerTranslationObject(this);
            }
        }

        #region DependencyObject

        internal DependencyObject Target
        {
            get
            {
                if (weakTarget != null && weakTarget.IsAlive)
                {
                    return (DependencyObject)weakTarget.Target;
                }
                return null;
            }
        }
        #endregion DependencyObject
        #region IDisposable

        /// <summary>
        /// Dispose(false) skips the unregistering block, so finalization removes nothing from
        /// either manager.
        /// </summary>
        ~TranslationObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// True only while both target and property are alive; a missing property also counts as
        /// invalid, and the cleanup timer removes invalid objects.
        /// </summary>
        public bool IsTargetValid
        {
            get
            {
                if (weakTarget == null)
                {
                    return false;
                }
                else
                {
                    DependencyObject target = weakTarget.Target as DependencyObject;
                    DependencyProperty property = weakProperty == null ? null : weakProperty.Target as DependencyProperty;

                    return (target != null && property != null);
                }
            }
        }

        public string Default { get { return def; } }
        public string Key { get { return key; } }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.isTargetInDesignMode) // note: dot produce side effects when in Design mode
                {
                    LanguageChangedEventManager.RemoveListener(null, this);
                    TranslationObjectManager.Instance.unregisterTranslationObject(this);
                }
            }
        }

        public void Dispose()
        {
            // Call our helper method.
            // Specifying true signifies that we want to dispose managed
            // resources as well as unmanaged resources.
            Dispose(true);

            // Tell the CLI that the Dispose method doesn't need to be called.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable

        public override string ToString()
        {
            return Lang._(Key, Default);
        }

        private void updateTranslation()
        {
            if (weakTarget == null || weakProperty == null)
            {
                return;
            }

            DependencyObject target = weakTarget.Target as DependencyObject;
            DependencyProperty property = weakProperty.Target as DependencyProperty;

            if (target == null || property == null)
            {
                return;
            }

            string translation = Lang._(Key, Default);

            // parameters
            foreach (var p in parameter)
            {
                if (p.Value == null)
                {
                    translation = translation.Replace(p.Key, "null");
                }
                else
                {
                    translation = translation.Replace(p.Key, p.Value.ToString());
                }
            }

            // reset translation when it was initializeded from text file (for proper rendering)
            target.SetValue(property, "");

            target.SetValue(property, translation);
        }

        #region IWeakEventListener

        /// <summary>
        /// Only events delivered by LanguageChangedEventManager trigger a rewrite; any other
        /// manager gets false.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                this.updateTranslation();
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Called by TranslationObjectManager while it holds its list lock; the value is stored and
        /// the text rewritten at once.
        /// </summary>
        internal void updateParameter(string name, object value)
        {
            parameter[name] = value;
            updateTranslation();
        }
    }
}
