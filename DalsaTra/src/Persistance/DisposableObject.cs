using System;

namespace DalsaTra.Persistance
{
    /// <summary>
    /// Base of the classes that hold connections: Dispose calls Dispose(true) once.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        private bool disposed;

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Frees what the object holds; disposing is true when called through Dispose.
        /// </summary>
        protected abstract void Dispose(bool disposing);
    }
}
