// Stand-in for UI.Core's status side of the device link that the I/O page uses (CommandExecutor implements it).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;

namespace UI.Core.Interfaces
{
    public interface IInternalStatus
    {
        Task<Result<List<ushort>>> OnGetLvCanProgramNumbers(CancellationToken cancellationToken);
    }
}
