/*
 * Lists installed extensions from the data file, running the caller's predicate inside the read
 * lock. ToList fixes the result before the lock is released, and the task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Zalrotor.Core.Entities;

namespace Zalrotor.Core.Services
{
    public class ExtensionService : DataFileService
    {
        public ExtensionService(IPrincipal principal)
        {
        }

        public Task<IEnumerable<Extension>> GetAll(Func<Extension, bool> predicate)
        {
            return Task.FromResult(Read(x => x.Extensions.Where(predicate).ToList().AsEnumerable()));
        }
    }
}
