namespace Microsoft.Net.Entity.Request {

    /// <summary>
    /// The reply that PlatformApi.getReturnData and getReturnDataInfo build; it serialises as
    /// {"code":…,"msg":…,"data":…}.
    /// </summary>
    public class ApiReturnModel {

        public int code { get; set; }

        public string msg { get; set; }

        public object data { get; set; }
    }

}
