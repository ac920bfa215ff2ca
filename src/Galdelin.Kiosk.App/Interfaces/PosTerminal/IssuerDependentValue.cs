/*
 * Pairs an integer Uid with a card issuer, using CardIssuer.Other when none is given; both stay
 * fixed after construction.
 */
using Interfaces.PosTerminal.Enums;
using System;

namespace Interfaces.PosTerminal
{
    class IssuerDependentValue
    {
        public IssuerDependentValue(Int32 uid, CardIssuer? cardIssuer = null)
        {
            Uid = uid;
            CardIssuer = cardIssuer ?? CardIssuer.Other;
        }

        public Int32 Uid { get; }

        public CardIssuer CardIssuer { get; }
    }
}
