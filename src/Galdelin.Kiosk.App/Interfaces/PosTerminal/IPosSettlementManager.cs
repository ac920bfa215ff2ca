/*
 * A hosted service that runs card terminal settlement, per merchant or with a null merchant, and
 * can be forced with a reason.
 */
using System;
using Interfaces.PosTerminal.Models;
using Microsoft.Extensions.Hosting;

namespace Interfaces.PosTerminal
{
    public interface IPosSettlementManager : IInitializable, IHostedService, IDisposable
    {
        SettlementOperationResult Settlement(byte? merchantId);

        void ForceSettlement(string reason);
    }
}
