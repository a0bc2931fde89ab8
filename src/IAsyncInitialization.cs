using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Usuals
{
    public interface IAsyncInitialization<TOBJECT, TTASKID> where TOBJECT : class where TTASKID: class
    {
        /// <summary>
        /// Tasks must not be started yet, because the initializer calls Start on each of them.
        /// </summary>
        IDictionary<TTASKID, Task<TTASKID>> GetInitializationTasks();

        /// <summary>
        /// Returns partially ready object during running transaction
        /// </summary>
        TOBJECT GetInitializedObject();
    }
}
