/*
 * Gives each subclass T one lazily created shared instance. Singleton builds it on first use with
 * double-checked locking, then calls Initialize again whenever IsInitialized reports false, which
 * the base version never does.
 */
using System;

namespace DesktopNotes.Utils
{
    public class SystemManagerSingleton<T> where T : class
    {
        private static T? _instance;
        private static readonly object _lock = new object();

        protected SystemManagerSingleton()
        {
            Initialize();
        }

        public virtual void Initialize() { }

        public virtual bool IsInitialized()
        {
            return true;
        }

        public static T Singleton()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // Activator.CreateInstance<T> needs a public parameterless constructor on
                        // T. The protected base constructor runs Initialize once during that
                        // creation.
                        _instance = Activator.CreateInstance<T>();
                    }
                }
            }
            if (!(_instance as SystemManagerSingleton<T>).IsInitialized())
            {
                (_instance as SystemManagerSingleton<T>).Initialize();
            }
            return _instance;
        }
    }
}
