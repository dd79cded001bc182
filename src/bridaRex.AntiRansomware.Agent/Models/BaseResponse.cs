/*
 * Generic envelope with a success flag, a message and a typed Data payload.
 */
namespace bridaRex.AntiRansomware.Agent.Models;

public class BaseResponse<T>
{
    public bool Success { get; set; }
    public string Message { get; set; }
    public T Data { get; set; }
}
