/*
 * Checks how getReturnData maps a value to a code and message, and that null data becomes empty
 * text in both reply builders.
 */
using Microsoft.Net.Entity.Request;
using Microsoft.Net.Helper;
using Xunit;

namespace Helper.Tests {

    public class ReplyTests {

        [Theory]
        [InlineData(0, 200, "成功")]
        [InlineData(-1, 300, "身份验证失效")]
        [InlineData(-2, 300, "参数传入有误")]
        [InlineData(-3, 300, "系统升级中，请稍后重试")]
        [InlineData(404, 404, "given")]
        public void GetReturnDataGivesTheCodeAndMessageOfEachValue(int value, int code, string msg) {
            // Values 0 to -3 get code 200 or 300 and a fixed message, ignoring the given one; any
            // other value is used as the code, together with the given message.
            ApiReturnModel reply = PlatformApi.getReturnData(value, 5, "given");
            Assert.Equal(code, reply.code);
            Assert.Equal(msg, reply.msg);
            Assert.Equal(5, reply.data);
        }

        [Fact]
        public void NullDataBecomesEmptyText() {
            Assert.Equal("", PlatformApi.getReturnData(0, null).data);
            ApiReturnModel reply = PlatformApi.getReturnDataInfo(7, "m", null);
            Assert.Equal(7, reply.code);
            Assert.Equal("m", reply.msg);
            Assert.Equal("", reply.data);
        }
    }

}
