// Stand-in for the maker's ErenLib (not to be had): the dispose pattern as a base class.
using System;

namespace ErenLib.BaseClass
{
    public abstract class Disposable : IDisposable
    {
        private bool _disposed;

        /// <summary>Releases the managed resources; runs once, on Dispose.</summary>
        protected virtual void CleanUp_Managed_Resources() { }

        /// <summary>Releases the unmanaged resources; runs once, on Dispose or finalization.</summary>
        protected virtual void CleanUp_Unmanaged_Resources() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            _disposed = true;
            if (disposing) CleanUp_Managed_Resources();
            CleanUp_Unmanaged_Resources();
        }

        ~Disposable()
        {
            Dispose(false);
        }
    }
}
