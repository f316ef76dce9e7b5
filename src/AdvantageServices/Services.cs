/*
 * Calls one SOAP operation on a remote web service. The constructor sets the endpoint, and
 * GetRates sends a product version string and returns the service's string reply.
 */
namespace Valsara.Advantage.AdvantageServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of the exchange rate web service (web reference proxy).
    /// </summary>
    [System.ComponentModel.DesignerCategory("code")]
    [WebServiceBinding(Name = "ServicesSoap", Namespace = "http://tempuri.org/")]
    public class Services : SoapHttpClientProtocol
    {
        public Services()
        {
            this.Url = "http://www.calcservices.example/Services.asmx";
        }

        [SoapDocumentMethod("http://tempuri.org/GetRates", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetRates(string productVersion)
        {
            // Invoke sends the wrapped request synchronously and blocks until a reply or an
            // exception arrives; results[0] holds the single return value, cast back to string.
            object[] results = this.Invoke("GetRates", new object[] { productVersion });
            return (string)results[0];
        }
    }
}
