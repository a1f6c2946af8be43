namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    /// <summary>
    /// Exchange 2013: the operations as in Exchange 2010.
    /// </summary>
    public class ExchangeServer2013 : ExchangeServer2010
    {
    }
}
