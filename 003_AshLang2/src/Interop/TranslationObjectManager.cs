/*
 * Process-wide registry of live TranslationObjects, used to route placeholder values from
 * _ParameterProxy to the translation whose key matches. Every access to the list locks the list
 * itself, because a thread-pool timer prunes it every 30 seconds, starting 30 seconds after the
 * singleton is first created.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace Ash_Lang2.Interop
{
    internal class TranslationObjectManager
    {
        private List<TranslationObject> translationObjects = new List<TranslationObject>();

        private static TranslationObjectManager _instance;

        internal static TranslationObjectManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TranslationObjectManager();
                }
                return _instance;
            }
        }

        private Timer cleanupTimer;

        private TranslationObjectManager()
        {
            cleanupTimer = new Timer(new TimerCallback(onCleanupTimer), null, 30000, 30000);
        }

        /// <summary>
        /// A null target matches any registered object; otherwise the object's weak target must be
        /// that element. Only the first matching object with the key is updated, and true tells
        /// callers to stop searching; a blank key or name returns false at once.
        /// </summary>
        internal bool updateParameterizedTranslation(DependencyObject target, string key, string name, object value)
        {
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            lock (translationObjects)
            {
                foreach (var translationObject in translationObjects)
                {
                    if (target == null || translationObject.Target == target)
                    {
                        if (translationObject.Key.Equals(key))
                        {
                            translationObject.updateParameter(name, value);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each pass scans from the end and removes the first invalid object it finds, then starts
        /// a new pass; the loop ends after a full pass that removes nothing.
        /// </summary>
        private void onCleanupTimer(object state)
        {
            lock (translationObjects)
            {
                bool restart;
                do
                {
                    restart = true;
                    for (int i = translationObjects.Count - 1; i >= 0; i--)
                    {
                        TranslationObject translationObject = translationObjects[i];
                        if (!translationObject.IsTargetValid)
                        {
                            translationObjects.RemoveAt(i);
                            restart = false;
                            break;
                        }
                    }
                } while (!restart);
            }
        }

        internal void registerTranslationObject(TranslationObject translationObject)
        {
            lock (translationObjects)
            {
                translationObjects.Add(translationObject);
            }
        }

        internal void unregisterTranslationObject(TranslationObject translationObject)
        {
            lock (translationObjects)
            {
                translationObjects.Remove(translationObject);
            }
        }
    }
}
