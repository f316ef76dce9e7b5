/*
 * Declares an internal class that holds no state or behaviour.
 */
namespace Valsara.Advantage.Forms
{

    internal class DummyExchangeRates
    {
        public DummyExchangeRates()
        {
        }
    }
}
