/*
 * Weak-event manager that relays AshLangManager.LanguageChanged to listeners without the static
 * event holding them strongly, so TranslationObjects can still be collected. One manager instance
 * is created lazily through WPF's current-manager registry, and listeners register with a null
 * source, matching the null sender the event is raised with.
 */
using System;

using System.Windows;

namespace Ash_Lang2.Interop
{
    internal class LanguageChangedEventManager : WeakEventManager
    {
        private LanguageChangedEventManager()
        {
        }

        public static LanguageChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(LanguageChangedEventManager);       
                if (GetCurrentManager(managerType) == null)
                {
                    SetCurrentManager(managerType, new LanguageChangedEventManager());
                }
                return (LanguageChangedEventManager)GetCurrentManager(managerType);
            }
        }

        public static void AddListener(object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// Called by WeakEventManager when listening starts for a source; DeliverEvent then hands
        /// each event to every live listener's ReceiveWeakEvent.
        /// </summary>
        protected override void StartListening(object source)
        {
            AshLangManager.LanguageChanged += new EventHandler(DeliverEvent);
        }

        protected override void StopListening(object source)
        {
            AshLangManager.LanguageChanged -= new EventHandler(DeliverEvent);
        }
    }
}
