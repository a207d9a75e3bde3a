// How APIError reads the service's error reply (a rule of the first commit's code).
using dratania.APIs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratania.Tests
{
    public class APIErrorTests
    {
        [Fact]
        public void ErrorReplyGivesStateCodeAndMessage()
        {
            JObject reply = JObject.Parse("{\"error\":\"expired_token\",\"error_code\":21327,\"request\":\"/2/statuses/home_timeline.json\"}");
            JObject data = JObject.Parse("{\"statuses\":[]}");

            // A known code reads as the table's text.
            APIError error = APIError.GetAPIError(reply);
            Assert.Equal(APIError.StateAPI.Error, error.StateCode);
            Assert.Equal("21327", error.error_code);
            Assert.Equal("token过期", error.error);
            Assert.Null(APIError.GetAPIError(data));

            // GetStateCode keeps the service's own text, and a reply without "error" is Completed.
            APIError state = new APIError();
            Assert.Equal(APIError.StateAPI.Error, state.GetStateCode(reply));
            Assert.Equal("expired_token", state.error);
            Assert.Equal(APIError.StateAPI.Completed, state.GetStateCode(data));

            // The JToken overload reads the same: a plain-string "error" is an error, no "error" is
            // Completed, and so is an array.
            Assert.Equal(APIError.StateAPI.Error, state.GetStateCode((JToken)reply));
            Assert.Equal(APIError.StateAPI.Completed, state.GetStateCode((JToken)data));
            Assert.Equal(APIError.StateAPI.Completed, state.GetStateCode((JToken)new JArray()));
        }
    }
}
