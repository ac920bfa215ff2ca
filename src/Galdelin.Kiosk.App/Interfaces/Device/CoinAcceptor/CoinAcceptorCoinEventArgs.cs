/*
 * A coin a coin acceptor took in, with its value; the receiver books it as a stacked coin.
 */
namespace Interfaces.Device.CoinAcceptor;

public class CoinAcceptorCoinEventArgs : EventArgs
{
    public CoinAcceptorCoinEventArgs(decimal coinValue)
    {
        CoinValue = coinValue;
    }

    public decimal CoinValue { get; }
}
