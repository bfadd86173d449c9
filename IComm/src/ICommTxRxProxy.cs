namespace IComm
{
    /// <summary>
    /// Everything a proxy to one peer offers: the union of the interfaces TxRxProxy implements.
    /// </summary>
    public interface ICommTxRxProxy : ICommTx, ICommRx, ICommCtrlMsg, ICommChannel, ICommSession, ICommProxyCommon, ICommProxyStats
    {
    }
}
