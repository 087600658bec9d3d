/*
 * Gives each derived type T one lazily created, thread-safe shared instance, built through its
 * parameterless constructor. Each instance hooks domain unload and process exit to Dispose, which
 * only sets a disposed flag shared by all instances of that T. Once any of them sets it, including
 * through a finalizer, Instance throws ObjectDisposedException.
 */
using System;
using System.Threading;
namespace PanTilt.Utils
{
    public abstract class ManagedSingleton<T> : IDisposable where T : class, new()
    {
        private static readonly Lazy<T> _lazyInstance = new Lazy<T>(() => new T(), LazyThreadSafetyMode.ExecutionAndPublication);
        private static bool _disposed = false;

        public static T Instance
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(typeof(T).Name);
                return _lazyInstance.Value;
            }
        }

        protected ManagedSingleton()
        {
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Dispose();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
        }

        protected virtual void Initialize() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        ~ManagedSingleton() => Dispose(false);
    }
}
