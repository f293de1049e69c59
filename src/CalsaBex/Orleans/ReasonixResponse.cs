/*
 * Declares an Orleans-serializable response type that adds nothing to ExecutorResponse.
 */
namespace CalsaBex.Orleans
{
    [global::Orleans.GenerateSerializer]
    [global::Orleans.Alias("CalsaBex.Orleans.Dto.ReasonixResponse")]
    public class ReasonixResponse : ExecutorResponse
    {
        public ReasonixResponse() { }
    }
}
