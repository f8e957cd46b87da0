// Stand-in for Addressables' AsyncOperationHandle<TObject> (part of the Addressables package, which can't run here).
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// A load started by Addressables. The stand-in reads assets at once, so Task is already complete.
    /// </summary>
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Task<TObject> task;

        internal AsyncOperationHandle(Task<TObject> task)
        {
            this.task = task;
        }

        /// <summary>Completes with the asset, or with null when it could not be loaded.</summary>
        public Task<TObject> Task => task;

        /// <summary>False for a default (never started) handle.</summary>
        public bool IsValid() => task != null;
    }
}
