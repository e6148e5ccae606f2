/*
 * Generic envelope for service replies: a success flag, an optional code and message, and a
 * payload that may be absent.
 */
namespace UninstallRec.Models
{
    public class ServiceApiResponse<T>
    {
        public bool Status { get; set; }                // 是否成功
        public string? Code { get; set; }               // 返回码
        public string? Message { get; set; }            // 提示信息
        public T? Data { get; set; }                    // 返回数据
    }
}
