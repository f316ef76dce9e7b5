namespace Valsara.Advantage.AdvantageServices
{
    public class Services : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
    }
}
